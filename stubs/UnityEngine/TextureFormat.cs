// Stand-in for UnityEngine's TextureFormat: the pixel formats the code names.
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}
}
