// Stand-in for UnityEngine.UI's ScrollRect: content moved inside a viewport by normalized position; onValueChanged and the vertical scrollbar follow at LateUpdate.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// This has no dragging, scroll wheel, inertia, elasticity or horizontal scrollbar, all of
	/// which Unity's ScrollRect handles.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] Scrollbar m_VerticalScrollbar;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		bool m_HasPrevPosition;
		Vector2 m_PrevPosition;

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
		public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public Scrollbar verticalScrollbar
		{
			get => m_VerticalScrollbar;
			set
			{
				if (m_VerticalScrollbar != null)
					m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
				m_VerticalScrollbar = value;
				if (m_VerticalScrollbar != null && IsActive())
					m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
			}
		}

		public Vector2 normalizedPosition
		{
			get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}

		public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }

		public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

		void SetVerticalNormalizedPosition(float value) { SetNormalizedPosition(value, 1); }

		RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

		static void Extent(RectTransform rt, int axis, out float min, out float size)
		{
			var corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			min = Mathf.Min(corners[0][axis], corners[2][axis]);
			size = Mathf.Abs(corners[2][axis] - corners[0][axis]);
		}

		// 0 shows the content's bottom (left) edge, 1 its top (right) edge.
		float GetNormalizedPosition(int axis)
		{
			if (m_Content == null || viewRect == null)
				return 0f;
			Extent(viewRect, axis, out float viewMin, out float viewSize);
			Extent(m_Content, axis, out float contentMin, out float contentSize);
			if (contentSize <= viewSize)
				return viewMin > contentMin ? 1f : 0f;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null || viewRect == null)
				return;
			Extent(viewRect, axis, out float viewMin, out float viewSize);
			Extent(m_Content, axis, out float contentMin, out float contentSize);
			float delta = viewMin - value * (contentSize - viewSize) - contentMin;
			if (Mathf.Abs(delta) > 0.01f)
			{
				Vector3 position = m_Content.position;
				position[axis] += delta;
				m_Content.position = position;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_VerticalScrollbar != null)
				m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
		}

		protected override void OnDisable()
		{
			if (m_VerticalScrollbar != null)
				m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
			base.OnDisable();
		}

		protected virtual void LateUpdate()
		{
			if (m_Content == null)
				return;
			Vector2 position = normalizedPosition;
			if (m_HasPrevPosition && position == m_PrevPosition)
				return;
			// Only the scrollbar's value follows here, while Unity also sizes the scrollbar handle
			// to the visible share of the content.
			if (m_VerticalScrollbar != null)
				m_VerticalScrollbar.value = position.y;
			if (m_HasPrevPosition)
				m_OnValueChanged.Invoke(position);
			m_PrevPosition = position;
			m_HasPrevPosition = true;
		}
	}
}
