// Stand-in for UnityEngine.Playables' PlayableAsset: an asset that creates the playables of a graph.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        public virtual double duration => double.PositiveInfinity;

        public virtual IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];
    }
}
