// Stand-in for UnityEngine's SphereCollider: a sphere scaled by the largest axis of lossyScale.
namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		public override Bounds bounds => new Bounds(ToWorld(center), Vector3.one * (2f * WorldRadius));

		internal override bool Intersect(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal, out Vector2 uv)
		{
			distance = 0f;
			normal = Vector3.zero;
			uv = Vector2.zero;
			Vector3 c = ToWorld(center), oc = origin - c;
			float r = WorldRadius, b = Vector3.Dot(oc, dir), q = oc.sqrMagnitude - r * r;
			if (q < 0f)
				return false;
			float disc = b * b - q;
			if (disc < 0f || b > 0f)
				return false;
			distance = -b - Mathf.Sqrt(disc);
			normal = (origin + dir * distance - c).normalized;
			return true;
		}
	}
}
