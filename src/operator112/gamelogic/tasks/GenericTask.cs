/*
 * Abstract base for coroutine tasks: subclasses supply Execute and Abort and may override the run
 * check and start and end hooks, which by default allow running and do nothing.
 */
using System;
using System.Collections;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public abstract class GenericTask : ITask
    {
        /// <summary>
        /// Static and shared by all tasks; each constructor call adds one and throws once the count
        /// passes 100000.
        /// </summary>
        public static int countGenerictaskInthisFrame = 0;
        public GenericTask()
        {
            countGenerictaskInthisFrame++;
            if (countGenerictaskInthisFrame > 100000)
            {
                Debug.LogError("in this frame is create 100000 task this is infinit loop? i send exception");
                throw new System.Exception("Infint loop creating generic task");
            }
        }


        public virtual bool CheckExecutionConditions()
        {
            return true;
        }

        public virtual void TaskStarted()
        {
        }

        public virtual void TaskEnded()
        {
        }

        public abstract void Abort();
        public abstract IEnumerator Execute();
    }
}
