// Stand-in for eppz! Geometry's Segment: a line segment with segment-segment intersection.
using UnityEngine;

namespace EPPZ.Geometry.Model
{
	public class Segment
	{
		public Vector2 a, b;

		public static Segment SegmentWithPoints(Vector2 a, Vector2 b) => new Segment { a = a, b = b };

		// True when the closed segments cross or touch; the intersection point is written then.
		public bool IntersectionWithSegment(Segment segment, ref Vector2 intersectionPoint)
		{
			Vector2 r = b - a, s = segment.b - segment.a, qp = segment.a - a;
			float denom = r.x * s.y - r.y * s.x;
			if (denom == 0f) return false;
			float t = (qp.x * s.y - qp.y * s.x) / denom, u = (qp.x * r.y - qp.y * r.x) / denom;
			if (t < 0f || t > 1f || u < 0f || u > 1f) return false;
			intersectionPoint = a + r * t;
			return true;
		}

		// The closest point of the segment to the given point.
		internal Vector2 ClosestPoint(Vector2 point)
		{
			Vector2 d = b - a;
			float len2 = d.x * d.x + d.y * d.y;
			if (len2 == 0f) return a;
			float t = Mathf.Clamp01(((point.x - a.x) * d.x + (point.y - a.y) * d.y) / len2);
			return a + d * t;
		}
	}
}
