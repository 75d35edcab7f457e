// Stand-in for Poly2Tri's Polygon: an outer ring with holes; Triangles is filled by DTSweep.Triangulate.
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
	public class Polygon
	{
		internal readonly List<PolygonPoint> points;
		internal readonly List<Polygon> holes = new List<Polygon>();
		public IList<DelaunayTriangle> Triangles { get; internal set; } = new List<DelaunayTriangle>();

		public Polygon(IList<PolygonPoint> points)
		{
			if (points.Count < 3) throw new ArgumentException("List has fewer than 3 points", nameof(points));
			this.points = new List<PolygonPoint>(points);
			// A closing point equal to the first one is dropped.
			if (this.points[0].X == this.points[this.points.Count - 1].X && this.points[0].Y == this.points[this.points.Count - 1].Y)
				this.points.RemoveAt(this.points.Count - 1);
		}

		public void AddHole(Polygon poly) => holes.Add(poly);
	}
}
