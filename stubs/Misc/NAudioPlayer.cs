// Stand-in for the NAudio MP3 helper snippet: decodes the MP3 with NLayer and returns a silent clip of its length.
using System.IO;
using NLayer;
using UnityEngine;

public static class NAudioPlayer
{
	public static AudioClip FromMp3Data(byte[] data)
	{
		using (var mpeg = new MpegFile(new MemoryStream(data)))
		{
			var buffer = new float[4096];
			long samples = 0;
			int read;
			while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
			{
				samples += read;
			}
			return AudioClip.Create("mp3", (int)(samples / mpeg.Channels), mpeg.Channels, mpeg.SampleRate, false);
		}
	}
}
