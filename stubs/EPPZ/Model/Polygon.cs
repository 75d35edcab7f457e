// Stand-in for eppz! Geometry's Polygon (the game's modified copy): a ring with sub-polygons (holes or further parts, read even-odd), edges, area, centroid, point test; offset and union through Clipper2; ear-clipped triangulation.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using UnityEngine;

namespace EPPZ.Geometry.Model
{
	public class Polygon
	{
		const int Precision = 6;

		public Vector2[] points { get; private set; }
		public List<Polygon> Polygons = new List<Polygon>();
		Vertex[] vertices;
		Edge[] edges;
		public Rect bounds { get; private set; }

		bool measured;
		float measuredArea;
		Vector2 measuredCentroid;

		// Area and centroid of the even-odd region of all rings, so holes are taken out.
		public float absArea { get { Measure(); return measuredArea; } }
		public Vector2 centroid { get { Measure(); return measuredCentroid; } }

		public static Polygon PolygonWithPoints(params Vector2[] points)
		{
			var polygon = new Polygon { points = (Vector2[])points.Clone() };
			polygon.Calculate();
			return polygon;
		}

		public static Polygon PolygonWithPointList(List<Vector2> points) => PolygonWithPoints(points.ToArray());

		// A deep copy: own points and copies of the sub-polygons.
		public Polygon Copy()
		{
			Polygon copy = PolygonWithPoints(points);
			foreach (Polygon sub in Polygons) copy.AddPolygon(sub.Copy());
			return copy;
		}

		public void AddPolygon(Polygon polygon)
		{
			Polygons.Add(polygon);
			Rect b = bounds, o = polygon.bounds;
			bounds = Rect.MinMaxRect(Mathf.Min(b.xMin, o.xMin), Mathf.Min(b.yMin, o.yMin), Mathf.Max(b.xMax, o.xMax), Mathf.Max(b.yMax, o.yMax));
			measured = false;
		}

		// Rebuilds vertices, edges and bounds after points or sub-polygons changed.
		public void Calculate()
		{
			int n = points.Length;
			vertices = points.Select(p => new Vertex(p)).ToArray();
			edges = new Edge[n];
			for (int i = 0; i < n; i++) edges[i] = new Edge(vertices[i], vertices[(i + 1) % n]);
			for (int i = 0; i < n; i++)
			{
				edges[i].previousEdge = edges[(i + n - 1) % n];
				edges[i].nextEdge = edges[(i + 1) % n];
			}
			var all = GetAllPoints();
			bounds = all.Count == 0 ? new Rect() : Rect.MinMaxRect(all.Min(p => p.x), all.Min(p => p.y), all.Max(p => p.x), all.Max(p => p.y));
			measured = false;
		}

		// Even-odd over the edges of every ring, holes included.
		public bool ContainsPoint(Vector2 point)
		{
			Rect b = bounds;
			if (point.x < b.xMin || point.x > b.xMax || point.y < b.yMin || point.y > b.yMax) return false;
			bool inside = false;
			foreach (Vector2[] ring in Rings())
				for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
				{
					Vector2 pi = ring[i], pj = ring[j];
					if ((pi.y > point.y) != (pj.y > point.y) && point.x < (pj.x - pi.x) * (point.y - pi.y) / (pj.y - pi.y) + pi.x)
						inside = !inside;
				}
			return inside;
		}

		public List<Vector2> GetAllPoints() => Rings().SelectMany(r => r).ToList();

		public List<Polygon> GetAllPolygons()
		{
			var list = new List<Polygon> { this };
			foreach (Polygon sub in Polygons) list.AddRange(sub.GetAllPolygons());
			return list;
		}

		public List<Edge> GetAllEdges()
		{
			var list = new List<Edge>();
			EnumerateEdgesRecursive(list.Add);
			return list;
		}

		public void EnumerateEdgesRecursive(Action<Edge> action)
		{
			foreach (Edge edge in edges) action(edge);
			foreach (Polygon sub in Polygons) sub.EnumerateEdgesRecursive(action);
		}

		// Mitred offset of the region (negative shrinks); null when nothing is left.
		public Polygon OffsetPolygon(float offset) =>
			FromPaths(Clipper.InflatePaths(Region(FillRule.EvenOdd), offset, JoinType.Miter, EndType.Polygon, 2.0, Precision));

		// The region cleaned of self-intersections and needless points, then offset with round joins.
		public Polygon SimplifiedAndRoundedOffsetPolygon(float offset)
		{
			PathsD region = Clipper.SimplifyPaths(Region(FillRule.EvenOdd), 0.001);
			if (offset != 0f)
				region = Clipper.InflatePaths(region, offset, JoinType.Round, EndType.Polygon, 2.0, Precision, Mathf.Abs(offset) * 0.02);
			return FromPaths(region);
		}

		// Merges overlapping rings (non-zero fill, so rings wound against the outline stay holes).
		public Polygon UnionPolygon() => FromPaths(Region(FillRule.NonZero));

		public Polygon UnionPolygon(Func<Vector2[], Vector2[]> simplify) =>
			FromRings(Region(FillRule.NonZero).Select(path => simplify(ToRing(path))));

		// Triangles (counter-clockwise, x/y) of the even-odd region: each outer ring with its holes.
		internal void Triangulate(List<Vector2> vertices, List<int> triangles)
		{
			var clipper = new ClipperD(Precision);
			clipper.AddSubject(Paths());
			var tree = new PolyTreeD();
			clipper.Execute(ClipType.Union, FillRule.EvenOdd, tree);
			var outers = new List<PolyPathD>();
			for (int i = 0; i < tree.Count; i++) outers.Add(tree[i]);
			for (int k = 0; k < outers.Count; k++)
			{
				PolyPathD outer = outers[k];
				var rings = new List<PathD> { outer.Polygon };
				var holeStarts = new List<int>();
				int count = outer.Polygon.Count;
				for (int h = 0; h < outer.Count; h++)
				{
					PolyPathD hole = outer[h];
					holeStarts.Add(count);
					count += hole.Polygon.Count;
					rings.Add(hole.Polygon);
					for (int i = 0; i < hole.Count; i++) outers.Add(hole[i]);
				}
				var xy = new double[count * 2];
				int n = 0;
				foreach (PathD ring in rings)
					foreach (PointD p in ring) { xy[n++] = p.x; xy[n++] = p.y; }
				int first = vertices.Count;
				for (int i = 0; i < count; i++) vertices.Add(new Vector2((float)xy[2 * i], (float)xy[2 * i + 1]));
				foreach (int index in Poly2Tri.EarCut.Triangulate(xy, holeStarts)) triangles.Add(first + index);
			}
		}

		IEnumerable<Vector2[]> Rings()
		{
			yield return points;
			foreach (Polygon sub in Polygons)
				foreach (Vector2[] ring in sub.Rings()) yield return ring;
		}

		PathsD Paths() => new PathsD(Rings().Select(ring => new PathD(ring.Select(p => new PointD(p.x, p.y)))));

		PathsD Region(FillRule fillRule) => Clipper.Union(Paths(), null, fillRule, Precision);

		void Measure()
		{
			if (measured) return;
			double area = 0, cx = 0, cy = 0;
			foreach (PathD path in Polygons.Count == 0 ? new PathsD { Paths()[0] } : Region(FillRule.EvenOdd))
				for (int i = 0, j = path.Count - 1; i < path.Count; j = i++)
				{
					double cross = path[j].x * path[i].y - path[i].x * path[j].y;
					area += cross;
					cx += (path[j].x + path[i].x) * cross;
					cy += (path[j].y + path[i].y) * cross;
				}
			// With one ring its sign tells the winding; the region's holes carry the opposite sign.
			measuredArea = (float)Math.Abs(area / 2);
			measuredCentroid = area != 0 ? new Vector2((float)(cx / (3 * area)), (float)(cy / (3 * area)))
				: points.Length > 0 ? new Vector2(points.Average(p => p.x), points.Average(p => p.y)) : Vector2.zero;
			measured = true;
		}

		internal static float RingArea(Vector2[] ring)
		{
			double area = 0;
			for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++) area += (double)ring[j].x * ring[i].y - (double)ring[i].x * ring[j].y;
			return (float)Math.Abs(area / 2);
		}

		static Vector2[] ToRing(PathD path) => path.Select(p => new Vector2((float)p.x, (float)p.y)).ToArray();

		static Polygon FromPaths(PathsD paths) => FromRings(paths.Select(ToRing));

		// The largest ring becomes the polygon, the others its sub-polygons; null when no ring is left.
		static Polygon FromRings(IEnumerable<Vector2[]> rings)
		{
			Polygon polygon = null;
			foreach (Vector2[] ring in rings.Where(r => r != null && r.Length >= 3).OrderByDescending(RingArea))
			{
				if (polygon == null) polygon = PolygonWithPoints(ring);
				else polygon.AddPolygon(PolygonWithPoints(ring));
			}
			return polygon;
		}
	}
}
