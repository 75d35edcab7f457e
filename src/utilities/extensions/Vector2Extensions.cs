/*
 * Puts a 2D vector on the XZ ground plane, moving its y into z.
 */
using UnityEngine;

namespace com.drarezo.utilities.extensions
{
	internal static class Vector2Extensions
	{
		internal static Vector3 ToVector3WithoutY(this Vector2 vector)
		{
			return new Vector3(vector.x, 0f, vector.y);
		}
	}
}
