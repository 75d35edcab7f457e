// Stand-in for UnityEngine's SpriteRenderer: sprite, tint and size; bounds from the sprite.
namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		Vector2? sizeSet;

		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		// Until set, the size is that of the sprite in units.
		public Vector2 size
		{
			get => sizeSet ?? (sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero);
			set => sizeSet = value;
		}

		internal override Bounds LocalBounds => sprite != null ? sprite.bounds : default;
	}
}
