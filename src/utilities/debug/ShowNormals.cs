using UnityEngine;

namespace com.drarezo.utilities.debug
{
	/// <summary>
	/// Debug aid: draws the normals of this object's mesh as short lines in the scene view.
	/// </summary>
	public class ShowNormals : MonoBehaviour
	{
		public float length = 0.01f;

		private void OnDrawGizmos()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null || filter.sharedMesh == null)
			{
				return;
			}
			Vector3[] vertices = filter.sharedMesh.vertices;
			Vector3[] normals = filter.sharedMesh.normals;
			for (int i = 0; i < vertices.Length && i < normals.Length; i++)
			{
				Vector3 start = transform.TransformPoint(vertices[i]);
				Debug.DrawRay(start, (transform.rotation * normals[i]) * length, Color.yellow);
			}
		}
	}
}
