/*
 * Starts a single tutorial call chosen at random from the configured tutorial ids. The chosen id
 * is taken out of the level's call generator pool, and then a scheduled call with no planned
 * answers is queued.
 */
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using Assets.Scripts.General;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    public class TutorialCallEvent : ScenarioEvent
    {
        public TutorialCallEvent() : base(null, null)
        {
        }
        
        public override void StartEvent()
        {
            LevelData levelData = LevelDataHelper.GetLevelData();
            string randomCallId = Config.instance.devConfig.tutorialConfig.tutorialCallIds.RandomElement();
            levelData.GetCallGenerator().TryToInitializeCallQueue(); //add default call Ids if pool is empty
            // Removal happens after initialization, so a pool that was empty is filled first and
            // the chosen id is then taken out of it.
            levelData.GetCallGenerator().RemoveCallId(randomCallId);
            EnqueueEvent(new StartCallEventAction(randomCallId, null, "1", null, false, true, null, null));
        }

        public override int GetCallCount()
        {
            return 1;
        }
    }
}
