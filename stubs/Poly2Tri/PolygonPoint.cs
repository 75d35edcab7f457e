// Stand-in for Poly2Tri's PolygonPoint (this fork's constructor takes an index too).
namespace Poly2Tri
{
	public class PolygonPoint : TriangulationPoint
	{
		public PolygonPoint(double x, double y, int index) : base(x, y) { }
	}
}
