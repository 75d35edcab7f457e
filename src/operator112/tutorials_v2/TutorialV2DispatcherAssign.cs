/*
 * Points the player to the districts view. Execute records which info type the management UI
 * shows, runs a confirm step, and ends early if the districts panel is already open; otherwise it
 * shows "goto" and focuses the districts button. CheckExecutionConditions holds only while the
 * districts panel is closed, the management group is visible and the current info type is the
 * recorded one.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.UI.management;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials_v2
{
    public class TutorialV2DispatcherAssign : GenericTutorial
    {
        [SerializeField]
        private RectTransform districtsButton;
        [SerializeField]
        private GameObject districtsPanel;

        /// <summary>
        /// Set at the start of Execute; until then it holds its default value.
        /// </summary>
        private InfoType startingInfo;

        public override string Id
        {
            get
            {
                return "tutorial_v2_dispatcher_assign";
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
            startingInfo = ManagementUI.instance.CurrentInfo;
            yield return new ClickConfirmButtonTask(this, string.Empty, TutorialPanelScreenPositions.TOP_LEFT);

            // Ends the tutorial here if the districts panel is already open once the confirm step
            // is done.
            if (districtsPanel.activeInHierarchy)
            {
                yield break;
            }

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("goto", this, TutorialPanelScreenPositions.MIDDLE);
            yield return new FocusOnRect(districtsButton, FocusOnRect.FocusType.RECT);
        }

        public override bool CheckExecutionConditions()
        {
            // Example: with startingInfo MAIL, switching the info area to WEATHER makes this
            // false; with startingInfo NONE, any info type passes. An alpha of exactly 0 also
            // fails.
            return !districtsPanel.activeInHierarchy
                   && ManagementUI.instance.managementGroup.alpha > 0.0f
                   && (startingInfo == InfoType.NONE || startingInfo == ManagementUI.instance.CurrentInfo);
        }
    }
}
