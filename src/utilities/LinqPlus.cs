/*
 * Sequence helpers that find the element or index with the largest or smallest key, the first
 * index matching a predicate, and the first element of a struct sequence as a nullable. The max
 * and min variants return a sequence of zero or one items, so empty input gives an empty result
 * instead of an exception.
 */
using System;
using System.Collections.Generic;

namespace com.drarezo.utilities
{
	public static class LinqPlus
	{
		/// <summary>
		/// Only a strictly greater key replaces the current best, so ties keep the earliest
		/// element. For example, keys 3, 5, 5 return the element with the first 5.
		/// </summary>
		public static IEnumerable<TSource> AnyMaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
		{
			Comparer<TKey> comparer = Comparer<TKey>.Default;

			var iterator = source.GetEnumerator();
			if (!iterator.MoveNext())
			{
				yield break;
			}
			TKey maxV = selector(iterator.Current);
			TSource maxO = iterator.Current;
			while (iterator.MoveNext())
			{
				TKey val = selector(iterator.Current);
				if (comparer.Compare(val, maxV) > 0)
				{
					maxO = iterator.Current;
					maxV = val;
				}
			}
			yield return maxO;
		}

		/// <summary>
		/// Mirrors AnyMaxBy with a strictly smaller comparison, so ties again keep the earliest
		/// element.
		/// </summary>
		public static IEnumerable<TSource> AnyMinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
		{
			Comparer<TKey> comparer = Comparer<TKey>.Default;

			var iterator = source.GetEnumerator();
			if (!iterator.MoveNext())
			{
				yield break;
			}
			TKey maxV = selector(iterator.Current);
			TSource maxO = iterator.Current;
			while (iterator.MoveNext())
			{
				TKey val = selector(iterator.Current);
				if (comparer.Compare(val, maxV) < 0)
				{
					maxO = iterator.Current;
					maxV = val;
				}
			}
			yield return maxO;
		}

		/// <summary>
		/// Returns the zero-based position of the first match, or -1 if nothing matches, and stops
		/// scanning at that match.
		/// </summary>
		public static int AnyIndex<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
		{
			int i = 0;
			var iterator = source.GetEnumerator();
			while (iterator.MoveNext())
			{
				if (predicate(iterator.Current))
				{
					return i;
				}
				i++;
			}

			return -1;
		}

		/// <summary>
		/// Compares the elements themselves with the default comparer and yields the index of the
		/// earliest maximum. For example, [2, 7, 7] yields 1.
		/// </summary>
		public static IEnumerable<int> AnyMaxIndex<TSource>(this IEnumerable<TSource> source)
		{
			int maxI = -1;
			int i = -1;
			Comparer<TSource> comparer = Comparer<TSource>.Default;
			var iterator = source.GetEnumerator();
			if (!iterator.MoveNext())
			{
				yield break;
			}

			i++;
			TSource maxO = iterator.Current;
			maxI = i;

			while (iterator.MoveNext())
			{
				i++;
				if (comparer.Compare(iterator.Current, maxO) > 0)
				{
					maxO = iterator.Current;
					maxI = i;
				}
			}

			yield return maxI;
		}

		/// <summary>
		/// Returns null for an empty sequence, which keeps an empty sequence distinguishable from
		/// one whose first element is default(T).
		/// </summary>
		public static T? FirstOrNullable<T>(this IEnumerable<T> source) where T : struct
		{
			var iterator = source.GetEnumerator();
			if (!iterator.MoveNext())
			{
				return null;
			}
			T e = iterator.Current;

			return e;
		}
	}
}
