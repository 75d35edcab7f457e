/*
 * Converts between 3D points and 2D ground coordinates; dropping the height keeps x and z.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.utilities.extensions
{
	internal static class Vector3ArrayExtensions
	{
		internal static Vector2[] ToVector2ArrayWithoutY(this Vector3[] v3)
		{
			return System.Array.ConvertAll(v3, GetV2fromV3);
		}

		private static Vector2 GetV2fromV3(Vector3 v3)
		{
			return new Vector2(v3.x, v3.z);
		}

		internal static IEnumerable<Vector3> SwitchYToZ(
			this IEnumerable<Vector3> collection,
			float newY
		)
		{
			// Reads each input's y as the new z and replaces y with newY, so (1,2,3) with newY 5
			// becomes (1,5,2).
			return collection.Select(v2 => new Vector3(v2.x, newY, v2.y));
		}
	}
}
