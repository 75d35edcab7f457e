// Stand-in for UnityEngine.Rendering's SortingGroup: keeps the group's sorting order.
namespace UnityEngine.Rendering
{
	public class SortingGroup : Behaviour
	{
		public int sortingOrder { get; set; }
	}
}
