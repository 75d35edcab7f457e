// Stand-in for UnityEngine.UI's VerticalLayoutGroup: stacks children vertically in Unity (not arranged here).
namespace UnityEngine.UI
{
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}
}
