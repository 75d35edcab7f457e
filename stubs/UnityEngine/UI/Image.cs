// Stand-in for UnityEngine.UI's Image: a sprite with its draw type, fill amount and aspect setting.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] float m_FillAmount = 1f;
		[SerializeField] bool m_PreserveAspect;

		public Sprite sprite { get => m_Sprite; set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }

		public Type type { get => m_Type; set => m_Type = value; }

		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

		public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }

		public float alphaHitTestMinimumThreshold { get; set; }

		// The rect takes the sprite's pixel size (one canvas unit per pixel).
		public override void SetNativeSize()
		{
			if (m_Sprite == null || rectTransform == null)
				return;
			Rect r = m_Sprite.rect;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(r.width, r.height);
		}
	}
}
