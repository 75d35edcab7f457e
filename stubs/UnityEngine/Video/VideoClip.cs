// Stand-in for UnityEngine.Video's VideoClip: no pictures, only a length (settable here, as a host gives it) and a frame rate.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; set; }
        public double frameRate { get; set; } = 30;
    }
}
