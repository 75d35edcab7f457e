// Stand-in for UnityEngine.Timeline's ITimelineClipAsset: a clip asset that states its capabilities.
namespace UnityEngine.Timeline
{
    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }
}
