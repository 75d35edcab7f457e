/*
 * Vector3 helpers for ground-plane projection, Manhattan distance, offsetting, partial replacement
 * of components and random horizontal scatter.
 */
using UnityEngine;

namespace com.drarezo.utilities.extensions
{
	internal static class Vector3Extensions
	{
		internal static Vector2 ToVector2WithoutY(this Vector3 vector)
		{
			return new Vector2(vector.x, vector.z);
		}

		internal static float ManhattanDistanceTo(this Vector3 v1, Vector3 v2)
		{
			return Mathf.Abs(v1.x - v2.x) + Mathf.Abs(v1.y - v2.y) + Mathf.Abs(v1.z - v2.z);
		}

		internal static Vector3 MoveVectorBy(this Vector3 vector, float x, float y, float z)
		{
			return new Vector3(vector.x + x, vector.y + y, vector.z + z);
		}

		internal static Vector3 Set(
			this Vector3 vector,
			float? x = null,
			float? y = null,
			float? z = null
		)
		{
			// A null argument keeps the original component, so Set(y: 0) flattens only the height.
			x = x ?? vector.x;
			y = y ?? vector.y;
			z = z ?? vector.z;
			return new Vector3(x.Value, y.Value, z.Value);
		}

		internal static Vector3 OffsetInRandomRangeXZ(this Vector3 vector, float min, float max)
		{
			// The direction is a random unit vector on XZ and the length is drawn between min and
			// max, so the result lands in a ring around the point at the same height.
			return vector
				+ Random.insideUnitCircle.normalized.ToVector3WithoutY()
				* Random.Range(min, max);
		}
	}
}
