// Stand-in for UnityEngine's Graphics: Blit copies pixels; a material's shader effect is not applied.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (dest != null && source != null)
				dest.CopyFrom(source);
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
	}
}
