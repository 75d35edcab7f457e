// Stand-in for UnityEngine's Collider2D: a flat shape in its transform's XY plane.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }

		public virtual bool OverlapPoint(Vector2 point) => false;

		// The point in the collider's local space, relative to its offset.
		internal Vector2 ToLocal(Vector2 point)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * ((Vector3)point - transform.position);
			Vector3 s = transform.lossyScale;
			return new Vector2(l.x / s.x - offset.x, l.y / s.y - offset.y);
		}
	}
}
