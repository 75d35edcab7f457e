using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.math;
using com.drarezo.worldmaker.data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.drarezo.utilities.extensions
{
	internal static class GameExtensions
	{
		/// <summary>
		/// The amount in the player's currency, e.g. "$1,200".
		/// </summary>
		public static string AsMoney(this int amount)
		{
			return CurrencyCharacters.GetFormattedAmount(amount);
		}

		/// <summary>
		/// Meters to world units.
		/// </summary>
		public static float M(this float meters)
		{
			return meters / MetricUnits.METERS_PER_UNIT;
		}

		/// <summary>
		/// Great-circle distance, in kilometres unless another unit is given.
		/// </summary>
		public static double DistanceTo(this GeoCoordinates from, GeoCoordinates to, UnitOfLength unitOfLength = null)
		{
			double fromLat = Math.PI * from.Latitude / 180d;
			double toLat = Math.PI * to.Latitude / 180d;
			double theta = Math.PI * (from.Longitude - to.Longitude) / 180d;
			double cos = Math.Sin(fromLat) * Math.Sin(toLat) + Math.Cos(fromLat) * Math.Cos(toLat) * Math.Cos(theta);
			double miles = Math.Acos(Math.Max(-1d, Math.Min(1d, cos))) * 180d / Math.PI * 60d * 1.1515d;
			return (unitOfLength ?? UnitOfLength.Kilometers).ConvertFromMiles(miles);
		}

		public static IEnumerable<Vector2Int> GetAdjacentCells(this Vector2Int cell, int gridSpanW, int gridSpanH)
		{
			return GridFunctions.GetAdjacentCells(cell, gridSpanW, gridSpanH);
		}

		/// <summary>
		/// Replaces the button's click handlers with the click sound and action.
		/// </summary>
		public static void Assign(this Button button, UnityAction action)
		{
			ButtonAssignment.Assign(button, action);
		}

		public static List<Vector2> SimplifyCurvePoints(this List<Vector2> points, float epsilon)
		{
			return Math2d.SimplifyCurvePoints(points, epsilon);
		}

		public static List<Vector3> RecursiveSimplification(this List<Vector3> points, float simplification)
		{
			return Math2d.RecursiveSimplification(points, simplification);
		}

		/// <summary>
		/// A point spread uniformly over the mesh's surface: a triangle is drawn with a chance
		/// proportional to its area, then a point inside it. Vector3.zero for a mesh without
		/// triangles.
		/// </summary>
		public static Vector3 GetRandomPointOnMesh(this Mesh mesh)
		{
			Vector3[] vertices = mesh.vertices;
			int[] triangles = mesh.triangles;
			if (triangles.Length < 3)
			{
				return Vector3.zero;
			}
			var cumulative = new float[triangles.Length / 3];
			float total = 0f;
			for (int t = 0; t < cumulative.Length; t++)
			{
				Vector3 a = vertices[triangles[3 * t]];
				total += Vector3.Cross(vertices[triangles[3 * t + 1]] - a, vertices[triangles[3 * t + 2]] - a).magnitude;
				cumulative[t] = total;
			}
			float pick = UnityEngine.Random.Range(0f, total);
			int chosen = 0;
			while (chosen < cumulative.Length - 1 && cumulative[chosen] < pick)
			{
				chosen++;
			}
			float r1 = Mathf.Sqrt(UnityEngine.Random.value), r2 = UnityEngine.Random.value;
			return vertices[triangles[3 * chosen]] * (1f - r1) + vertices[triangles[3 * chosen + 1]] * (r1 * (1f - r2)) + vertices[triangles[3 * chosen + 2]] * (r1 * r2);
		}

		/// <summary>
		/// Reorders in place so that the stations taken in turn are spread out: a random first one,
		/// then each time the one farthest from all already taken.
		/// </summary>
		public static void ShuffleByDistance(this IObjectOnMap[] stations)
		{
			if (stations.Length < 2)
			{
				return;
			}
			int first = UnityEngine.Random.Range(0, stations.Length);
			IObjectOnMap swap = stations[0];
			stations[0] = stations[first];
			stations[first] = swap;
			var nearest = stations.Select(s => (s.GetPoint() - stations[0].GetPoint()).sqrMagnitude).ToArray();
			for (int placed = 1; placed < stations.Length; placed++)
			{
				int farthest = placed;
				for (int i = placed + 1; i < stations.Length; i++)
				{
					if (nearest[i] > nearest[farthest])
					{
						farthest = i;
					}
				}
				swap = stations[placed];
				stations[placed] = stations[farthest];
				stations[farthest] = swap;
				float swapDistance = nearest[placed];
				nearest[placed] = nearest[farthest];
				nearest[farthest] = swapDistance;
				Vector3 point = stations[placed].GetPoint();
				for (int i = placed + 1; i < stations.Length; i++)
				{
					nearest[i] = Mathf.Min(nearest[i], (stations[i].GetPoint() - point).sqrMagnitude);
				}
			}
		}
	}
}
