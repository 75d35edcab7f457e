// Stand-in for UnityEngine's Random: a seedable xorshift128 generator; Range(int,int) excludes max, Range(float,float) includes it.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Every draw passes through Next under one lock. value divides 23 bits by 8388607, so both 0
	/// and 1 can come out: 0x7FFFFF gives exactly 1.
	/// </summary>
	public static class Random
	{
		static uint s0, s1, s2, s3;
		static readonly object Sync = new object();

		static Random()
		{
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed)
		{
			lock (Sync)
			{
				s0 = (uint)seed;
				s1 = s0 * 1812433253u + 1u;
				s2 = s1 * 1812433253u + 1u;
				s3 = s2 * 1812433253u + 1u;
			}
		}

		static uint Next()
		{
			lock (Sync)
			{
				uint t = s0 ^ (s0 << 11);
				s0 = s1; s1 = s2; s2 = s3;
				s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
				return s3;
			}
		}

		public static float value => (Next() & 0x7FFFFFu) / 8388607f;

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive) return (int)(minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
			if (minInclusive > maxExclusive) return (int)(minInclusive - Next() % (uint)((long)minInclusive - maxExclusive));
			return minInclusive;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float r = (float)Math.Sqrt(value), a = value * 2f * Mathf.PI;
				return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), a = value * 2f * Mathf.PI, r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);

		public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
	}
}
