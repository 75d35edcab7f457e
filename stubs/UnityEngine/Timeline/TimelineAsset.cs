// Stand-in for UnityEngine.Timeline's TimelineAsset: tracks of clips; its graph plays each clip's playable while the director's time is inside the clip.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// Keeps tracks in a list; duration is the latest track end, and CreatePlayable adds one
    /// playing node per clip asset to the graph's clip list, returning an empty root.
    /// </summary>
    public class TimelineAsset : PlayableAsset
    {
        readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks;

        public T CreateTrack<T>(string trackName) where T : TrackAsset
        {
            T track = CreateInstance<T>();
            track.name = trackName;
            tracks.Add(track);
            return track;
        }

        public override double duration
        {
            get
            {
                double end = 0;
                foreach (TrackAsset track in tracks) end = System.Math.Max(end, track.duration);
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (TrackAsset track in tracks)
                    foreach (PlayableBinding binding in track.outputs) yield return binding;
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            Playable root = Playable.Create(graph);
            foreach (TrackAsset track in tracks)
                foreach (TimelineClip clip in track.GetClips())
                {
                    if (!(clip.asset is PlayableAsset asset)) continue;
                    PlayableNode node = ((IPlayable)asset.CreatePlayable(graph, owner)).Node;
                    if (node == null) continue;
                    node.duration = clip.duration;
                    node.state = PlayState.Playing;
                    graph.data.clips.Add((clip, track, node));
                }
            return root;
        }
    }
}
