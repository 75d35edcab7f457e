/*
 * Script extension that defers its first sub-expression to a later duty. It appends a
 * ScriptedEvent, with the current context captured, to the level's event queue. The optional
 * second sub-expression gives the number of duties to wait, with a default of 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.expressions.extensions
{
    public class DelayExpr : IExpr
    {
        private List<IExpr> wrapperExpr;

        public DelayExpr(List<IExpr> wrapperExpr)
        {
            this.wrapperExpr = wrapperExpr;
        }

        public object eval(object context)
        {
            int delay = 1;
            if (wrapperExpr.Count > 1)
            {
                delay = Convert.ToInt32(wrapperExpr[1].eval(context));
            }
            // A zero delay queues nothing and returns false.
            if (delay == 0)
            {
                Debug.LogWarning("Delay invoked with zero delay value");
                return false;
            }

            var queue = GameManager.instance.levelData.eventQueue;
            // Example: at duty 4 with delay 2, the event runs when the queue is processed at duty
            // 6. A negative delay gives a past duty, which the queue later warns about and drops
            // without running.
            queue.Add(new ScriptedEvent
            {
                Expression = wrapperExpr[0], 
                Context = context, 
                DutyToHappen = GameManager.instance.levelData.dutyNumber + delay
            });

            return true;
        }

        public Type getReturnType(object context)
        {
            return typeof(bool);
        }

        public void verify(object context)
        {
            if (wrapperExpr.Count != 1 && wrapperExpr.Count != 2)
                throw new Exception(string.Format("'Delay' extension has wrong number of params (given:{0}, needed:1-2)",
                    wrapperExpr.Count));

            foreach (var expr in wrapperExpr)
                expr.verify(context);

            // verify requires the context to be serializable, and a null result from the
            // serializer counts as failure.
            string noContextError = Serializer.SaveObjectGraphToString(context);
            if (noContextError == null)
                throw new Exception("Expr context not serializable");
        }
    }
}
