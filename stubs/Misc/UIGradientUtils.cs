// Stand-in for the UI Gradient package's helpers: gradient direction, the rect-to-gradient matrix and quad corners.
using UnityEngine;

public static class UIGradientUtils
{
	public struct Matrix2x3
	{
		public float m00, m01, m02, m10, m11, m12;

		public static Vector2 operator *(Matrix2x3 m, Vector2 v)
		{
			return new Vector2(m.m00 * v.x + m.m01 * v.y + m.m02, m.m10 * v.x + m.m11 * v.y + m.m12);
		}
	}

	// Corners of a quad in the order its four vertices come.
	public static readonly Vector2[] VerticePositions = { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };

	public static Vector2 RotationDir(float angle)
	{
		float rad = angle * Mathf.Deg2Rad;
		return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
	}

	// Maps a point of the rect to gradient space: y runs from 0 to 1 along dir across the rect, x across it.
	public static Matrix2x3 LocalPositionMatrix(Rect rect, Vector2 dir)
	{
		float span = Mathf.Abs(dir.x) * rect.width + Mathf.Abs(dir.y) * rect.height;
		Vector2 c = rect.center;
		Vector2 along = new Vector2(dir.x / span, dir.y / span);
		Vector2 across = new Vector2(dir.y / span, -dir.x / span);
		return new Matrix2x3
		{
			m00 = across.x, m01 = across.y, m02 = 0.5f - (across.x * c.x + across.y * c.y),
			m10 = along.x, m11 = along.y, m12 = 0.5f - (along.x * c.x + along.y * c.y),
		};
	}
}
