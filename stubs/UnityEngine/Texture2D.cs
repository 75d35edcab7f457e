// Stand-in for UnityEngine's Texture2D: a readable pixel buffer (row 0 at the bottom, as in Unity).
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color[] pixels;

		public TextureFormat format { get; internal set; }

		// For .NET's XmlSerializer, which needs a parameterless constructor on the types it reaches.
		Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			format = textureFormat;
			Reinitialize(width, height);
		}

		internal Color[] Pixels => pixels ??= new Color[w * h];

		internal void Reinitialize(int width, int height)
		{
			w = width;
			h = height;
			pixels = null;
		}

		int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % w) + w) % w;
				y = ((y % h) + h) % h;
			}
			else
			{
				x = Mathf.Clamp(x, 0, w - 1);
				y = Mathf.Clamp(y, 0, h - 1);
			}
			return y * w + x;
		}

		public Color GetPixel(int x, int y) => w == 0 || h == 0 ? Color.clear : Pixels[Index(x, y)];

		public void SetPixel(int x, int y, Color color)
		{
			if (w == 0 || h == 0)
				return;
			if (format == TextureFormat.RGB24)
				color.a = 1f;
			Pixels[Index(x, y)] = color;
		}

		public void Apply() { }
		public void Compress(bool highQuality) { }

		// Copies from RenderTexture.active (its blitted pixels or cleared color); the screen itself reads black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture src = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
				{
					int tx = destX + x, ty = destY + y;
					if (tx < 0 || ty < 0 || tx >= w || ty >= h)
						continue;
					SetPixel(tx, ty, src != null ? src.GetPixel((int)source.x + x, (int)source.y + y) : Color.black);
				}
		}
	}
}
