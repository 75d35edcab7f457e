// Stand-in for UnityEngine.UI's ContentSizeFitter: sizes its rect to the content in Unity (not computed here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
	}
}
