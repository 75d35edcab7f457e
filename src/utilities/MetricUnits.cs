using UnityEngine;

namespace com.drarezo.utilities
{
	/// <summary>
	/// Conversions between real units and world units. The map is a web mercator grid at zoom 14
	/// with 4 world units per tile (the default quad size), so one world unit is about 611.5 m.
	/// Speeds in world units are per game second.
	/// </summary>
	public static class MetricUnits
	{
		public const float METERS_PER_UNIT = 2445.9849375f / 4f;

		private const float EARTH_CIRCUMFERENCE_M = 40075016.6856f;

		/// <summary>
		/// km/h to world units per second: 60 km/h is 16.7 m/s, about 0.027 units/s.
		/// </summary>
		public static float KmH(float kmh)
		{
			return KmhToMs(kmh) / METERS_PER_UNIT;
		}

		/// <summary>
		/// The inverse of KmH: world units per second back to km/h.
		/// </summary>
		public static float ToNormalKmH(float unitsPerSecond)
		{
			return unitsPerSecond * METERS_PER_UNIT * 3.6f;
		}

		public static float KmhToMs(float kmh)
		{
			return kmh / 3.6f;
		}

		/// <summary>
		/// Area in square meters of one web mercator tile at the given latitude and zoom: the
		/// tile's side is the equator length over 2^zoom, shrunk by cos(latitude).
		/// </summary>
		public static float SqMetersTileSize(float lat, int zoom)
		{
			float side = EARTH_CIRCUMFERENCE_M * Mathf.Cos(lat * Mathf.Deg2Rad) / Mathf.Pow(2f, zoom);
			return side * side;
		}
	}
}
