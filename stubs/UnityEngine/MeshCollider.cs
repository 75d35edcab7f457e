// Stand-in for UnityEngine's MeshCollider: ray hits on the front faces of its mesh (the MeshFilter's when none is set), with texture coordinates.
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		Mesh mesh;

		/// <summary>
		/// A null mesh here is looked up again from the MeshFilter on every read, unlike Unity,
		/// where sharedMesh stays null once set to null.
		/// </summary>
		public Mesh sharedMesh { get => mesh ?? FilterMesh(); set => mesh = value; }

		public override Bounds bounds => sharedMesh != null ? WorldBoundsOf(sharedMesh.bounds) : base.bounds;

		internal override bool Intersect(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal, out Vector2 uv)
		{
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
			uv = Vector2.zero;
			Mesh m = sharedMesh;
			if (m == null)
				return false;
			Vector3[] v = m.vertices;
			for (int i = 0; i < v.Length; i++)
				v[i] = ToWorld(v[i]);
			Vector2[] uvs = m.uv;
			int[] tris = m.triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
				Vector3 n = Vector3.Cross(e1, e2);
				if (Vector3.Dot(n, dir) >= 0f)
					continue;
				// Moller-Trumbore.
				Vector3 p = Vector3.Cross(dir, e2);
				float det = Vector3.Dot(e1, p);
				if (System.Math.Abs(det) < 1e-12f)
					continue;
				Vector3 s = origin - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f)
					continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(dir, q) / det;
				if (w < 0f || u + w > 1f)
					continue;
				float t = Vector3.Dot(e2, q) / det;
				if (t < 0f || t >= distance)
					continue;
				distance = t;
				normal = n.normalized;
				if (uvs.Length == v.Length)
					uv = uvs[tris[i]] * (1f - u - w) + uvs[tris[i + 1]] * u + uvs[tris[i + 2]] * w;
			}
			return distance < float.PositiveInfinity;
		}
	}
}
