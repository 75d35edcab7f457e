/*
 * Pauses the game for two confirm-button steps, the first with an empty option and the second with
 * "2", both at the top left. TaskEnded unpauses the game; Abort does nothing, so the pause from
 * Execute is not undone there.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.tutorials;

namespace com.drarezo.operator112.tutorials_v2
{
    public class TutorialV2DutyReputation : GenericTutorial
    {
        public override string Id
        {
            get
            {
                return "tutorial_v2_duty_reputation";
            }
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            // Pausing comes before the first step is constructed, so the game is already paused
            // when the text appears.
            TimeController.PauseGame();
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.TOP_LEFT);
            yield return new ClickConfirmButtonTask(this, "2", TutorialPanelScreenPositions.TOP_LEFT);
        }

        public override void TaskEnded()
        {
            TimeController.UnPauseGame();
        }
    }
}
