// The stand-in's node of a playable graph, behind the Playable handles: behaviour, local time, duration, play state.
namespace UnityEngine.Playables
{
    internal sealed class PlayableNode
    {
        public PlayableGraph.Data graph;
        public PlayableBehaviour behaviour;
        public double time, duration = double.PositiveInfinity;
        public PlayState state = PlayState.Playing;

        public PlayableNode(PlayableGraph graph, PlayableBehaviour behaviour)
        {
            this.graph = graph.data;
            this.behaviour = behaviour;
            graph.data?.nodes.Add(this);
        }
    }
}
