using UnityEngine;

// Mercator projection with WGS84 datum
public class MercatorProjection
{
	// semi-major radius
	private const float SM_A = 6378137.0f;
	// semi-minor radius (not used)
	private const float SM_B = SM_A;

	/// <summary>
	/// Earth circumference in meters, which is the width of the zoom-0 tile.
	/// </summary>
	private const float INIT_RES = 40075016.6856f;

	public const float ORIGIN_SHIFT = 20037508.3428f;

	private const float INIT_RES_divine2 = 20037508.3428f;
	private const float INIT_RES_divine4 = 10018754.1714f;
	private const float INIT_RES_divine8 = 5009377.0857f;
	private const float INIT_RES_divine16 = 2504688.5428f;
	private const float INIT_RES_divine32 = 1252344.2714f;
	private const float INIT_RES_divine64 = 626172.1357f;
	private const float INIT_RES_divine16384 = 2445.9849375f;
	private const float INIT_RES_divine2048 = 19567.87950f;


	public MercatorProjection()
	{
	}

	public static float degToRad(float a)
	{
		return a * Mathf.PI / 180;
	}



	// from WGS84
	// result in meters
	public float projLatToMeters(float lat)
	{

		lat = degToRad(lat);
		// Cos is clamped at 0.001 so the poles do not divide by zero.
		float posY = SM_A * Mathf.Log((Mathf.Sin(lat) + 1) / Mathf.Max(Mathf.Cos(lat), 0.001f));

		return posY;
	}

	// from WGS84
	// result in meters
	public float projLonToMeters(float lon)
	{

		lon = degToRad(lon);
		float posX = SM_A * lon;

		return posX;
	}

	/// <summary>
	/// Meters per tile at the given zoom: the circumference divided by 2 to the power zoom.
	/// Example: zoom 14 gives about 2445.98.
	/// </summary>
	public static float resolution(int zoom)
	{
		if (zoom == 14)
			return INIT_RES_divine16384;
		if (zoom == 11)
			return INIT_RES_divine2048;
		if (zoom == 0)
			return INIT_RES;
		else if (zoom == 1)
			return ORIGIN_SHIFT;
		else if (zoom == 2)
			return INIT_RES_divine4;
		else if (zoom == 3)
			return INIT_RES_divine8;
		else if (zoom == 4)
			return INIT_RES_divine16;
		else if (zoom == 5)
			return INIT_RES_divine32;
		else if (zoom == 6)
			return INIT_RES_divine64;
		else return (float)(INIT_RES / Mathf.Pow(2, zoom));
	}

	public static float resolutionOld(int zoom)
	{
		return (float)(INIT_RES / Mathf.Pow(2, zoom));
	}

	// result in WGS84
	public static float metersToLat(float my)
	{

		// Inverse of the spherical Mercator y: meters to degrees, then the Gudermannian function.
		float lat = my / ORIGIN_SHIFT * 180f;
		lat = 180 / Mathf.PI * (2 * Mathf.Atan(Mathf.Exp(degToRad(lat))) - Mathf.PI / 2);
		return lat;
	}


	public static float metersToLon(float mx)
	{
		float lon = mx / ORIGIN_SHIFT * 180f;
		return lon;
	}

	/// <summary>
	/// Mercator scale factor at a latitude, 1/cos, clamped near the poles.
	/// </summary>
	public static float MetersScaler(float lat)
	{
		return 1f / (Mathf.Max(Mathf.Cos(degToRad(lat)), 0.001f));

	}

	// we store geo coords as floats 
	// they will be somewhat accurate at the center
	// as we move far away from the center, there will be innacuracies, but they will be relative to the center, and may be small - so we just dont care
	public static string LatLonToString(float lat, float lon)
	{
		// Whole degrees and truncated minutes. Example: -33.5 gives 33°30'S.
		return string.Format("{0}°{1}'{2} {3}°{4}'{5}",
			System.Math.Abs(System.Math.Truncate(lat)),
			System.Math.Abs(System.Math.Truncate((lat - System.Math.Truncate(lat)) * 60)),
			lat < 0 ? "S" : "N",
			System.Math.Abs(System.Math.Truncate(lon)),
			 System.Math.Abs(System.Math.Truncate((lon - System.Math.Truncate(lon)) * 60)),
			 lon < 0 ? "W" : "E");
	}
}
