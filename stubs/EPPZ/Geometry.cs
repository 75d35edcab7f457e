// Stand-in for eppz! Geometry's static Geometry helpers the game uses (with its local additions): centroids and polygon-polygon tests.
using System.Linq;
using EPPZ.Geometry.Model;
using UnityEngine;

namespace EPPZ.Geometry
{
	public static class Geometry
	{
		// Centroid of the polygons' outlines, weighted by each outline's area.
		public static Vector2 CentroidOfPolygons(Polygon[] polygons)
		{
			float sumArea = 0f;
			Vector2 sum = Vector2.zero;
			foreach (Polygon polygon in polygons)
			{
				Polygon outline = polygon.Polygons.Count == 0 ? polygon : Polygon.PolygonWithPoints(polygon.points);
				float area = outline.absArea;
				sum += outline.centroid * area;
				sumArea += area;
			}
			if (sumArea > 0f) return sum / sumArea;
			return polygons.Length == 0 ? Vector2.zero : polygons.Aggregate(Vector2.zero, (s, p) => s + p.centroid) / polygons.Length;
		}

		// True when an edge of one polygon crosses or touches an edge of the other.
		public static bool ArePolygonsIntersecting(Polygon polygon, Polygon other)
		{
			if (!polygon.bounds.Overlaps(other.bounds) && !Touch(polygon.bounds, other.bounds)) return false;
			var edges = polygon.GetAllEdges();
			Vector2 point = Vector2.zero;
			foreach (Edge edge in other.GetAllEdges())
			{
				float x0 = Mathf.Min(edge.a.x, edge.b.x), x1 = Mathf.Max(edge.a.x, edge.b.x), y0 = Mathf.Min(edge.a.y, edge.b.y), y1 = Mathf.Max(edge.a.y, edge.b.y);
				Rect b = polygon.bounds;
				if (x1 < b.xMin || x0 > b.xMax || y1 < b.yMin || y0 > b.yMax) continue;
				foreach (Edge mine in edges)
				{
					if (Mathf.Max(mine.a.x, mine.b.x) < x0 || Mathf.Min(mine.a.x, mine.b.x) > x1 || Mathf.Max(mine.a.y, mine.b.y) < y0 || Mathf.Min(mine.a.y, mine.b.y) > y1) continue;
					if (mine.IntersectionWithSegment(edge, ref point)) return true;
				}
			}
			return false;
		}

		public static bool IsPolygonContainsAnyPoint(Polygon polygon, Polygon other) => other.GetAllPoints().Any(polygon.ContainsPoint);

		// Every point of the other polygon inside, and no edges crossing.
		public static bool IsPolygonContainsPolygon(Polygon polygon, Polygon other) =>
			IsPolygonContainsPolygonFast(polygon, other) && other.GetAllPoints().All(polygon.ContainsPoint) && !ArePolygonsIntersecting(polygon, other);

		// Only the other polygon's outline points are tested.
		public static bool IsPolygonContainsPolygonFast(Polygon polygon, Polygon other)
		{
			Rect b = polygon.bounds, o = other.bounds;
			return o.xMin >= b.xMin && o.xMax <= b.xMax && o.yMin >= b.yMin && o.yMax <= b.yMax && other.points.All(polygon.ContainsPoint);
		}

		// The point of the edge closest to the given point.
		public static Vector2 GetPointOnEdge(Edge edge, Vector2 point) => edge.ClosestPoint(point);

		static bool Touch(Rect a, Rect b) => a.xMin <= b.xMax && b.xMin <= a.xMax && a.yMin <= b.yMax && b.yMin <= a.yMax;
	}
}
