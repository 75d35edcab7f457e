/*
 * Geometry helpers for 2D points and the XZ plane. It provides Ramer–Douglas–Peucker curve
 * simplification built on a clamped point-to-segment distance, vertex-based polygon overlap tests,
 * and a strict bounding-box overlap test. It also builds integer grid keys from positions, maps a
 * canvas UV into a child rect, and repeatedly simplifies point sets larger than 16000 points.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.webservices;
using UnityEngine;
using com.drarezo.utilities.extensions;
using EPPZ.Geometry.Model;

namespace com.drarezo.utilities.math
{
	public class Math2d
	{
		/// <summary>
		/// Finds the interior point farthest from the chord between the endpoints. If that point is
		/// farther than e, the curve is split there and both halves are simplified; otherwise only
		/// the two endpoints are kept.
		/// </summary>
		public static List<Vector2> SimplifyCurvePoints(List<Vector2> vectors, float e)
		{
			var result = new List<Vector2>();

			// Fewer than three points are returned as the same list, not a copy.
			if (vectors.Count < 3)
			{
				return vectors;
			}

			FarthestPoint farthestPoint = GetFarthestPoint(vectors, e);

			if (farthestPoint.Distance > e)
			{
				// The split point belongs to both halves. For example, with 10 points and Index 4,
				// l1 covers 0–4 and l2 covers 4–9, and AddDistinctRange merges them.
				List<Vector2> l1 = vectors.GetRange(0, farthestPoint.Index + 1);
				List<Vector2> l2 = vectors.GetRange(farthestPoint.Index, vectors.Count - farthestPoint.Index);

				result = SimplifyCurvePoints(l1, e);
				result.AddDistinctRange(SimplifyCurvePoints(l2, e));
			}
			else
			{
				result.Add(vectors[0]);
				result.Add(vectors[vectors.Count - 1]);
			}

			return result;
		}

		/// <summary>
		/// Projects the point onto the segment and clamps u to [0, 1], so points past an end
		/// measure to the nearest endpoint. For example, a=(0,0), b=(2,0) and p=(3,1) give u=1.5,
		/// clamped to 1, which gives closest point (2,0) and distance √2.
		/// </summary>
		public static float PointLineDistance(Vector2 vector, Segment line)
		{
			float xDelta = line.b.x - line.a.x;
			float yDelta = line.b.y - line.a.y;

			// A zero-length segment would divide by zero below, so the distance to a is returned
			// instead.
			if (xDelta == 0 && yDelta == 0)
			{
				return Vector3.Distance(vector, line.a);
			}

			float u = ((vector.x - line.a.x) * xDelta + (vector.y - line.a.y) * yDelta) / (xDelta * xDelta + yDelta * yDelta);

			if (u > 1)
			{
				u = 1;
			}
			else if (u < 0)
			{
				u = 0;
			}

			float closestX = line.a.x + u * xDelta;
			float closestY = line.a.y + u * yDelta;

			return Mathf.Sqrt((closestX - vector.x) * (closestX - vector.x) + (closestY - vector.y) * (closestY - vector.y));
		}

		/// <summary>
		/// Scans only the interior points. A strict comparison keeps the first of equal maxima, and
		/// Index stays 0 with Distance 0 if every interior point lies on the chord.
		/// </summary>
		private static FarthestPoint GetFarthestPoint(List<Vector2> vectors, float e)
		{
			EPPZ.Geometry.Model.Segment seg = Segment.SegmentWithPoints(vectors[0], vectors[vectors.Count - 1]);

			float farthestPointValue = 0;
			int farthestPointIndex = 0;
			for (int i = 1; i < vectors.Count - 1; ++i)
			{
				float distance = PointLineDistance(vectors[i], seg);
				if (distance > farthestPointValue)
				{
					farthestPointValue = distance;
					farthestPointIndex = i;
				}
			}

			FarthestPoint fth = new FarthestPoint(farthestPointIndex, farthestPointValue);
			return fth;
		}

		private class FarthestPoint
		{
			public FarthestPoint(int index, float distance)
			{
				Index = index;
				Distance = distance;
			}
			public int Index { get; private set; }
			public float Distance { get; private set; }
		}

		/// <summary>
		/// Returns true as soon as any vertex of polygon2 lies inside polygon1; the vertices of
		/// polygon1 are not tested against polygon2.
		/// </summary>
		public static bool PolygonPolygonIntersection(Polygon polygon1, Polygon polygon2)
		{
			foreach (Vector2 p in polygon2.points)
			{
				if (polygon1.ContainsPoint(p))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks the points of polygon2's sub-polygons first, then falls back to polygon2's own
		/// vertices.
		/// </summary>
		public static bool PolygonPolygonIntersection2(Polygon polygon1, Polygon polygon2)
		{
			foreach (Polygon poly2 in polygon2.Polygons)
			{
				foreach (Vector2 point in poly2.points)
				{
					if (polygon1.ContainsPoint(point))
					{
						return true;
					}
				}
			}

			return PolygonPolygonIntersection(polygon1, polygon2);
		}

		/// <summary>
		/// Uses strict overlap, so boxes that only touch along an edge do not count as
		/// intersecting.
		/// </summary>
		public static bool BboxBboxIntersection(Bbox bbox1, Bbox bbox2)
		{
			return !(bbox1.xMax <= bbox2.xMin || bbox1.xMin >= bbox2.xMax || bbox1.yMin >= bbox2.yMax || bbox1.yMax <= bbox2.yMin);
		}

		/// <summary>
		/// Rounds x and z to the nearest 0.5, then scales x by 100000 and z by 10. For example,
		/// x=1.3 rounds to 1.5 (150000) and z=0.7 rounds to 0.5 (5), giving 150005.
		/// </summary>
		public static int GetPlaneIndex(Vector3 position)
		{
			var planeX = (int)(System.Math.Round(position.x * 2, System.MidpointRounding.AwayFromZero) / 2f * 100000f);
			var planeZ = (int)(System.Math.Round(position.z * 2, System.MidpointRounding.AwayFromZero) / 2f * 10f);
			var planeIndex = planeX + planeZ;

			return planeIndex;
		}

		/// <summary>
		/// Floors x and negated z to cell coordinates and multiplies the x cell by 100000. For
		/// example, cellSize 10 and position (25, 0, 12) give 2×100000 + floor(-1.2) = 199998.
		/// </summary>
		public static int GetPlaneIndex(Vector3 position, float cellSize)
		{
			int planeX = Mathf.FloorToInt(position.x / cellSize) * 100000;
			int planeZ = Mathf.FloorToInt(-position.z / cellSize);
			return planeX + planeZ;
		}

		/// <summary>
		/// Maps the UV to a world position from the canvas's world corner extents, then normalizes
		/// it against the target's extents. For example, with a canvas spanning x 0–100, a target
		/// spanning 20–70 and uv.x 0.5, the result is (50−20)/50 = 0.6.
		/// </summary>
		public static Vector2 GetRelativeTexCoord(RectTransform canvas, RectTransform target, Vector2 canvasUv)
		{
			Vector3[] targetCorners = new Vector3[4];
			Vector3[] canvasCorners = new Vector3[4];

			target.GetWorldCorners(targetCorners);
			canvas.GetWorldCorners(canvasCorners);

			float minX = targetCorners.Select(v => v.x).Min();
			float maxX = targetCorners.Select(v => v.x).Max();
			float minY = targetCorners.Select(v => v.y).Min();
			float maxY = targetCorners.Select(v => v.y).Max();

			float canvasMinX = canvasCorners.Select(v => v.x).Min();
			float canvasMaxX = canvasCorners.Select(v => v.x).Max();
			float canvasMinY = canvasCorners.Select(v => v.y).Min();
			float canvasMaxY = canvasCorners.Select(v => v.y).Max();

			Vector2 result = new Vector2((canvasUv.x * (canvasMaxX - canvasMinX) + canvasMinX - minX) / (maxX - minX), (canvasUv.y * (canvasMaxY - canvasMinY) + canvasMinY - minY) / (maxY - minY));

			return result;
		}

		/// <summary>
		/// While there are more than 16000 points, simplifies them in the XZ plane and retries with
		/// the tolerance multiplied by 5. Once the tolerance exceeds 10, the points are returned as
		/// they are. Starting at 1, that allows passes at 1 and 5 before 25 stops the recursion.
		/// </summary>
		public static Vector3[] RecursiveSimplification(Vector3[] points, float simplification)
		{
			if (points.Length > 16000)
			{
				if (simplification > 10)
				{
					return points;
				}
				return RecursiveSimplification(SimplifyCurvePoints(points.ToVector2ArrayWithoutY().ToList(), simplification).ToVector3ArrayXZ(0f).ToArray(), simplification * 5);
			}

			return points;
		}

		/// <summary>
		/// Converts to an array only when over the limit; otherwise the same list is returned.
		/// </summary>
		public static List<Vector3> RecursiveSimplification(List<Vector3> points, float simplification)
		{
			if (points.Count > 16000)
			{
				return RecursiveSimplification(points.ToArray(), simplification).ToList();
			}

			return points;
		}
	}
}
