// Stand-in for UnityEngine's TextureWrapMode: how pixel reads outside a texture wrap.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
		Mirror,
		MirrorOnce
	}
}
