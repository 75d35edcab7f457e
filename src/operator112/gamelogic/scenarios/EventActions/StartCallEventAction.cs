/*
 * Starts a phone call conversation as a scenario step and can hand back the incident the call
 * creates. Execute checks the dev config and the level data, then runs WaitToCall, which either
 * generates a random call, schedules one through the call window, or starts it directly.
 * Afterwards it may poll until the call window shows this conversation and its incident, and it
 * publishes that incident through a shared response. It may also wait for the static
 * CallWindow.CallEnded event. GetCallCount reports one call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class StartCallEventAction : IEventAction, ICallSource
    {
        private bool callEnded = false;
        private string callId;
        private bool useScheduling;
        private NiceDictionary<string, string> planedAnswered;
        private string firstConversationElement;
        private bool returnCallIncident;
        /// <summary>
        /// This response is always created here, so WaitToCall can fill it even when the first
        /// constructor gave no caller a reference.
        /// </summary>
        private CoroutineResponse<Incident> incident = new CoroutineResponse<Incident>();
        private System.Action OnCallEnd;
        private System.Action OnCallStarted;

        /// <summary>
        /// This constructor leaves returnCallIncident false, so WaitToCall does not wait for the
        /// conversation's incident.
        /// </summary>
        public StartCallEventAction(string callId, NiceDictionary<string,string> planedAnswered = null, string firstConversationElementId = "1",
            object delayBeforeExecution = null, bool waitForEnd = false, bool useScheduling = true, System.Action onCallEnd = null, System.Action onCallStarted = null)
        {
            this.callId = callId;
            this.WaitForFinish = waitForEnd;
            DelayBeforeExecution = delayBeforeExecution;
            this.useScheduling = useScheduling;
            this.planedAnswered = planedAnswered;
            firstConversationElement = firstConversationElementId;
            OnCallEnd = onCallEnd;
            OnCallStarted = onCallStarted;
        }
        
        public StartCallEventAction(string callId, out CoroutineResponse<Incident> callIncident, NiceDictionary<string,string> planedAnswered = null, string firstConversationElementId = "1",
            object delayBeforeExecution = null, bool waitForEnd = false, bool useScheduling = true, System.Action onCallEnd = null, System.Action onCallStarted = null, bool returnCallIncident = true)
        {
            this.callId = callId;
            this.WaitForFinish = waitForEnd;
            DelayBeforeExecution = delayBeforeExecution;
            this.useScheduling = useScheduling;
            this.planedAnswered = planedAnswered;
            firstConversationElement = firstConversationElementId;
            // The out parameter is this same response object, which is filled only once the
            // current conversation has an incident.
            callIncident = this.incident;
            this.returnCallIncident = returnCallIncident;
            OnCallEnd = onCallEnd;
            OnCallStarted = onCallStarted;
        }

        public Coroutine ActionCoroutine { get; set; }
        public object DelayBeforeExecution { get; set; }
        public bool WaitForFinish { get; private set; }

        public void Execute()
        {
            // Both early returns skip starting the coroutine, so the out response stays empty and
            // ActionCoroutine keeps its old value.
            if (!Singleton<Config>.instance.devConfig.incidents.generateCalls)
            {
                return;
            }

            if (!LevelDataHelper.GetLevelData().answerCalls)
            {
                return;
            }
            
            // A still-set ActionCoroutine only logs an error. The old coroutine is not stopped,
            // and its reference is overwritten.
            if (ActionCoroutine != null)
            {
                Debug.LogError("You should stop previous coroutine");
            }
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(WaitToCall());
        }

        public void UnhookStaticEvent()
        {
            // CallEnded is static, so a handler left subscribed keeps this action referenced and
            // reacting to later calls.
            CallWindow.CallEnded -= CallEndHandler;
        }

        private IEnumerator WaitToCall()
        {
            Debug.LogFormat("Scheduling call '{0}'", callId);
            // "any" (case-insensitive) asks for a random call instead of the given id. When that
            // happens, the id wait below accepts whichever conversation is current.
            if (callId.Equals("any", StringComparison.OrdinalIgnoreCase))
                yield return GameManager.instance.ScenarioConversations.SafeGenerateRandomCall();
            else if(useScheduling)
                yield return GameManager.instance.incidentInfo.CallWindow.TryStartCall(callId, true, planedAnswered, firstConversationElement, OnCallStarted);
            else
            {
                // On the direct path OnCallStarted fires before StartCall. On the scheduled path
                // it is passed to TryStartCall, and a random call never invokes it here.
                if (OnCallStarted != null)
                {
                    OnCallStarted();
                }
                yield return GameManager.instance.incidentInfo.CallWindow.StartCall(callId, true, false, true, planedAnswered, firstConversationElement);
            }
            
            if (returnCallIncident)
            {
                // This polls every frame until the call window's current conversation has this
                // call's id, or any id for a random call. There is no timeout.
                while (true)
                {
                    if (GameManager.instance.incidentInfo.CallWindow.currentConv != null && (callId.Equals("any", StringComparison.OrdinalIgnoreCase) || GameManager.instance.incidentInfo.CallWindow.currentConv.id.Equals(callId)))
                    {
                        break;
                    }

                    yield return null;
                }

                // After the conversation matches, the wait for its incident also has no timeout.
                yield return new WaitWhile(() => GameManager.instance.incidentInfo.CallWindow.currentConv.callIncident == null);
                incident.responseObject = GameManager.instance.incidentInfo.CallWindow.currentConv.callIncident;
            }

            if (WaitForFinish)
            {
                // The handler is attached only after the call was started and any incident wait
                // has finished, so only a CallEnded raised after that point sets callEnded. It is
                // removed again once the flag flips.
                CallWindow.CallEnded += CallEndHandler;
                yield return new WaitUntil(() => callEnded == true);
                CallWindow.CallEnded -= CallEndHandler;
            }
        }

        private void CallEndHandler()
        {
            // The handler does not check which call ended, so any CallEnded raise ends the wait.
            callEnded = true;
            if (OnCallEnd != null)
            {
                OnCallEnd();
            }
        }

        public int GetCallCount()
        {
            // This action counts as one call, whereas the spawn actions report none.
            return 1;
        }
    }
}
