/*
 * Shows the onsite scene panel to the player. TaskStarted first checks that the incident info
 * panel animator is in its shown state, and aborts the whole tutorial through TutorialManager if
 * it is not. Execute changes the time speed, shows the "showOnSite" text in the middle while
 * focusing the scene panel, and then waits on a confirm-button step. Both Abort and TaskEnded call
 * ZoomOff.
 */
using UnityEngine;
using System.Collections;
using com.drarezo.operator112.gamelogic;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Extended tutorial panel that presents details for the onsite task: team movement and scene operations.
    /// </summary>
    public class TutorialOnsite : GenericTutorial
    {
        [SerializeField]
        private Button onsiteButton;
        [SerializeField]
        private RectTransform scenePanel;
        [SerializeField]
        private RectTransform simpleOnsiteToggle;
        [SerializeField]
        private Animator incidentAnimator;

        /// <summary>
        /// Returns string.Empty rather than a key like the other tutorials.
        /// </summary>
        public override string Id
        {
            get
            {
                return string.Empty;
            }
        }

        public override IEnumerator Execute()
        {
            // The speed change comes before any text is shown; nothing in this class sets the
            // speed back.
            TimeController.SetTimeSpeed2();

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("showOnSite", this, TutorialPanelScreenPositions.MIDDLE);
            yield return new FocusOnRect(scenePanel, FocusOnRect.FocusType.RECT);
            // The constructor switches the text to "automatic" and turns the background on as soon
            // as this line runs.
            yield return new ClickConfirmButtonTask(this, "automatic", TutorialPanelScreenPositions.MIDDLE);
        }

        public override void Abort()
        {
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
        }

        public override void TaskEnded()
        {
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
        }

        public override void TaskStarted()
        {
            // Base setup runs before the animator check, so it has already happened when the
            // tutorial is aborted.
            base.TaskStarted();

            // Reads the current state of animator layer 0 only.
            if (!incidentAnimator.GetCurrentAnimatorStateInfo(0).IsName("IncidentInfoPanel_show"))
            {
                Debug.LogError("Incident info window is hidden");
                MonoBehaviourSingleton<TutorialManager>.instance.AbortTutorial();
            }
        }

        public override void CheckAssertions()
        {
            CheckObject(onsiteButton);
            CheckObject(scenePanel);
            CheckObject(simpleOnsiteToggle);
            CheckObject(incidentAnimator);
        }
    }
}
