using UnityEngine;

namespace com.drarezo.utilities.math
{
	public static class MathUtils
	{
		/// <summary>
		/// Maps value linearly from from1..to1 onto from2..to2, unclamped, so values outside the
		/// first range land outside the second.
		/// </summary>
		public static float Remap(float value, float from1, float to1, float from2, float to2)
		{
			return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
		}

		/// <summary>
		/// True when every axis differs by less than epsilon.
		/// </summary>
		public static bool CompareVector3(Vector3 a, Vector3 b, float epsilon)
		{
			return CompareFloat(a.x, b.x, epsilon) && CompareFloat(a.y, b.y, epsilon) && CompareFloat(a.z, b.z, epsilon);
		}

		public static bool CompareFloat(float a, float b, float epsilon)
		{
			return Mathf.Abs(a - b) < epsilon;
		}

		/// <summary>
		/// Rounds to the highest decimal place only, e.g. 347 gives 300, 1650 gives 2000 and 8 stays 8.
		/// </summary>
		public static int RoundToBiggestNumber(int value)
		{
			int magnitude = 1;
			while (Mathf.Abs(value) / magnitude >= 10)
			{
				magnitude *= 10;
			}
			return Mathf.RoundToInt((float)value / magnitude) * magnitude;
		}

		private static readonly int[] romanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		private static readonly string[] romanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

		/// <summary>
		/// 1 gives "I", 4 gives "IV", 14 gives "XIV"; zero and negative numbers give an empty string.
		/// </summary>
		public static string ToRomanNumber(int number)
		{
			var result = new System.Text.StringBuilder();
			for (int i = 0; i < romanValues.Length; i++)
			{
				while (number >= romanValues[i])
				{
					result.Append(romanDigits[i]);
					number -= romanValues[i];
				}
			}
			return result.ToString();
		}
	}
}
