// Stand-in for UnityEngine.Networking's DownloadHandlerAudioClip: a silent clip for the received sound (its length read from a WAV header).
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string url;
        AudioClip clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            this.url = url;
        }

        public AudioClip audioClip
        {
            get
            {
                if (clip == null && data != null)
                    clip = Blank(Path.GetFileNameWithoutExtension(url), data);
                return clip;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        }

        internal static AudioClip Blank(string name, byte[] bytes)
        {
            int samples = 0, channels = 1, frequency = 44100;
            // RIFF/WAVE with a plain 16-byte "fmt " chunk: channels, rate and bits give the length.
            if (bytes.Length >= 44 && bytes[0] == 'R' && bytes[1] == 'I' && bytes[8] == 'W' && bytes[9] == 'A')
            {
                channels = Math.Max(1, (int)BitConverter.ToInt16(bytes, 22));
                frequency = BitConverter.ToInt32(bytes, 24);
                int bits = Math.Max(8, (int)BitConverter.ToInt16(bytes, 34));
                samples = BitConverter.ToInt32(bytes, 40) / (channels * bits / 8);
            }
            return AudioClip.Create(name, samples, channels, frequency, false);
        }
    }
}
