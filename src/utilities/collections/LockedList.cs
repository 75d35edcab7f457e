/*
 * Wraps a List<T> so each operation runs while holding a lock on that list, letting several
 * threads add, remove and query it.
 */
using System;
using System.Collections.Generic;

namespace com.drarezo.utilities.collections
{
    public class LockedList<T>
    {
        List<T> list;

        public LockedList()
        {
            list = new List<T>();
        }

        public void Add(T item)
        {
            lock (list)
            {
                list.Add(item);
            }
        }

        public void Remove(T item)
        {
            lock (list)
            {
                list.Remove(item);
            }
        }

        public int Count()
        {
            lock (list)
            {
                return list.Count;
            }
        }

        public List<T> ToList()
        {
            lock (list)
            {
                // The copy is made under the lock, so later changes to this list do not affect the
                // returned one.
                return new List<T>(list);
            }
        }

        public T GetFirst(Func<T, bool> predicate)
        {
            lock (list)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (predicate(list[i]))
                    {
                        return list[i];
                    }
                }
            }
            // No match, or an empty list, gives default(T), which cannot be told apart from a
            // stored default value.
            return default(T);
        }
    }
}
