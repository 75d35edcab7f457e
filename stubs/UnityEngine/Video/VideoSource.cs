// Stand-in for UnityEngine.Video's VideoSource: whether a VideoPlayer plays its clip or its url.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1,
    }
}
