/*
 * Shows one confirm-button step at the top left with an empty option and does nothing on abort or
 * end.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.tutorials;

namespace com.drarezo.operator112.tutorials_v2
{
    public class TutorialV2AddDistrictCampaign : GenericTutorial
    {
        public override string Id
        {
            get
            {
                return "tutorial_v2_add_district_campaign";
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
            // The constructor sets the option and background as soon as this line runs.
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.TOP_LEFT);
        }
    }
}
