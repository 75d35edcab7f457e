// Stand-in for UnityEngine.UI's BaseMeshEffect: a component that modifies its Graphic's vertices.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class BaseMeshEffect : UIBehaviour
	{
		Graphic m_Graphic;

		protected Graphic graphic => m_Graphic != null ? m_Graphic : m_Graphic = GetComponent<Graphic>();

		public abstract void ModifyMesh(VertexHelper vh);
	}
}
