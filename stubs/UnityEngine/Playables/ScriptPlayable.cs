// Stand-in for UnityEngine.Playables' ScriptPlayable<T>: a graph node that runs a PlayableBehaviour.
namespace UnityEngine.Playables
{
    /// <summary>
    /// Create ignores inputCount, which Unity uses as the new playable's input count.
    /// </summary>
    public struct ScriptPlayable<T> : IPlayable where T : PlayableBehaviour, new()
    {
        readonly PlayableNode node;

        ScriptPlayable(PlayableNode node) { this.node = node; }

        PlayableNode IPlayable.Node => node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => new ScriptPlayable<T>(new PlayableNode(graph, new T()));

        public T GetBehaviour() => node?.behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.node);
    }
}
