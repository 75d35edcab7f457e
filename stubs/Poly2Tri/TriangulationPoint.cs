// Stand-in for Poly2Tri's TriangulationPoint: a 2D point; triangles refer to the caller's point objects.
namespace Poly2Tri
{
	public class TriangulationPoint
	{
		public double X, Y;

		public TriangulationPoint(double x, double y) { X = x; Y = y; }
	}
}
