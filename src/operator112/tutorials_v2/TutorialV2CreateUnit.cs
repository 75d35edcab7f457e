/*
 * Requests a tutorial abort as soon as PreStart runs; its Execute would otherwise show one
 * confirm-button step at the top left with an empty option.
 */
using System.Collections;
using com.drarezo.operator112.tutorials;

namespace com.drarezo.operator112.tutorials_v2
{
    public class TutorialV2CreateUnit : GenericTutorial
    {
        public override string Id
        {
            get
            {
                return "tutorial_v2_create_unit";
            }
        }

        public override void PreStart()
        {
            // Base setup runs before the abort request, so its effects still happen.
            base.PreStart();
            // NOTE: this tutorial cannot be forced!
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
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.TOP_LEFT);
        }
    }
}
