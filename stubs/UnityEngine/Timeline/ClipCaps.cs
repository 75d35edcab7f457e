// Stand-in for UnityEngine.Timeline's ClipCaps: what a timeline clip supports.
namespace UnityEngine.Timeline
{
    [System.Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = ~None,
    }
}
