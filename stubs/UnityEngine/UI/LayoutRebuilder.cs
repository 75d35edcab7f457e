// Stand-in for UnityEngine.UI's LayoutRebuilder: layout is not computed here, so rebuilding does nothing.
namespace UnityEngine.UI
{
	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }

		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}
