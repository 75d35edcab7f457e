// Stand-in for UnityEngine.Playables' IPlayable: a handle on a node of a playable graph.
namespace UnityEngine.Playables
{
    public interface IPlayable
    {
        internal PlayableNode Node { get; }
    }
}
