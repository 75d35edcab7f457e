// Stand-in for UnityEngine's RaycastHit2D: what a ray hit among 2D colliders.
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
	}
}
