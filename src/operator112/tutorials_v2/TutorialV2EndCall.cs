/*
 * Pauses the game and focuses the main info rect with an empty text option at the top left, then
 * unpauses in TaskEnded. Abort does nothing, so a pause set in Execute stays in effect there.
 * CheckExecutionConditions holds only while at least one corner of the main info rect lies inside
 * the screen rectangle.
 */
using System.Collections;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.tutorials;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials_v2
{
    public class TutorialV2EndCall : GenericTutorial
    {
        [SerializeField]
        private RectTransform mainInfoRect;

        /// <summary>
        /// Screen size is read each time the execution conditions are checked.
        /// </summary>
        private Rect _screenRect;

        public override string Id
        {
            get
            {
                return "tutorial_v2_end_call";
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
            // Pausing happens before the text is set and the focus starts.
            TimeController.PauseGame();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(string.Empty, this, TutorialPanelScreenPositions.TOP_LEFT);
            yield return new FocusOnRect(mainInfoRect, FocusOnRect.FocusType.RECT);
        }

        public override void TaskEnded()
        {
            TimeController.UnPauseGame();
        }

        public override bool CheckExecutionConditions()
        {
            _screenRect = new Rect(0, 0, Screen.width, Screen.height);
            var corners = new Vector3[4];
            // Fills the array with the rect's four world-space corners.
            mainInfoRect.GetWorldCorners(corners);
            // Rect.Contains uses x and y, with the lower edges included and the upper edges
            // excluded: on a 1920 by 1080 screen, a corner at (50, 40) passes, while corners all
            // at x = 1920 or beyond, or all at negative x, fail.
            return corners.Any(corner => _screenRect.Contains(corner));
        }
    }
}
