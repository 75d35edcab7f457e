using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

namespace com.drarezo.utilities.extensions
{
	internal static class CollectionExtensions
	{
		/// <summary>
		/// A uniformly chosen element, drawn with the game's random generator; default (null) when
		/// the sequence is empty.
		/// </summary>
		public static T RandomElement<T>(this IEnumerable<T> source)
		{
			IList<T> list = source as IList<T> ?? source.ToList();
			return list.Count == 0 ? default(T) : list[Random.Range(0, list.Count)];
		}

		/// <summary>
		/// Up to count different elements in random order; all of them when count is larger.
		/// </summary>
		public static List<T> RandomElements<T>(this IEnumerable<T> source, int count)
		{
			List<T> copy = source.ToList();
			copy.Shuffle();
			return copy.Take(count).ToList();
		}

		/// <summary>
		/// Fisher-Yates in place, with the game's random generator.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = Random.Range(0, i + 1);
				T swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}

		private static readonly System.Random threadRandom = new System.Random();

		/// <summary>
		/// Like Shuffle, but safe off the main thread: it uses its own locked generator.
		/// </summary>
		public static void ShuffleThreadsafe<T>(this IList<T> list)
		{
			lock (threadRandom)
			{
				for (int i = list.Count - 1; i > 0; i--)
				{
					int j = threadRandom.Next(i + 1);
					T swap = list[i];
					list[i] = list[j];
					list[j] = swap;
				}
			}
		}

		public static bool ContainsBy<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return source.Any(predicate);
		}

		/// <summary>
		/// Adds the items when there are any; a null collection adds nothing.
		/// </summary>
		public static void AddNullableRange<T>(this List<T> list, IEnumerable<T> items)
		{
			if (items != null)
			{
				list.AddRange(items);
			}
		}

		public static void AddDistinct<T>(this List<T> list, T item)
		{
			if (!list.Contains(item))
			{
				list.Add(item);
			}
		}

		/// <summary>
		/// Adds each item not yet in the list, so repeats inside items are dropped too.
		/// </summary>
		public static void AddDistinctRange<T>(this List<T> list, IEnumerable<T> items)
		{
			foreach (T item in items)
			{
				list.AddDistinct(item);
			}
		}

		/// <summary>
		/// Adds the item unless the list is null or already holds it.
		/// </summary>
		public static void SafeAdd<T>(this List<T> list, T item)
		{
			if (list != null)
			{
				list.AddDistinct(item);
			}
		}

		public static void SafeRemove<T>(this List<T> list, T item)
		{
			if (list != null)
			{
				list.Remove(item);
			}
		}

		public static void RemoveLast<T>(this List<T> list)
		{
			if (list.Count > 0)
			{
				list.RemoveAt(list.Count - 1);
			}
		}

		/// <summary>
		/// Moves the element at from to index to; nothing happens when either index is outside the
		/// list.
		/// </summary>
		public static void Move<T>(this List<T> list, int from, int to)
		{
			if (from < 0 || from >= list.Count || to < 0 || to >= list.Count)
			{
				return;
			}
			T item = list[from];
			list.RemoveAt(from);
			list.Insert(to, item);
		}

		public static IEnumerable<T> ReverseEnumerator<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				yield return list[i];
			}
		}

		/// <summary>
		/// The element at index, then index moves on by one, wrapping to 0 after the last element.
		/// </summary>
		public static T NextElement<T>(this IList<T> list, ref int index)
		{
			index = ((index % list.Count) + list.Count) % list.Count;
			T element = list[index];
			index = (index + 1) % list.Count;
			return element;
		}

		/// <summary>
		/// The index after index, wrapping to 0 after the last element.
		/// </summary>
		public static int NextIndex<T>(this IList<T> list, int index)
		{
			return (index + 1) % list.Count;
		}

		public static int IndexOfString(this List<string> list, string text)
		{
			return list.FindIndex(s => string.Equals(s, text, StringComparison.Ordinal));
		}

		/// <summary>
		/// An empty sequence instead of null.
		/// </summary>
		public static IEnumerable<T> Nvl<T>(this IEnumerable<T> source)
		{
			return source ?? Enumerable.Empty<T>();
		}

		public static IEnumerable<T> ToEnumerable<T>(this T item)
		{
			yield return item;
		}

		/// <summary>
		/// The exact key first, else the first key equal under comparison; default when none.
		/// </summary>
		public static TValue TryToGetValue<TValue>(this Dictionary<string, TValue> dictionary, string key, StringComparison comparison)
		{
			if (key == null)
			{
				return default(TValue);
			}
			if (dictionary.TryGetValue(key, out TValue value))
			{
				return value;
			}
			foreach (KeyValuePair<string, TValue> pair in dictionary)
			{
				if (string.Equals(pair.Key, key, comparison))
				{
					return pair.Value;
				}
			}
			return default(TValue);
		}
	}
}
