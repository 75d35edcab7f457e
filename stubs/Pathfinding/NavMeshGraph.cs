// Stand-in for A* Pathfinding's NavMeshGraph: a navmesh from a source mesh: triangles, their adjacency, the nearest triangle, and string-pulled paths.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class NavMeshGraph : NavGraph
	{
		public Mesh sourceMesh;

		Int3[] vertices = new Int3[0];
		TriangleMeshNode[] nodes = new TriangleMeshNode[0];

		public override void GetNodes(Action<GraphNode> action)
		{
			foreach (var node in nodes) action(node);
		}

		// Vertices at the same fixed-point position are merged, so that triangles of separate
		// mesh parts still meet; triangles that are flat seen from above are left out.
		protected internal override IEnumerable<Progress> ScanInternal()
		{
			nodes = new TriangleMeshNode[0];
			if (sourceMesh == null) yield break;
			// The mesh vertices are used as they are, in mesh space. The library's NavMeshGraph
			// first transforms them by its offset, rotation and scale settings, which this stub
			// lacks.
			var meshVertices = sourceMesh.vertices;
			var triangles = sourceMesh.triangles;
			var index = new Dictionary<Int3, int>();
			var merged = new List<Int3>();
			var map = new int[meshVertices.Length];
			for (int i = 0; i < meshVertices.Length; i++)
			{
				var p = (Int3)meshVertices[i];
				if (!index.TryGetValue(p, out map[i])) { map[i] = index[p] = merged.Count; merged.Add(p); }
			}
			vertices = merged.ToArray();
			yield return new Progress(0.2f, "Vertices merged");

			var list = new List<TriangleMeshNode>(triangles.Length / 3);
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int a = map[triangles[i]], b = map[triangles[i + 1]], c = map[triangles[i + 2]];
				Int3 pa = vertices[a], pb = vertices[b], pc = vertices[c];
				if ((long)(pb.x - pa.x) * (pc.z - pa.z) - (long)(pc.x - pa.x) * (pb.z - pa.z) == 0) continue;
				list.Add(new TriangleMeshNode(active)
				{
					v0 = a, v1 = b, v2 = c, vertices = vertices,
					position = new Int3((pa.x + pb.x + pc.x) / 3, (pa.y + pb.y + pc.y) / 3, (pa.z + pb.z + pc.z) / 3),
				});
			}
			yield return new Progress(0.5f, "Triangles created");

			var byEdge = new Dictionary<(int, int), List<TriangleMeshNode>>();
			foreach (var node in list)
				for (int e = 0; e < 3; e++)
				{
					int s = node.GetVertexIndex(e), t = node.GetVertexIndex((e + 1) % 3);
					var key = (Math.Min(s, t), Math.Max(s, t));
					if (!byEdge.TryGetValue(key, out var sharing)) byEdge[key] = sharing = new List<TriangleMeshNode>(2);
					sharing.Add(node);
				}
			var links = new Dictionary<TriangleMeshNode, List<Connection>>();
			foreach (var node in list) links[node] = new List<Connection>(3);
			foreach (var sharing in byEdge.Values)
				for (int i = 0; i < sharing.Count; i++)
					for (int j = 0; j < sharing.Count; j++)
						if (i != j) links[sharing[i]].Add(new Connection(sharing[j], (uint)(sharing[i].position - sharing[j].position).costMagnitude));
			foreach (var node in list) node.connections = links[node].ToArray();
			nodes = list.ToArray();
			yield return new Progress(1f, "Navmesh linked");
		}

		public override NNInfoInternal GetNearestForce(Vector3 position, NNConstraint constraint)
		{
			float maxDistSqr = constraint != null && constraint.constrainDistance && active != null ? active.maxNearestNodeDistanceSqr : float.PositiveInfinity;
			float minDist = float.PositiveInfinity, minConstDist = float.PositiveInfinity;
			var info = new NNInfoInternal();
			foreach (var node in nodes)
			{
				var closest = node.ClosestPointOnNodeXZ(position);
				float dist = (closest - position).sqrMagnitude;
				if (dist < minDist) { minDist = dist; info.node = node; info.clampedPosition = closest; }
				if (dist < minConstDist && dist < maxDistSqr && (constraint == null || constraint.Suitable(node)))
				{
					minConstDist = dist;
					info.constrainedNode = node;
					info.constClampedPosition = closest;
				}
			}
			return info;
		}

		// The shortest line from start to end through the corridor of triangles (the simple stupid funnel),
		// on the ground plane; "left" is counter-clockwise of the walking direction seen from above.
		internal static List<Vector3> Funnel(List<GraphNode> corridor, Vector3 start, Vector3 end)
		{
			var lefts = new List<Vector3> { start };
			var rights = new List<Vector3> { start };
			for (int i = 0; i + 1 < corridor.Count; i++)
			{
				var from = (TriangleMeshNode)corridor[i];
				var to = (TriangleMeshNode)corridor[i + 1];
				if (!SharedEdge(from, to, out var p, out var q, out var r)) continue;
				bool rLeftOfPq = Cross(q - p, r - p) > 0f;
				lefts.Add(rLeftOfPq ? q : p);
				rights.Add(rLeftOfPq ? p : q);
			}
			lefts.Add(end);
			rights.Add(end);

			var points = new List<Vector3> { start };
			Vector3 apex = start, left = start, right = start;
			int apexIndex = 0, leftIndex = 0, rightIndex = 0;
			for (int i = 1; i < lefts.Count; i++)
			{
				if (Area(apex, right, rights[i]) <= 0f)
				{
					if (Same(apex, right) || Area(apex, left, rights[i]) > 0f) { right = rights[i]; rightIndex = i; }
					else
					{
						if (!Same(points[points.Count - 1], left)) points.Add(left);
						apex = right = left;
						apexIndex = rightIndex = leftIndex;
						i = apexIndex;
						continue;
					}
				}
				if (Area(apex, left, lefts[i]) >= 0f)
				{
					if (Same(apex, left) || Area(apex, right, lefts[i]) < 0f) { left = lefts[i]; leftIndex = i; }
					else
					{
						if (!Same(points[points.Count - 1], right)) points.Add(right);
						apex = left = right;
						apexIndex = leftIndex = rightIndex;
						i = apexIndex;
						continue;
					}
				}
			}
			if (!Same(points[points.Count - 1], end) || points.Count == 1) points.Add(end);
			return points;
		}

		// p, q: the edge both triangles share; r: the third corner of the first one.
		static bool SharedEdge(TriangleMeshNode a, TriangleMeshNode b, out Vector3 p, out Vector3 q, out Vector3 r)
		{
			for (int e = 0; e < 3; e++)
			{
				int s = a.GetVertexIndex(e), t = a.GetVertexIndex((e + 1) % 3);
				int found = 0;
				for (int k = 0; k < 3; k++) if (b.GetVertexIndex(k) == s || b.GetVertexIndex(k) == t) found++;
				if (found == 2)
				{
					p = (Vector3)a.GetVertex(e);
					q = (Vector3)a.GetVertex((e + 1) % 3);
					r = (Vector3)a.GetVertex((e + 2) % 3);
					return true;
				}
			}
			p = q = r = default;
			return false;
		}

		static float Cross(Vector3 u, Vector3 v) => u.x * v.z - u.z * v.x;

		static float Area(Vector3 a, Vector3 b, Vector3 c) => Cross(c - a, b - a);

		static bool Same(Vector3 a, Vector3 b) => (a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z) < 1e-9f;
	}
}
