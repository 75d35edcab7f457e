// Stand-in for eppz! Geometry's Unity add-ons (the game's additions): a coroutine that meshes a polygon with its holes on the XZ plane.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EPPZ.Geometry.Model;
using UnityEngine;

namespace EPPZ.Geometry.AddOns
{
	public static class UnityEngineAddOns
	{
		public class MeshRespons
		{
			public UnityEngine.Mesh mesh;
		}

		// Vertices at (x, 0, y); triangles wound clockwise seen from above, so the mesh faces up.
		public static IEnumerator MeshXZ(Polygon polygon, MeshRespons respons, string name, bool recalculateNormals = true)
		{
			respons.mesh = BuildMesh(polygon, name, p => new Vector3(p.x, 0f, p.y));
			if (recalculateNormals) respons.mesh.RecalculateNormals();
			yield break;
		}

		internal static UnityEngine.Mesh BuildMesh(Polygon polygon, string name, System.Func<Vector2, Vector3> place)
		{
			var points = new List<Vector2>();
			var triangles = new List<int>();
			polygon.Triangulate(points, triangles);
			for (int i = 0; i + 2 < triangles.Count; i += 3)
				(triangles[i + 1], triangles[i + 2]) = (triangles[i + 2], triangles[i + 1]);
			var mesh = new UnityEngine.Mesh { name = name ?? string.Empty };
			mesh.vertices = points.Select(place).ToArray();
			mesh.uv = points.ToArray();
			mesh.triangles = triangles.ToArray();
			return mesh;
		}
	}
}
