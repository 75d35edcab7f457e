/*
 * Wraps a task's Execute enumerator so that every step first rechecks CheckExecutionConditions.
 * When that check fails, iteration stops with Current set to null and the task's coroutine is not
 * advanced. Execute is called once, in the constructor.
 */
using System.Collections;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class TaskEnumerator : IEnumerator
    {
        public  object current_;

        private IEnumerator baseEnumerator;
        private ITask baseTask;

        public TaskEnumerator(ITask task)
        {
            baseTask = task;
            baseEnumerator = task.Execute();
            current_ = baseEnumerator.Current;
        }

        object IEnumerator.Current => current_;

        public bool MoveNext()
        {
            if (baseTask.CheckExecutionConditions())
            {
                var execute = baseEnumerator.MoveNext();
                current_ = baseEnumerator.Current;
                return execute;
            }
            current_ = null;
            return false;
        }

        public void Reset()
        {
            baseEnumerator.Reset();
        }
    }
}
