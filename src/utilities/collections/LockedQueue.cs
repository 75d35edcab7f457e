/*
 * Wraps Queue<T> so each Enqueue, Dequeue and Count runs under a lock on the queue.
 */
using System.Collections;
using System.Collections.Generic;

namespace com.drarezo.utilities.collections
{
    public class LockedQueue<T>
    {
        Queue<T> queue;

        public LockedQueue()
        {
            queue = new Queue<T>();
        }

        public void Enqueue(T item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
            }
        }

        public T Dequeue()
        {
            lock (queue)
            {
                // Throws InvalidOperationException when empty; a Count check made before is a
                // separate lock and may be stale by now.
                return queue.Dequeue();
            }
        }

        public int Count()
        {
            lock (queue)
            {
                return queue.Count;
            }
        }
    }
}
