/*
 * Asks the call window to set the location for a conversation and hands back the resulting
 * incident. The constructor gives the caller, through its out parameter, the same response object
 * that the coroutine later fills. The caller can therefore read responseObject once the action has
 * finished, and WaitForFinish is always true.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class SetLocationForCall : IEventAction, ICallSource
    {
        private Conversation conversation;
        /// <summary>
        /// Created with the instance, so the out parameter never returns null, even before Execute
        /// runs.
        /// </summary>
        private CoroutineResponse<Incident> callIncident = new CoroutineResponse<Incident>();

        public SetLocationForCall(Conversation conversation, out CoroutineResponse<Incident> callIncident,
            object delayBeforeExecution = null)
        {
            this.conversation = conversation;
            callIncident = this.callIncident;
            DelayBeforeExecution = delayBeforeExecution;
            WaitForFinish = true;
        }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        public bool WaitForFinish { get; private set; }

        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(SetLocationForCallCoroutine());
        }

        private IEnumerator SetLocationForCallCoroutine()
        {
            // Uses the CALL location type, and passes the shared response for the call window to
            // fill. The log line then shows whatever incident was placed there.
            yield return GameManager.instance.incidentInfo.CallWindow.SetLocation(conversation, true, null,
                CallWindow.SetLocationType.CALL, callIncident);
            Debug.LogFormat("Used SetLocationEventAction for {0}", callIncident.responseObject);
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
