// Stand-in for UnityEngine's RenderTexture: a render target whose pixels come only from Graphics.Blit or a camera's clear color.
namespace UnityEngine
{
	/// <summary>
	/// Keeps pixels in memory, filled only by a clear or a nearest-pixel copy; GetTemporary makes a
	/// new texture on each call, unlike Unity, which reuses pooled temporaries.
	/// </summary>
	public class RenderTexture : Texture
	{
		Color[] pixels;
		Color clearColor = Color.clear;
		bool created;

		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			w = width;
			h = height;
		}

		public bool IsCreated() => created;
		public void Release() { created = false; pixels = null; }

		public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depthBuffer);

		public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();

		internal void Clear(Color color)
		{
			created = true;
			pixels = null;
			clearColor = color;
		}

		internal Color GetPixel(int x, int y) => pixels != null && x >= 0 && y >= 0 && x < w && y < h ? pixels[y * w + x] : clearColor;

		// Nearest-pixel copy of a texture's pixels, scaled to this size.
		internal void CopyFrom(Texture source)
		{
			created = true;
			pixels = new Color[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int sx = source.width * x / w, sy = source.height * y / h;
					pixels[y * w + x] = source is Texture2D t2 ? t2.GetPixel(sx, sy) : source is RenderTexture rt ? rt.GetPixel(sx, sy) : clearColor;
				}
		}
	}
}
