/*
 * Queues one scripted call for each specification, in list order. A zero timeToStart queues the
 * call without a delay and sets the scheduling flag, in the slot where BlackoutEvent passes
 * useCallScheduling. Any other value waits that many gameplay seconds, with the flag cleared.
 * GetCallCount reports the number of specifications.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.utilities;

namespace com.drarezo.operator112.gamelogic.scenarios {
    public class ConstructedDutyEventCalls : ScenarioEvent {
        private int callsCount;
        public ConstructedDutyEventCalls(List<StoryModule.ObjectSpecification> eventConversationIDs): base(null, null) {
            callsCount = eventConversationIDs.Count;
            for (int i = 0; i < eventConversationIDs.Count; i++) {
                var conversationId = eventConversationIDs[i].id;
                if (eventConversationIDs[i].timeToStart == 0f) {
                    EnqueueEvent(new StartCallEventAction(conversationId, null, "1", 0f, true, true, null, null));
                } else {
                    EnqueueEvent(new StartCallEventAction(conversationId, null, "1", Utils.WaitByGameplayTime(eventConversationIDs[i].timeToStart), true, false, null, null));
                }
            }
        }

        public override void StartEvent() {
            
        }

        public override int GetCallCount() {
            return callsCount;
        }
    }
}
