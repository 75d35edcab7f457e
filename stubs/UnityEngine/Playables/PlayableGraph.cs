// Stand-in for UnityEngine.Playables' PlayableGraph: the nodes a director built from its asset, its root and the clips it plays.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>
    /// A graph has one root: GetRootPlayable(0) gives it, and any other index gives a playable with
    /// no node.
    /// </summary>
    public struct PlayableGraph
    {
        internal sealed class Data
        {
            public readonly List<PlayableNode> nodes = new List<PlayableNode>();
            public readonly List<(Timeline.TimelineClip clip, Timeline.TrackAsset track, PlayableNode node)> clips = new List<(Timeline.TimelineClip, Timeline.TrackAsset, PlayableNode)>();
            public readonly HashSet<PlayableNode> active = new HashSet<PlayableNode>();
            public PlayableNode root;
            public IExposedPropertyTable resolver;
            public bool valid = true;
        }

        internal readonly Data data;

        internal PlayableGraph(Data data) { this.data = data; }

        public bool IsValid() => data != null && data.valid;

        public IExposedPropertyTable GetResolver() => data?.resolver;

        public Playable GetRootPlayable(int index) => new Playable(index == 0 ? data?.root : null);
    }
}
