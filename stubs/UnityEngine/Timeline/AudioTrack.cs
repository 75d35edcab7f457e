// Stand-in for UnityEngine.Timeline's AudioTrack: a track of audio clips bound to an AudioSource.
namespace UnityEngine.Timeline
{
    [TrackClipType(typeof(AudioPlayableAsset))]
    [TrackBindingType(typeof(AudioSource))]
    public class AudioTrack : TrackAsset
    {
    }
}
