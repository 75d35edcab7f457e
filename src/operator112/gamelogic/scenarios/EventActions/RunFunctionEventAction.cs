/*
 * Runs a given delegate synchronously when executed. No coroutine is started, so ActionCoroutine
 * stays unset. WaitForFinish keeps its default of false, and DelayBeforeExecution is null unless a
 * caller assigns it.
 */
using System;
using com.drarezo.operator112.gamelogic.calls;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class RunFunctionEventAction : IEventAction, ICallSource
    {
        private Action action;

        public RunFunctionEventAction(Action action)
        {
            this.action = action;
        }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        public bool WaitForFinish { get; private set; }

        public void Execute()
        {
            action.Invoke();
        }
        
        public void UnhookStaticEvent()
        {

        }
        public int GetCallCount()
        {
            return 0;
        }
    }
}
