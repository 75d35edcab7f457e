// Stand-in for UnityEngine.Playables' PlayableBinding: an output of a playable asset (a track) and the type of object it binds to.
namespace UnityEngine.Playables
{
    public struct PlayableBinding
    {
        internal PlayableBinding(Object sourceObject, System.Type outputTargetType)
        {
            this.sourceObject = sourceObject;
            this.outputTargetType = outputTargetType;
        }

        public Object sourceObject { get; }
        public System.Type outputTargetType { get; }
    }
}
