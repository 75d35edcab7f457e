// Stand-in for Poly2Tri's DTSweepContext: holds the polygon prepared for triangulation.
namespace Poly2Tri
{
	public class DTSweepContext
	{
		internal Polygon polygon;

		public void PrepareTriangulation(Polygon poly) => polygon = poly;
	}
}
