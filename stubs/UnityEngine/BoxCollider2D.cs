// Stand-in for UnityEngine's BoxCollider2D: a rectangle in its transform's XY plane.
namespace UnityEngine
{
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		public override bool OverlapPoint(Vector2 point)
		{
			Vector2 l = ToLocal(point);
			return System.Math.Abs(l.x) <= size.x / 2f && System.Math.Abs(l.y) <= size.y / 2f;
		}
	}
}
