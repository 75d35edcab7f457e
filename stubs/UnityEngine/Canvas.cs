// Stand-in for UnityEngine's Canvas: where UI is rendered (render mode, camera, sorting); a root screen-space canvas covers the screen.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }

		public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

		public static void ForceUpdateCanvases() { }
	}
}
