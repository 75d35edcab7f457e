// Stand-in for A* Pathfinding's Int3: fixed-point node coordinates (1 world unit = Precision).
using System;
using UnityEngine;

namespace Pathfinding
{
	public struct Int3 : IEquatable<Int3>
	{
		public const int Precision = 1000;
		public const float FloatPrecision = 1000f;
		public const float PrecisionFactor = 0.001f;

		public int x;
		public int y;
		public int z;

		public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

		public static explicit operator Int3(Vector3 v) =>
			new Int3((int)Math.Round(v.x * FloatPrecision), (int)Math.Round(v.y * FloatPrecision), (int)Math.Round(v.z * FloatPrecision));

		public static explicit operator Vector3(Int3 p) => new Vector3(p.x * PrecisionFactor, p.y * PrecisionFactor, p.z * PrecisionFactor);

		public static Int3 operator -(Int3 a, Int3 b) => new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static bool operator ==(Int3 a, Int3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator !=(Int3 a, Int3 b) => !(a == b);

		// Length in fixed-point units, rounded, as path costs use it.
		public int costMagnitude => (int)Math.Round(Math.Sqrt((double)x * x + (double)y * y + (double)z * z));

		public bool Equals(Int3 other) => this == other;
		public override bool Equals(object obj) => obj is Int3 o && this == o;
		public override int GetHashCode() => x * 73856093 ^ y * 19349669 ^ z * 83492791;
		public override string ToString() => "( " + x + ", " + y + ", " + z + ")";
	}
}
