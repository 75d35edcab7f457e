// Stand-in for eppz! Geometry's Source.Mesh component (with the game's additions): meshes the Source.Polygon in the object's XY plane into its MeshFilter, optionally adds a MeshCollider at the end of Start.
using UnityEngine;

namespace EPPZ.Geometry.Source
{
	public class Mesh : MonoBehaviour
	{
		public bool meshCreated;
		public bool endStartAddMeshColider;

		void Awake() => CreateMesh();

		void Start()
		{
			if (!meshCreated) CreateMesh();
			if (endStartAddMeshColider && GetComponent<MeshCollider>() == null) gameObject.AddComponent<MeshCollider>();
		}

		void CreateMesh()
		{
			Polygon source = GetComponent<Polygon>();
			MeshFilter filter = GetComponent<MeshFilter>();
			if (source == null || source.polygon == null || filter == null) return;
			UnityEngine.Mesh mesh = AddOns.UnityEngineAddOns.BuildMesh(source.polygon, name, p => new Vector3(p.x, p.y, 0f));
			mesh.RecalculateNormals();
			filter.mesh = mesh;
			meshCreated = true;
		}
	}
}
