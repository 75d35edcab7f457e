using System.Collections.Generic;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.utilities.math
{
	public static class PolygonArea
	{
		/// <summary>
		/// Area of the polygon's outline on the ground plane (x/z) in square world units; holes are
		/// not subtracted.
		/// </summary>
		public static float polygonArea(OsmPolygon polygon)
		{
			Vector3[] points = polygon.worldCoordinates;
			if (points == null || points.Length < 3)
			{
				return 0f;
			}
			float doubled = 0f;
			for (int i = 0; i < points.Length; i++)
			{
				Vector3 a = points[i], b = points[(i + 1) % points.Length];
				doubled += a.x * b.z - b.x * a.z;
			}
			return Mathf.Abs(doubled) / 2f;
		}

		/// <summary>
		/// n points spread uniformly over the triangles tri of coords: a triangle is picked with a
		/// chance proportional to its area, then a point inside it. Three numbers in 0..1 are taken
		/// from random per point, so the same stream gives the same points.
		/// </summary>
		public static List<Vector3> randomFromArea(Vector3[] coords, int[] tri, int n, IEnumerator<float> random)
		{
			var result = new List<Vector3>(n);
			int triangles = tri.Length / 3;
			if (triangles == 0)
			{
				return result;
			}
			var cumulative = new float[triangles];
			float total = 0f;
			for (int t = 0; t < triangles; t++)
			{
				total += TriangleArea(coords[tri[3 * t]], coords[tri[3 * t + 1]], coords[tri[3 * t + 2]]);
				cumulative[t] = total;
			}
			for (int i = 0; i < n; i++)
			{
				float pick = Next(random) * total;
				int t = 0;
				while (t < triangles - 1 && cumulative[t] < pick)
				{
					t++;
				}
				Vector3 a = coords[tri[3 * t]], b = coords[tri[3 * t + 1]], c = coords[tri[3 * t + 2]];
				float r1 = Mathf.Sqrt(Next(random)), r2 = Next(random);
				result.Add(a * (1f - r1) + b * (r1 * (1f - r2)) + c * (r1 * r2));
			}
			return result;
		}

		private static float TriangleArea(Vector3 a, Vector3 b, Vector3 c)
		{
			return Vector3.Cross(b - a, c - a).magnitude / 2f;
		}

		private static float Next(IEnumerator<float> random)
		{
			random.MoveNext();
			return random.Current;
		}
	}
}
