// Stand-in for UnityEngine's Physics2D: 3D rays against 2D colliders, each lying in the XY plane at its transform's z.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics2D
	{
		public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results)
		{
			var hits = new List<RaycastHit2D>();
			if (ray.direction.z != 0f)
				foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
				{
					if (!collider.isActiveAndEnabled || (Physics.DefaultRaycastLayers & (1 << collider.gameObject.layer)) == 0)
						continue;
					float t = (collider.transform.position.z - ray.origin.z) / ray.direction.z;
					Vector3 point = ray.GetPoint(t);
					if (t >= 0f && collider.OverlapPoint(point))
						hits.Add(new RaycastHit2D { collider = collider, point = point, distance = t });
				}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			int n = System.Math.Min(hits.Count, results.Length);
			hits.CopyTo(0, results, 0, n);
			return n;
		}
	}
}
