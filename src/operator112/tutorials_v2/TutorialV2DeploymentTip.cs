/*
 * Requests a tutorial abort in PreStart; its Execute would otherwise show a single confirm-button
 * step at the bottom of the screen with an empty option.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.tutorials;

namespace com.drarezo.operator112.tutorials_v2
{
    public class TutorialV2DeploymentTip : GenericTutorial
    {
        public override string Id
        {
            get
            {
                return "tutorial_v2_deploy_tip";
            }
        }

        public override void PreStart()
        {
            base.PreStart();
            // Called after base.PreStart, so the base setup is not skipped.
            MonoBehaviourSingleton<TutorialManager>.instance.AbortTutorial();
        }

        public override void Abort()
        {
        }

        public override void CheckAssertions()
        {
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.DOWN);
        }
    }
}
