// Stand-in for UnityEngine.UI's Graphic: a drawable UI element's colour, material and raycast flag (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get => m_Color; set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }

		public virtual Material material { get => m_Material; set { m_Material = value; } }

		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

		public RectTransform rectTransform => transform as RectTransform;

		public Canvas canvas => GetComponentInParent<Canvas>();

		public virtual void SetNativeSize() { }

		public virtual void SetAllDirty() { SetVerticesDirty(); }

		public virtual void SetVerticesDirty() { }

		// Unity fades the renderer's tint, not `color`; nothing is drawn here, so there is nothing to fade.
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
	}
}
