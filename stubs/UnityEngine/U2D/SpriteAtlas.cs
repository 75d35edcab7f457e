// Stand-in for UnityEngine.U2D's SpriteAtlas: a named set of sprites (filled by whoever builds the asset).
using System.Collections.Generic;

namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
		internal readonly List<Sprite> sprites = new List<Sprite>();

		public int spriteCount => sprites.Count;

		public Sprite GetSprite(string name) => sprites.Find(s => s.name == name);

		public int GetSprites(Sprite[] sprites)
		{
			int n = System.Math.Min(sprites.Length, this.sprites.Count);
			this.sprites.CopyTo(0, sprites, 0, n);
			return n;
		}
	}
}
