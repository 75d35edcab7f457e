// Stand-in for UnityEngine.Timeline's TrackAsset: a track of clips on a timeline, bound through the director.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// Holds clips in a list; CreateClip places each new clip after the last one and gives it 5
    /// seconds when the asset's duration is infinite or not positive.
    /// </summary>
    public abstract class TrackAsset : PlayableAsset
    {
        readonly List<TimelineClip> clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => clips;

        public TimelineClip CreateClip<T>() where T : PlayableAsset
        {
            T asset = CreateInstance<T>();
            double d = asset.duration;
            var clip = new TimelineClip
            {
                asset = asset,
                displayName = typeof(T).Name,
                start = clips.Count > 0 ? clips[clips.Count - 1].end : 0,
                duration = double.IsInfinity(d) || d <= 0 ? 5 : d,
            };
            clips.Add(clip);
            return clip;
        }

        public override double duration
        {
            get
            {
                double end = 0;
                foreach (TimelineClip clip in clips) end = System.Math.Max(end, clip.end);
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                var attr = (TrackBindingTypeAttribute)System.Attribute.GetCustomAttribute(GetType(), typeof(TrackBindingTypeAttribute));
                yield return new PlayableBinding(this, attr?.type);
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);
    }
}
