/*
 * Stops the given scenario event as one immediate scenario action: Execute calls StopScenarioEvent
 * on it synchronously and starts no coroutine.
 */
using com.drarezo.operator112.gamelogic.calls;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class StopScenarioEvent : IEventAction, ICallSource
    {
        private ScenarioEvent scenarioEvent;
        
        public StopScenarioEvent(ScenarioEvent scenarioEvent, object delayBeforeExecution = null)
        {
            this.scenarioEvent = scenarioEvent;
            this.DelayBeforeExecution = delayBeforeExecution;
        }
        
        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }
        
        /// <summary>
        /// Nothing assigns this, so it stays false and the scenario never waits on this action.
        /// </summary>
        public bool WaitForFinish { get; private set; }
    
        public void Execute()
        {
            scenarioEvent.StopScenarioEvent();
        }

        public void UnhookStaticEvent()
        {
            
        }

        /// <summary>
        /// Adds nothing to the scenario's call tally.
        /// </summary>
        public int GetCallCount()
        {
            return 0;
        }
    }
}
