/*
 * Raises the popularity of tags taken from custom parameters. InitParams adds each parameter value
 * as a tag, then queues one action that adds 1 to those tags across all city districts for the
 * duty time.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.gamelogic.scenarios {
    public class ChangePopularityEvent : ScenarioEvent {
        public ChangePopularityEvent(string eventId):base(eventId) { }

        public List<string> tagsToIncrease = new List<string>();

        public override void StartEvent() {
            
        }

        public override ScenarioEvent InitParams(EventParam[] customParams) {
            foreach (var param in customParams) {
                tagsToIncrease.Add(param.value);
            }
            
            EnqueueEvent(new ChangePopularitiesEventAction(tagsToIncrease, (ip, m) => ip + m, 1f, LevelDataHelper.CityArea.Districts, TimeController.DutyTime));
            
            return base.InitParams(customParams);
        }

        public override int GetCallCount() {
            return 1;
        }
    }
}
