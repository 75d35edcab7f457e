/*
 * Shows one confirm-button step at the top left with an empty option and no abort or end handling.
 */
using System.Collections;
using com.drarezo.operator112.tutorials;

namespace com.drarezo.operator112.tutorials_v2
{
    public class TutorialV2AddDistrictFreegame : GenericTutorial
    {
        public override string Id
        {
            get
            {
                return "tutorial_v2_add_district_freegame";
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
            // Yields a single task whose construction already sets the text option and background.
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.TOP_LEFT);
        }
    }
}
