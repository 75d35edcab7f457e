// Stand-in for UnityEngine's Mesh: vertex data and triangles, with bounds and normals computed as Unity does.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		int[] tris = new int[0];

		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Color[] colors { get; set; } = new Color[0];
		public Bounds bounds { get; set; }
		public int vertexCount => verts.Length;

		// Assigning triangles recalculates the bounds, as in Unity.
		public int[] triangles
		{
			get => (int[])tris.Clone();
			set { tris = (int[])(value ?? new int[0]).Clone(); RecalculateBounds(); }
		}

		public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = default; return; }
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts)
				b.Encapsulate(v);
			bounds = b;
		}

		// Area-weighted face normals summed per vertex (Unity's winding: clockwise is front).
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 face = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
				n[tris[i]] += face;
				n[tris[i + 1]] += face;
				n[tris[i + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			normals = n;
		}
	}
}
