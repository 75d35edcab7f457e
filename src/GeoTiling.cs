/*
 * Builds GeoTile records for map tiles at a zoom level, either from a latitude and longitude or
 * from tile indices. Each tile stores its x and y indices, the Web Mercator meters of its start
 * corner worked out from MercatorProjection.resolution and ORIGIN_SHIFT, and that corner converted
 * back to degrees.
 */
using com.drarezo.operator112.webservices;
using UnityEngine;

public class GeoTile
{

	public readonly long tx;
	public readonly long ty;
	public readonly float mx;
	public readonly float my;
	public readonly float lat;
	public readonly float lon;
	public readonly int zoom;


	/// <summary>
	/// Longitude comes before latitude in the parameters, unlike the field order.
	/// </summary>
	public GeoTile(long tx_, long ty_, float mx_, float my_, float lon_, float lat_, int zoom_)
	{
		tx = tx_;
		ty = ty_;
		lat = lat_;
		lon = lon_;
		zoom = zoom_;
		mx = mx_;
		my = my_;
	}

	public override string ToString()
	{
		// Produces keys such as tile_tx4_ty4_z3.
		return string.Format("tile_tx{0}_ty{1}_z{2}", tx, ty, zoom);
	}
}

public class GeoTiling
{

	public GeoTiling()
	{

	}

	private long lat2tile(float lat, int z)
	{
		// Slippy-map row from latitude: at lat 0 the log term is ln(1) = 0, so the row is 0.5 *
		// 2^z, which is 4 at zoom 3.
		return (long)(Mathf.Floor((1 - Mathf.Log(Mathf.Tan(lat * Mathf.PI / 180) + 1 / Mathf.Cos(lat * Mathf.PI / 180)) / Mathf.PI) / 2 * Mathf.Pow(2, z)));
	}

	// Web Mercator meters
	private float startX(long tx, int z)
	{
		return MercatorProjection.resolution(z) * tx - MercatorProjection.ORIGIN_SHIFT;
	}

	// Longitude
	private float startLon(long tx, int z)
	{
		return MercatorProjection.metersToLon(startX(tx, z));
	}

	// Web Mercator meters
	private float startY(long ty, int z)
	{
		return MercatorProjection.resolution(z) * ty - MercatorProjection.ORIGIN_SHIFT;
	}

	// Latitude
	private float startLat(long ty, int z)
	{
		return MercatorProjection.metersToLat(startY(ty, z));
	}

	public GeoTile tileForLatLon(float lat, float lon, int zoomLevel)
	{
		// This equals 2^zoom for a zoom of 1 or more; at zoom 3 there are 8 columns, so lon 0
		// gives column floor(8 * 0.5) = 4.
		var num = 2 << (zoomLevel - 1);
		var tx = (long)(Mathf.Floor(num * ((lon + 180f) / 360f)));
		var ty = lat2tile(lat, zoomLevel);
		var mx = startX(tx, zoomLevel);
		var my = startY(ty, zoomLevel);
		var slat = startLat(ty, zoomLevel);
		var slon = startLon(tx, zoomLevel);
		return new GeoTile(tx, ty, mx, my, slon, slat, zoomLevel);
	}

	public GeoTile tileForXY(long x, long y, int zoomLevel)
	{

		var tx = x;
		var ty = y;
		var zoom = zoomLevel;
		var mx = startX(tx, zoom);
		var my = startY(ty, zoom);
		var slat = startLat(ty, zoom);
		var slon = startLon(tx, zoom);

		return new GeoTile(tx, ty, mx, my, slon, slat, zoom);
	}
}
