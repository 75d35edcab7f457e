/*
 * Keeps the most recent items in a fixed-length array with the newest at index 0, shifting older
 * ones toward the end on each Enqueue so the oldest falls off. Null or default slots mark unused
 * positions: FirstOrDefault skips nulls and IsLooped treats any default slot as not yet full.
 * Clear resets every slot to default.
 */
using System;
using System.Collections.Generic;

namespace com.drarezo.utilities.collections
{
    public class FixedSizeQueue<T>
    {
        T[] array;

        public FixedSizeQueue(int size)
        {
            // Only zero is rejected here; a negative size makes the array allocation throw
            // OverflowException.
            if (size == 0)
            {
                throw new Exception("Can't create 0-size FixedSizeQueue");
            }
            array = new T[size];
        }

        public FixedSizeQueue(int size, T firstItem)
        {
            if (size == 0)
            {
                throw new Exception("Can't create 0-size FixedSizeQueue");
            }
            array = new T[size];
            array[0] = firstItem;
        }

        public T First
        {
            get
            {
                // Newest item, or default if nothing has been stored yet.
                return array[0];
            }
        }

        public T FirstOrDefault(Func<T, bool> func)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // For value types the null test always passes, so default entries are offered to
                // func too.
                if (array[i] != null && func(array[i]))
                {
                    return array[i];
                }
            }
            return default(T);
        }

        public void Enqueue(T item)
        {
            // Walks from the end so each slot is copied before it is overwritten: with size 3, [b,
            // a, _] plus c becomes [c, b, a]. Slot i keeps its value when slot i-1 is null.
            for (int i = array.Length - 1; i > 0; i--)
            {
                if (array[i - 1] != null)
                {
                    array[i] = array[i - 1];
                }
            }

            array[0] = item;
        }

        /// <summary>
        /// True when the queue is full and its newer half repeats the older half without being one
        /// item over and over: with size 4, [b, a, b, a] is a loop; [a, a, a, a] and [c, a, b, a]
        /// are not.
        /// </summary>
        public bool IsLooped()
        {
            // Odd sizes compare only the first 2*half slots; with size 5 the last item is ignored.
            int half = array.Length / 2;
            // Any slot equal to default counts as not full, which for value types includes a real
            // item such as 0 for int.
            if (half == 0 || Array.IndexOf(array, default(T)) >= 0)
            {
                return false;
            }

            bool oneItem = true;
            for (int i = 0; i < half; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(array[i], array[i + half]))
                {
                    return false;
                }
                if (!EqualityComparer<T>.Default.Equals(array[i], array[0]))
                {
                    oneItem = false;
                }
            }
            // oneItem stays true only when every compared item equals array[0]; negating it
            // rejects a single repeated item.
            return !oneItem;
        }

        public void Clear()
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = default(T);
            }
        }
    }

}
