// Stand-in for UnityEngine's ImageConversion: real PNG/JPG decoding (StbImageSharp) and encoding (StbImageWriteSharp).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	/// <summary>
	/// Converts between image-file bytes and a Texture2D's Color pixels: LoadImage decodes to RGBA
	/// bytes and copies them in with the rows reversed, and both encoders go through Bytes, which
	/// reverses them back, so the texture's first row is the image's bottom row.
	/// </summary>
	public static class ImageConversion
	{
		// Accepts PNG and JPG data (the texture becomes ARGB32 or RGB24, as in Unity); on anything else returns false and leaves the texture as it was.
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
			bool jpg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
			if (!png && !jpg)
				return false;
			ImageResult img;
			try
			{
				img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			tex.Reinitialize(img.Width, img.Height);
			tex.format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			Color[] px = tex.Pixels;
			for (int y = 0; y < img.Height; y++)
			{
				int src = (img.Height - 1 - y) * img.Width * 4;
				for (int x = 0; x < img.Width; x++, src += 4)
					px[y * img.Width + x] = new Color(img.Data[src] / 255f, img.Data[src + 1] / 255f, img.Data[src + 2] / 255f, img.Data[src + 3] / 255f);
			}
			return true;
		}

		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			bool alpha = tex.format != TextureFormat.RGB24;
			using var stream = new MemoryStream();
			new ImageWriter().WritePng(Bytes(tex, alpha), tex.width, tex.height, alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
			return stream.ToArray();
		}

		public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

		public static byte[] EncodeToJPG(this Texture2D tex, int quality)
		{
			using var stream = new MemoryStream();
			new ImageWriter().WriteJpg(Bytes(tex, false), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
			return stream.ToArray();
		}

		// Rows top to bottom, as image files store them.
		static byte[] Bytes(Texture2D tex, bool alpha)
		{
			int n = alpha ? 4 : 3, w = tex.width, h = tex.height;
			var bytes = new byte[w * h * n];
			Color[] px = tex.Pixels;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color c = px[(h - 1 - y) * w + x];
					int i = (y * w + x) * n;
					bytes[i] = Byte(c.r);
					bytes[i + 1] = Byte(c.g);
					bytes[i + 2] = Byte(c.b);
					if (alpha)
						bytes[i + 3] = Byte(c.a);
				}
			return bytes;
		}

		static byte Byte(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
	}
}
