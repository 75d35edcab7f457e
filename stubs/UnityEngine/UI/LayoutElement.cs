// Stand-in for UnityEngine.UI's LayoutElement: the sizes a layout group reads for this element (kept, not applied).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_PreferredHeight = -1f;

		public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
		public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
	}
}
