// Stand-in for Poly2Tri's DelaunayTriangle: three input points, counter-clockwise.
namespace Poly2Tri
{
	public class DelaunayTriangle
	{
		public readonly TriangulationPoint[] Points;

		public DelaunayTriangle(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c) { Points = new[] { a, b, c }; }
	}
}
