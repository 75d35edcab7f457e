/*
 * Computes a career-point cost either by summing the points of the given district bounds or from
 * road and area figures; only the second form is floored at 1.
 */
using com.drarezo.operator112.webservices;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.utilities.geo
{
	public static class CareerPoints
	{
		public static int CalculateCost(List<DistrictBounds> districBounds)
		{
			return districBounds.Sum(d => d.CareerPoints);
		}

		public static int CalculateCost(float sqrtDistriq, float roadsDistriq)
		{
			// For example, roads 20000 and area 100 give 20000 / 10000 * 10 + 1 = 21.
			var points = roadsDistriq / 10000 * Mathf.Sqrt(sqrtDistriq) + 1;
			var rounded = (int)points;
			rounded = Mathf.Max(rounded, 1);
			return rounded;
		}
	}
}
