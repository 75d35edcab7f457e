// Stand-in for Unitycoding's UIWidget: a UI panel shown and closed through its CanvasGroup; its show and close animations end at once (scale one, scale zero).
using UnityEngine;

namespace Unitycoding.UIWidgets
{
	[RequireComponent(typeof(CanvasGroup))]
	public class UIWidget : MonoBehaviour
	{
		CanvasGroup m_CanvasGroup;
		RectTransform m_RectTransform;

		public CanvasGroup canvasGroup => m_CanvasGroup;
		public RectTransform rectTransform => m_RectTransform;
		public bool IsVisible => m_CanvasGroup != null && m_CanvasGroup.alpha > 0f;

		public virtual void OnEnable()
		{
			m_RectTransform = GetComponent<RectTransform>();
			m_CanvasGroup = GetComponent<CanvasGroup>();
			if (m_CanvasGroup == null)
				m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
		}

		public virtual void Show()
		{
			if (!gameObject.activeSelf)
				gameObject.SetActive(true);
			if (m_CanvasGroup == null)
				OnEnable();
			transform.localScale = Vector3.one;
			m_CanvasGroup.alpha = 1f;
			m_CanvasGroup.interactable = true;
			m_CanvasGroup.blocksRaycasts = true;
			Focus();
		}

		public virtual void Close()
		{
			if (m_CanvasGroup == null)
				return;
			transform.localScale = Vector3.zero;
			m_CanvasGroup.alpha = 0f;
			m_CanvasGroup.interactable = false;
			m_CanvasGroup.blocksRaycasts = false;
		}

		public void Focus() => transform.SetAsLastSibling();
	}
}
