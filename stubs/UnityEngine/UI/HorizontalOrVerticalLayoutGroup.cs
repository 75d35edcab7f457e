// Stand-in for UnityEngine.UI's HorizontalOrVerticalLayoutGroup: the spacing between children (kept, not applied).
namespace UnityEngine.UI
{
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;

		public float spacing { get => m_Spacing; set => m_Spacing = value; }
	}
}
