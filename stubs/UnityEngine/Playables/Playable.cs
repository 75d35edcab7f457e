// Stand-in for UnityEngine.Playables' Playable: a handle on a node of a playable graph.
namespace UnityEngine.Playables
{
    public struct Playable : IPlayable
    {
        readonly PlayableNode node;

        internal Playable(PlayableNode node) { this.node = node; }

        PlayableNode IPlayable.Node => node;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(new PlayableNode(graph, null));
    }
}
