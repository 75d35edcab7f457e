// Stand-in for UnityEngine's RenderTextureReadWrite.
namespace UnityEngine
{
	public enum RenderTextureReadWrite
	{
		Default,
		Linear,
		sRGB
	}
}
