// Stand-in for UnityEngine.Playables' FrameData: what a frame hands to a playable behaviour.
namespace UnityEngine.Playables
{
    public struct FrameData
    {
        public float deltaTime { get; internal set; }
    }
}
