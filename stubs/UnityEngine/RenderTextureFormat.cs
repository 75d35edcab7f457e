// Stand-in for UnityEngine's RenderTextureFormat.
namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Default = 7
	}
}
