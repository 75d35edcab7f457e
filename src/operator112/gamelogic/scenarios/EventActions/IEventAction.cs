/*
 * A scenario event action that is also a call source. It holds its running coroutine and a delay,
 * and can execute and unhook its static event.
 */
using com.drarezo.operator112.gamelogic.calls;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions {
    public interface IEventAction : ICallSource {

        Coroutine ActionCoroutine {
            get;
            set;
        }
        object DelayBeforeExecution { get; set; }
        bool WaitForFinish { get; }
        void Execute();
        void UnhookStaticEvent();
    }
}
