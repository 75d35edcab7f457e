// Stand-in for UnityEngine's Physics: raycasts against the shapes of the enabled colliders of active objects.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Raycast takes the first of Cast's hits. Cast skips colliders that are inactive, are on
	/// layers outside the mask, or have bounds the ray misses, and only then calls the collider's
	/// own Intersect.
	/// </summary>
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray.origin, ray.direction, out _, maxDistance, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : default;
			return hits.Count > 0;
		}

		/// <summary>
		/// Results here come nearest first, and a short buffer keeps the nearest hits, while Unity
		/// leaves the order undefined.
		/// </summary>
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results)
		{
			List<RaycastHit> hits = Cast(ray.origin, ray.direction, float.PositiveInfinity, DefaultRaycastLayers);
			int n = System.Math.Min(hits.Count, results.Length);
			hits.CopyTo(0, results, 0, n);
			return n;
		}

		internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
			Cast(Collider.all, origin, direction, maxDistance, layerMask);

		// Every hit within maxDistance on the mask's layers, nearest first (one per collider).
		internal static List<RaycastHit> Cast(IEnumerable<Collider> colliders, Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero)
				return hits;
			foreach (Collider collider in colliders)
			{
				if (!collider.Active || (layerMask & (1 << collider.gameObject.layer)) == 0 || !Crosses(collider.bounds, origin, dir, maxDistance))
					continue;
				if (collider.Intersect(origin, dir, out float distance, out Vector3 normal, out Vector2 uv) && distance <= maxDistance)
					hits.Add(new RaycastHit { point = origin + dir * distance, normal = normal, distance = distance, textureCoord = uv, collider = collider });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		// Quick test of the ray against an axis-aligned box, before the exact shape.
		static bool Crosses(Bounds b, Vector3 origin, Vector3 dir, float maxDistance)
		{
			float tMin = 0f, tMax = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				if (System.Math.Abs(dir[i]) < 1e-12f)
				{
					if (origin[i] < b.min[i] || origin[i] > b.max[i])
						return false;
					continue;
				}
				float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
				tMin = System.Math.Max(tMin, System.Math.Min(t1, t2));
				tMax = System.Math.Min(tMax, System.Math.Max(t1, t2));
			}
			return tMin <= tMax + 1e-4f;
		}
	}
}
