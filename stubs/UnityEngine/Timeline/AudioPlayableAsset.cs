// Stand-in for UnityEngine.Timeline's AudioPlayableAsset: an audio clip on an audio track (not heard).
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class AudioPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        public ClipCaps clipCaps => ClipCaps.ClipIn | ClipCaps.SpeedMultiplier | ClipCaps.Blending | (loop ? ClipCaps.Looping : ClipCaps.None);

        public override double duration => clip != null ? clip.length : base.duration;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);
    }
}
