// Stand-in for A* Pathfinding's TriangleMeshNode: one triangle of a navmesh graph, linked to the triangles sharing its edges.
using UnityEngine;

namespace Pathfinding
{
	public class TriangleMeshNode : GraphNode
	{
		public Connection[] connections;
		internal int v0, v1, v2;
		internal Int3[] vertices;

		public TriangleMeshNode(AstarPath astar) : base(astar) { }

		internal override Connection[] Links => connections;

		public int GetVertexIndex(int i) => i == 0 ? v0 : i == 1 ? v1 : v2;

		public Int3 GetVertex(int i) => vertices[GetVertexIndex(i)];

		// The closest point of the triangle to p seen from above, its height taken from the triangle.
		public Vector3 ClosestPointOnNodeXZ(Vector3 p)
		{
			Vector3 a = (Vector3)GetVertex(0), b = (Vector3)GetVertex(1), c = (Vector3)GetVertex(2);
			float d = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
			if (d != 0f)
			{
				float u = ((b.z - c.z) * (p.x - c.x) + (c.x - b.x) * (p.z - c.z)) / d;
				float v = ((c.z - a.z) * (p.x - c.x) + (a.x - c.x) * (p.z - c.z)) / d;
				if (u >= 0f && v >= 0f && u + v <= 1f) return a * u + b * v + c * (1f - u - v);
			}
			Vector3 best = a;
			float bestSqr = float.PositiveInfinity;
			foreach (var (s, e) in new[] { (a, b), (b, c), (c, a) })
			{
				var q = ClosestOnSegmentXZ(s, e, p);
				float sqr = (q.x - p.x) * (q.x - p.x) + (q.z - p.z) * (q.z - p.z);
				if (sqr < bestSqr) { bestSqr = sqr; best = q; }
			}
			return best;
		}

		static Vector3 ClosestOnSegmentXZ(Vector3 s, Vector3 e, Vector3 p)
		{
			float dx = e.x - s.x, dz = e.z - s.z, len = dx * dx + dz * dz;
			float t = len > 0f ? Mathf.Clamp01(((p.x - s.x) * dx + (p.z - s.z) * dz) / len) : 0f;
			return s + (e - s) * t;
		}
	}
}
