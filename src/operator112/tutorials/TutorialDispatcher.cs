/*
 * Introduces the dispatcher screen: two confirm panels, a focus on the districts button, then a
 * focus on the district list with the confirm button enabled.
 */
using com.drarezo.operator112.util;
using com.drarezo.utilities.templates;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    public class TutorialDispatcher : GenericTutorial
    {
        public override string Id { get { return "TutorialManager.TUTORIAL_DISPATCHER"; } }


        [SerializeField] private Button districtsButton;
        [SerializeField] private RectTransform contents;

        public override void Abort()
        {

        }

        public override void TaskEnded()
        {

        }

        public override void TaskStarted()
        {
            base.TaskStarted();
        }

        public override void CheckAssertions()
        {
            CheckObject(districtsButton);
            CheckObject(contents);
        }

        public override IEnumerator Execute()
        {
            yield return new ClickConfirmButtonTask(this, "start", TutorialPanelScreenPositions.RIGHT);
            yield return new ClickConfirmButtonTask(this, "usefull", TutorialPanelScreenPositions.RIGHT);
            // The district button has to be clicked through its focus step before the list in
            // contents is highlighted.
            yield return FocusOnDistrictButton();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("select_district", this, TutorialPanelScreenPositions.RIGHT);
            // The third argument is true here and false by default elsewhere. Other steps enable
            // the confirm button just before a true focus.
            yield return new FocusOnRect(contents, FocusOnRect.FocusType.RECT, true);
        }

        private IEnumerator FocusOnDistrictButton()
        {
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("click_on_district", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(districtsButton, FocusOnRect.FocusType.RECT);
            // Zooms out after the button focus, so the next hint is not shown while zoomed in on
            // the button.
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
        }
    }
}
