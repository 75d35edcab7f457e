using UnityEngine;

namespace com.drarezo.utilities.math
{
	public static class Math3d
	{
		public static Vector3 vectorZero = Vector3.zero;
		/// <summary>
		/// No rotation (the identity), not a quaternion of four zeros.
		/// </summary>
		public static Quaternion quaternionZero = Quaternion.identity;

		/// <summary>
		/// Projects point onto the line through linePoint1 and linePoint2; a projection outside the
		/// segment is replaced by the nearer end point.
		/// </summary>
		public static Vector3 ProjectPointOnLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
		{
			Vector3 line = linePoint2 - linePoint1;
			float lengthSqr = line.sqrMagnitude;
			if (lengthSqr == 0f)
			{
				return linePoint1;
			}
			float t = Vector3.Dot(point - linePoint1, line) / lengthSqr;
			if (t <= 0f)
			{
				return linePoint1;
			}
			if (t >= 1f)
			{
				return linePoint2;
			}
			return linePoint1 + line * t;
		}
	}
}
