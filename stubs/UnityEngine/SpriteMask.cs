// Stand-in for UnityEngine's SpriteMask: keeps its cutoff and sorting range.
namespace UnityEngine
{
	public class SpriteMask : Renderer
	{
		public float alphaCutoff { get; set; } = 0.2f;
		public int frontSortingOrder { get; set; }
		public int backSortingOrder { get; set; }
	}
}
