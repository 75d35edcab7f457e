// Stand-in for UnityEngine's AudioClip: a silent clip that knows its length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// This stub ignores channels and stream, unlike Unity's Create, which uses both for the
        /// clip's sample data.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }

        public bool UnloadAudioData() => true;
    }
}
