/*
 * IPosMapper implementations that turn geographic coordinates into Unity positions, built to be
 * chained. A base projection (Web Mercator meters, degrees projected through MercatorProjection,
 * or a plain lat/lon box) can be wrapped by mappers that shift, scale or raise points by terrain
 * height. Each wrapper calls its base mapper's toUnitySpace and then adjusts the result.
 * ToWorldSpace, the reverse direction, is implemented only by WebMercatorMapper and by ScaleMapper
 * passing through to its base; the others throw NotSupportedException.
 */
using UnityEngine;

namespace com.drarezo.utilities.geo
{
	public class ShiftMapper : IPosMapper
	{
		private IPosMapper baseMapper;
		private Vector3 shift;

		public ShiftMapper(IPosMapper baseMapper, Vector3 shift)
		{
			this.baseMapper = baseMapper;
			this.shift = shift;
		}

		public Vector3 toUnitySpace(float lat, float lon, float altMeters)
		{
			return baseMapper.toUnitySpace(lat, lon, altMeters) + shift;
		}

		public Vector2 ToWorldSpace(Vector3 position)
		{
			throw new System.NotSupportedException();
		}
	}

	public class ScaleMapper : IPosMapper
	{
		private IPosMapper baseMapper;
		private Vector3 scale;

		public ScaleMapper(Vector3 scale, IPosMapper baseMapper)
		{
			this.baseMapper = baseMapper;
			this.scale = scale;
		}

		public Vector3 toUnitySpace(float lat, float lon, float altMeters)
		{
			Vector3 v = baseMapper.toUnitySpace(lat, lon, altMeters);
			return new Vector3(v.x * scale.x, v.y * scale.y, v.z * scale.z);
		}

		public Vector2 ToWorldSpace(Vector3 position)
		{
			// Undoes the scale one component at a time before asking the base mapper, so a zero
			// scale component makes that coordinate infinite or NaN.
			Vector3 p = new Vector3(position.x / scale.x, position.y / scale.y, position.z / scale.z);
			return baseMapper.ToWorldSpace(p);
		}
	}

	public class ElevationMapper : IPosMapper
	{
		private IPosMapper baseMapper;
		private float dimX, dimY;
		private Elevation ele;

		public ElevationMapper(float dimX, float dimY, IPosMapper baseMapper, Elevation ele)
		{
			this.baseMapper = baseMapper;
			this.dimX = dimX; this.dimY = dimY;
			this.ele = ele;
		}

		public Vector3 toUnitySpace(float lat, float lon, float altMeters)
		{

			Vector3 point = baseMapper.toUnitySpace(lat, lon, altMeters);
			// The point is turned into fractions of a dimX by dimY area, clamped to 0..1, so
			// points outside take the nearest edge's height.
			float x = Mathf.Min(Mathf.Max(point.x / dimX, 0), 1);
			// z is negated, so the area is expected to lie at negative z; z = -250 with dimY 500
			// gives row fraction 0.5.
			float y = Mathf.Min(Mathf.Max(-point.z / dimY, 0), 1);
			// Only y is raised; x and z stay as the base mapper placed them.
			float dElevation = (float)ele.GetElevationByFraction(x, y);
			return point + new Vector3(0, dElevation, 0);
		}

		public Vector2 ToWorldSpace(Vector3 position)
		{
			throw new System.NotSupportedException();
		}
	}

	public class WebMercatorMapper : IPosMapper
	{
		private float x0, y0;
		private int zoom;
		private float res;
		private float quadSize;
		MercatorProjection projection = new MercatorProjection();

		/// <summary>
		/// The origin is given as Y then X, matching the (y, x) order of toUnitySpace.
		/// </summary>
		public WebMercatorMapper(float zeroY, float zeroX, int zoom, float quadSize)
		{
			x0 = zeroX;
			y0 = zeroY;
			this.zoom = zoom;
			this.quadSize = quadSize;
			res = MercatorProjection.resolution(zoom);
		}

		public Vector3 toUnitySpace(float y, float x, float altMeters = 0f)
		{
			// Scales meters so that one tile width, res, spans quadSize units. At zoom 14 res is
			// about 2446 m, so with quadSize 100 a point 1223 m east of x0 lands at x 50. Height
			// is scaled the same way, and Mercator y goes to Unity z.
			return new Vector3(quadSize * (x - x0) / res, quadSize * altMeters / res, quadSize * (y - y0) / res);
		}

		public Vector2 toUnitySpace(Vector2 position)
		{
			// Same scaling for a 2D point, with y staying in y.
			return new Vector3(quadSize * (position.x - x0) / res, quadSize * (position.y - y0) / res);
		}

		public Vector2 ToWorldSpace(Vector3 position)
		{
			// Inverse of the 3D toUnitySpace: Unity x and z go back to Mercator x and y, and the
			// height is dropped.
			return new Vector2(position.x * res / quadSize + x0, position.z * res / quadSize + y0);
		}

		public Vector2 ToWorldSpace(Vector2 position)
		{
			return new Vector2(position.x * res / quadSize + x0, position.y * res / quadSize + y0);
		}

		public com.drarezo.operator112.webservices.Bbox WorldBboxToUnityBbox(com.drarezo.operator112.webservices.Bbox worldBbox)
		{
			com.drarezo.operator112.webservices.Bbox unityBbox = new com.drarezo.operator112.webservices.Bbox();
			// Each bound gets the same offset and scale as a point, so min stays below max while
			// quadSize and res are positive.
			unityBbox.xMin = quadSize * (worldBbox.xMin - x0) / res;
			unityBbox.xMax = quadSize * (worldBbox.xMax - x0) / res;
			unityBbox.yMin = quadSize * (worldBbox.yMin - y0) / res;
			unityBbox.yMax = quadSize * (worldBbox.yMax - y0) / res;
			return unityBbox;
		}
	}

	public class Wgs84CoordinateMapper : IPosMapper
	{
		MercatorProjection projection = new MercatorProjection();
		private float zeroLat, zeroLon;
		private int zoom;
		private float x0, y0;

		public Wgs84CoordinateMapper(float zeroLat, float zeroLon, int zoom)
		{
			this.zeroLat = zeroLat; this.zeroLon = zeroLon;
			this.zoom = zoom;
			// x0 holds the projected latitude origin and y0 the longitude origin, and toUnitySpace
			// pairs them the same way.
			this.x0 = projection.projLatToMeters(zeroLat);
			this.y0 = projection.projLonToMeters(zeroLon);
		}

		public Vector3 toUnitySpace(float lat, float lon, float altMeters)
		{
			float posY = projection.projLatToMeters(lat);
			float posX = projection.projLonToMeters(lon);
			float res = MercatorProjection.resolution(zoom);
			// Longitude meters go to Unity x and latitude meters to z, measured in tile widths at
			// this zoom with no further scaling.
			return new Vector3((posX - y0) / res, altMeters / res, (posY - x0) / res);
		}

		public Vector2 ToWorldSpace(Vector3 position)
		{
			throw new System.NotSupportedException();
		}
	}

	public class GeoPosMapper : IPosMapper
	{
		float minLat;
		float maxLat;
		float minLon;
		float maxLon;
		float maxDiff;

		public GeoPosMapper(float minLat, float maxLat, float minLon, float maxLon)
		{
			this.minLat = minLat;
			this.maxLat = maxLat;
			this.minLon = minLon;
			this.maxLon = maxLon;

			float dLat = maxLat - minLat;
			float dLon = maxLon - minLon;

			// The larger span sets one scale for both axes, so the box fits in 10 units without
			// stretching either axis.
			this.maxDiff = Mathf.Max(dLat, dLon);
		}

		public Vector3 toUnitySpace(float lat, float lon, float altMeters)
		{
			// Latitude grows along x and longitude along z, mirrored so that maxLon sits at z 0;
			// altitude passes through unscaled. With lat 0..2 and lon 0..1, lat 1 and lon 0 give
			// (5, alt, 5).
			return new Vector3(10 * (lat - minLat) / maxDiff, altMeters, 10 * (-lon + maxLon) / maxDiff);
		}

		public Vector2 ToWorldSpace(Vector3 position)
		{
			throw new System.NotSupportedException();
		}
	}
}
