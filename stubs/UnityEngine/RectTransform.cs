// Stand-in for UnityEngine's RectTransform: anchors, pivot, size and anchored position; the rect follows the parent's rect (a root canvas covers the screen).
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

		// Changing anchors or pivot keeps anchoredPosition and sizeDelta, so the rect moves, as in Unity.
		public Vector2 anchorMin { get => m_AnchorMin; set { var p = anchoredPosition; m_AnchorMin = value; anchoredPosition = p; } }
		public Vector2 anchorMax { get => m_AnchorMax; set { var p = anchoredPosition; m_AnchorMax = value; anchoredPosition = p; } }
		public Vector2 pivot { get => m_Pivot; set { var p = anchoredPosition; m_Pivot = value; anchoredPosition = p; } }

		// The pivot's offset from the anchor reference point (the anchors, placed by the pivot when they are apart).
		public Vector2 anchoredPosition
		{
			get { Vector2 r = AnchorReference(); return new Vector2(localPosition.x - r.x, localPosition.y - r.y); }
			set { Vector2 r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 size = IsRootCanvas() ? new Vector2(Screen.width, Screen.height) : Vector2.Scale(ParentSize(), m_AnchorMax - m_AnchorMin) + m_SizeDelta;
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		Rect ParentRect() => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

		Vector2 ParentSize() => ParentRect().size;

		Vector2 AnchorReference()
		{
			Rect r = ParentRect();
			Vector2 a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
			return new Vector2(r.x + r.width * a.x, r.y + r.height * a.y);
		}

		// A screen-space canvas at the root covers the screen, placed so that world units are screen pixels.
		bool IsRootCanvas()
		{
			Canvas canvas = GetComponent<Canvas>();
			if (canvas == null || canvas.renderMode == RenderMode.WorldSpace || !canvas.isRootCanvas)
				return false;
			var place = new Vector3(m_Pivot.x * Screen.width, m_Pivot.y * Screen.height, 0f);
			if (position != place)
				position = place;
			return true;
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 s = m_SizeDelta;
			s[i] = size - ParentSize()[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = s;
		}

		// Bottom-left, top-left, top-right, bottom-right, in world space.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.y, 0f));
		}

		public void ForceUpdateRectTransforms() { }
	}
}
