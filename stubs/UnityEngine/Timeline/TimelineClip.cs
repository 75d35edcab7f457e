// Stand-in for UnityEngine.Timeline's TimelineClip: a clip asset placed on a track from start for duration.
namespace UnityEngine.Timeline
{
    public class TimelineClip
    {
        public Object asset { get; set; }
        public string displayName { get; set; }
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
    }
}
