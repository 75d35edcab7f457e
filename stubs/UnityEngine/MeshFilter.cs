// Stand-in for UnityEngine's MeshFilter: holds the mesh; reading `mesh` gives this filter its own copy, as in Unity.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		Mesh shared;
		bool ownMesh;

		public Mesh sharedMesh { get => shared; set { shared = value; ownMesh = false; } }

		public Mesh mesh
		{
			get
			{
				if (!ownMesh || shared == null)
				{
					shared = shared == null ? new Mesh() : Copy(shared);
					ownMesh = true;
				}
				return shared;
			}
			set { shared = value; ownMesh = true; }
		}

		static Mesh Copy(Mesh m) =>
			new Mesh { name = m.name + " Instance", vertices = m.vertices, triangles = m.triangles, uv = m.uv, normals = m.normals, colors = m.colors, bounds = m.bounds };
	}
}
