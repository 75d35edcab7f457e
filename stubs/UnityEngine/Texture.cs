// Stand-in for UnityEngine's Texture: size and sampling settings of an image that is never drawn.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int w, h;

		public int width => w;
		public int height => h;
		public bool isReadable => true;
		public TextureWrapMode wrapMode { get; set; }
	}
}
