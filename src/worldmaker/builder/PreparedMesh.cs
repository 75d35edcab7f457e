using com.drarezo.utilities.math;
using UnityEngine;

namespace com.drarezo.worldmaker.builder
{
	/// <summary>
	/// Mesh data built off the main thread, with vertices relative to Translate, the point where
	/// the object is placed; ToUnityMesh turns it into a Mesh on the main thread.
	/// </summary>
	public class PreparedMesh
	{
		private Vector3[] vertices;
		private Vector2[] uv;
		private int[] triangles;

		public string Name { get; private set; }

		public Vector3 Translate { get; private set; }

		/// <summary>
		/// Null when there is nothing to draw: no vertices or no triangles. The uv2 channel, the
		/// kind and the direction are accepted for the builders' calls; the mesh uses uv only.
		/// </summary>
		public static PreparedMesh CreateFromArrays(Vector3[] vertices, Vector2[] uv, Vector2[] uv2, int[] triangles, string name, string kind, DoubleVector3 direction, Vector3 center)
		{
			if (vertices == null || vertices.Length == 0 || triangles == null || triangles.Length < 3)
			{
				return null;
			}
			PreparedMesh mesh = CreateFromArraysFast(vertices, uv, uv2, triangles, direction, center);
			mesh.Name = name;
			return mesh;
		}

		/// <summary>
		/// No checks and no name: the arrays are taken as they are.
		/// </summary>
		public static PreparedMesh CreateFromArraysFast(Vector3[] vertices, Vector2[] uv, Vector2[] uv2, int[] triangles, DoubleVector3 direction, Vector3 center)
		{
			return new PreparedMesh
			{
				vertices = vertices,
				uv = uv,
				triangles = triangles,
				Name = string.Empty,
				Translate = center
			};
		}

		/// <summary>
		/// The texture length along the mesh: the largest v of its uvs, 0 without uvs.
		/// </summary>
		public float Length()
		{
			float length = 0f;
			if (uv != null)
			{
				foreach (Vector2 coordinate in uv)
				{
					length = Mathf.Max(length, coordinate.y);
				}
			}
			return length;
		}

		/// <summary>
		/// uvs are set only when there is one per vertex, as Unity requires.
		/// </summary>
		public Mesh ToUnityMesh()
		{
			var mesh = new Mesh();
			mesh.name = Name;
			mesh.vertices = vertices;
			if (uv != null && uv.Length == vertices.Length)
			{
				mesh.uv = uv;
			}
			mesh.triangles = triangles;
			mesh.RecalculateNormals();
			return mesh;
		}
	}
}
