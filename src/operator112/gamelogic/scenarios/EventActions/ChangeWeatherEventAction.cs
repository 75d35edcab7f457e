/*
 * Implements the event-action and call-source contracts with no effect. Execute and
 * UnhookStaticEvent have empty bodies, WaitForFinish is fixed at false, GetCallCount reports zero,
 * and ActionCoroutine and DelayBeforeExecution are plain properties that the class never sets
 * itself.
 */
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents;
using com.drarezo.utilities;
using com.drarezo.worldmaker.data.weather;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class ChangeWeatherEventAction : IEventAction, ICallSource
    {
        public ChangeWeatherEventAction()
        {
        }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        public bool WaitForFinish => false;

        public void Execute()
        {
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
