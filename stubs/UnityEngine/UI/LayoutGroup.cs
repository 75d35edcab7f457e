// Stand-in for UnityEngine.UI's LayoutGroup: the base of the layout groups (children are not arranged here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
	}
}
