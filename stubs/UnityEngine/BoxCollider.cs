// Stand-in for UnityEngine's BoxCollider: an oriented box; until set, it fits the object's mesh, as when Unity adds one.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		Vector3? centerSet, sizeSet;

		public Vector3 center { get => centerSet ?? Fit().center; set => centerSet = value; }
		public Vector3 size { get => sizeSet ?? Fit().size; set => sizeSet = value; }

		Bounds Fit()
		{
			Mesh mesh = FilterMesh();
			return mesh != null && mesh.vertexCount > 0 ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
		}

		public override Bounds bounds => WorldBoundsOf(new Bounds(center, size));

		// Slab test in the box's local space; the ray parameter stays the world distance.
		internal override bool Intersect(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal, out Vector2 uv)
		{
			distance = 0f;
			normal = Vector3.zero;
			uv = Vector2.zero;
			Vector3 o = ToLocal(origin, false), d = ToLocal(dir, true), min = center - size / 2f, max = center + size / 2f;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (System.Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < min[i] || o[i] > max[i])
						return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				float near = System.Math.Min(t1, t2), far = System.Math.Max(t1, t2);
				if (near > tMin)
				{
					tMin = near;
					axis = i;
					sign = d[i] > 0 ? -1f : 1f;
				}
				tMax = System.Math.Min(tMax, far);
			}
			if (axis < 0 || tMin > tMax || tMin < 0f)
				return false;
			Vector3 n = Vector3.zero;
			n[axis] = sign;
			distance = tMin;
			normal = NormalToWorld(n);
			return true;
		}
	}
}
