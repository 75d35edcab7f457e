// Stand-in for UnityEngine.Timeline's TrackClipTypeAttribute: which clip assets a track holds.
namespace UnityEngine.Timeline
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : System.Attribute
    {
        public readonly System.Type inspectedType;

        public TrackClipTypeAttribute(System.Type clipClass) { inspectedType = clipClass; }
    }
}
