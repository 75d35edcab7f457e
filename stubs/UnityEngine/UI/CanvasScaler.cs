// Stand-in for UnityEngine.UI's CanvasScaler: scales a canvas to the screen in Unity (the canvas keeps the screen's size here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
	}
}
