// Stand-in for UnityEngine.UI's VertexHelper: the vertex list a mesh effect reads and rewrites.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class VertexHelper : IDisposable
	{
		readonly List<UIVertex> m_Vertices = new List<UIVertex>();

		public int currentVertCount => m_Vertices.Count;

		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Vertices[i]; }

		public void SetUIVertex(UIVertex vertex, int i) { m_Vertices[i] = vertex; }

		public void Dispose() { m_Vertices.Clear(); }
	}
}
