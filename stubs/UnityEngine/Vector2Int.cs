// Stand-in for UnityEngine's Vector2Int: integer 2D vector (grid cells).
using System;

namespace UnityEngine
{
	/// <summary>
	/// An integer 2D vector; == and Equals compare exactly, and sqrMagnitude uses int arithmetic,
	/// so large components overflow.
	/// </summary>
	public struct Vector2Int : IEquatable<Vector2Int>
	{
		int m_X, m_Y;

		public Vector2Int(int x, int y) { m_X = x; m_Y = y; }

		public int x { get => m_X; set => m_X = value; }
		public int y { get => m_Y; set => m_Y = value; }

		public static Vector2Int zero => new Vector2Int(0, 0);
		public static Vector2Int one => new Vector2Int(1, 1);

		public int sqrMagnitude => x * x + y * y;
		public float magnitude => (float)Math.Sqrt(x * x + y * y);

		public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
		public static Vector2Int operator -(Vector2Int a, Vector2Int b) => new Vector2Int(a.x - b.x, a.y - b.y);
		public static Vector2Int operator *(Vector2Int a, int d) => new Vector2Int(a.x * d, a.y * d);
		public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
		public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);

		public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);

		public bool Equals(Vector2Int other) => this == other;
		public override bool Equals(object other) => other is Vector2Int v && this == v;
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
		public override string ToString() => "(" + x.ToString(Mathf.Inv) + ", " + y.ToString(Mathf.Inv) + ")";
	}
}
