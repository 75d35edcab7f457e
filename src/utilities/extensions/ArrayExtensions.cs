using System;
using System.Collections.Generic;
using System.Linq;

namespace com.drarezo.utilities.extensions
{
	internal static class ArrayExtensions
	{
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
		{
			if (source == null)
			{
				return true;
			}
			if (source is ICollection<T> collection)
			{
				return collection.Count == 0;
			}
			return !source.Any();
		}

		/// <summary>
		/// A copy of length elements from index on.
		/// </summary>
		public static T[] SubArray<T>(this T[] array, int index, int length)
		{
			var result = new T[length];
			Array.Copy(array, index, result, 0, length);
			return result;
		}

		/// <summary>
		/// Sets every element to value and returns the same array.
		/// </summary>
		public static T[] Fill<T>(this T[] array, T value)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = value;
			}
			return array;
		}

		public static bool InBounds<T>(this T[,] array, int x, int y)
		{
			return x >= 0 && y >= 0 && x < array.GetLength(0) && y < array.GetLength(1);
		}

		public static T[,] CopyArray<T>(this T[,] array)
		{
			return (T[,])array.Clone();
		}

		/// <summary>
		/// Row i of the result is row i of the array: result[i][j] == array[i, j].
		/// </summary>
		public static T[][] ToJaggedArray<T>(this T[,] array)
		{
			var result = new T[array.GetLength(0)][];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new T[array.GetLength(1)];
				for (int j = 0; j < result[i].Length; j++)
				{
					result[i][j] = array[i, j];
				}
			}
			return result;
		}

		/// <summary>
		/// Swaps the axes: result[x, y] == rows[y][x], so [row][column] data is read as [x, y].
		/// </summary>
		public static T[,] ToMultidimensionalTransposedArray<T>(this T[][] rows)
		{
			var result = new T[rows.Length == 0 ? 0 : rows[0].Length, rows.Length];
			for (int y = 0; y < rows.Length; y++)
			{
				for (int x = 0; x < rows[y].Length && x < result.GetLength(0); x++)
				{
					result[x, y] = rows[y][x];
				}
			}
			return result;
		}
	}
}
