// Stand-in for Poly2Tri's DTSweep: a constrained triangulation with holes (ear clipping with hole bridging) over the input points only.
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
	public static class DTSweep
	{
		public static void Triangulate(DTSweepContext tcx)
		{
			Polygon poly = tcx.polygon ?? throw new InvalidOperationException("PrepareTriangulation was not called");
			var all = new List<PolygonPoint>(poly.points);
			var holeStarts = new List<int>();
			foreach (Polygon hole in poly.holes)
			{
				holeStarts.Add(all.Count);
				all.AddRange(hole.points);
			}
			var xy = new double[all.Count * 2];
			for (int i = 0; i < all.Count; i++) { xy[2 * i] = all[i].X; xy[2 * i + 1] = all[i].Y; }
			List<int> idx = EarCut.Triangulate(xy, holeStarts);
			var tris = new List<DelaunayTriangle>(idx.Count / 3);
			for (int i = 0; i + 2 < idx.Count; i += 3)
				tris.Add(new DelaunayTriangle(all[idx[i]], all[idx[i + 1]], all[idx[i + 2]]));
			poly.Triangles = tris;
		}
	}
}
