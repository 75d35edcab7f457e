/*
 * Runs the scripted tutorial for a phone call: it pauses time, stops new incidents, and walks the
 * player through the call window, the dialogue options and the report form. Execute runs three
 * steps in a fixed order, and each step reads fields set by the step before it. SpawnTutorialCall
 * also starts a watcher coroutine that runs next to the other two steps.
 * FinishTutorialConversation moves panels onto the tutorial overlay and back. FinishTutorial,
 * called from both Abort and TaskEnded, puts those panels back under their home parents and turns
 * overlay raycasts back on, so an abort in any step leaves the hierarchy as it was.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    public class TutorialCall : GenericTutorial
    {
        public override string Id { get { return "TutorialManager.TUTORIAL_CALL"; } }

        #region Inspector variables

        [SerializeField] private Button ignoreConvButton;
        [SerializeField] private RectTransform dialogWindow;
        [SerializeField] private RectTransform callForm;
        [SerializeField] private RectTransform reportSymbols;
        [SerializeField] private RectTransform ignoreButton;
        [SerializeField] private RectTransform reportTitleDescription;

        [SerializeField] private RectTransform dialogWindowParent;

        [SerializeField] private GameObject incidentInfoPanels;
        [SerializeField] private GameObject infoPanel;
        [SerializeField] private GameObject dialogPanel;

        [SerializeField] private Animator incidentAnimator;

        #endregion Inspector variables

        /// <summary>
        /// The conversation read from the call window after the "wait_call" step.
        /// FocusOnDialogOption and WaitUntilConversationRolling read it without a null check, so it
        /// has to be set before they run.
        /// </summary>
        private Conversation tutorialConversation;

        /// <summary>
        /// Stops incident generation and pauses time before any step runs, so no other incident
        /// interrupts the scripted call.
        /// </summary>
        public override void TaskStarted()
        {
            base.TaskStarted();
            IncidentSpawner.LockGenerationAllIncidents();
            TimeController.PauseGame();
        }

        public override void Abort()
        {
            FinishTutorial();
        }

        public override void TaskEnded()
        {
            FinishTutorial();
        }

        /// <summary>
        /// Undoes every reparenting the steps can leave behind: callForm goes back to dialogPanel
        /// and dialogWindowParent goes back to incidentInfoPanels, both at sibling index 1. It also
        /// re-enables the ignore button that FocusOnDialogOption disabled.
        /// </summary>
        private void FinishTutorial()
        {
            if (!ignoreConvButton.interactable)
            {
                ignoreConvButton.interactable = true;
            }
            MoveObject(callForm, dialogPanel, 1);
            MoveObject(dialogWindowParent, incidentInfoPanels, 1);
            MonoBehaviourSingleton<TutorialManager>.instance.SetOverlayRaycastState(true);
        }

        public override IEnumerator Execute()
        {
            yield return SpawnTutorialCall();
            yield return FocusOnDialogOption();
            yield return FinishTutorialConversation();
        }

        /// <summary>
        /// The confirm step runs first, and only after it is currentConv read from the call window.
        /// Time is paused again because the confirm step may have let it run.
        /// </summary>
        public IEnumerator SpawnTutorialCall()
        {
            yield return new ClickConfirmButtonTask(this, "wait_call", TutorialPanelScreenPositions.MIDDLE);
            tutorialConversation = MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.currentConv;
            TimeController.PauseGame();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("new_call", this, TutorialPanelScreenPositions.MIDDLE);
            yield return new FocusOnRect(MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel.newCallButton, FocusOnRect.FocusType.CIRCLE);
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
            // Started rather than yielded, so this method finishes at once and the watcher keeps
            // running while the later steps play.
            StartCoroutine(WaitUntilConversationRolling());
        }

        private IEnumerator FocusOnDialogOption()
        {
            // Turns off the ignore button for the rest of the tutorial. FinishTutorial turns it
            // back on.
            ignoreConvButton.interactable = false;
            // Polls once per frame until layer 0 of the incident animator is in the
            // "IncidentInfoPanel_show" state, so the focus frames land on a panel that is already
            // shown.
            while (!incidentAnimator.GetCurrentAnimatorStateInfo(0).IsName("IncidentInfoPanel_show"))
            {
                yield return null;
            }
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("time_slows", this, TutorialPanelScreenPositions.CALL);
            yield return new FocusOnRect(dialogWindow, FocusOnRect.FocusType.RECT, true);
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("ask_address", this, TutorialPanelScreenPositions.CALL);
            // Dialogue option buttons are filled in later than the panel appears, so this waits
            // for at least one child.
            while (tutorialConversation.callWindow.dialogueOptions.childCount == 0)
            {
                yield return null;
            }

            Button buttonToClick = null;
            // Picks the option whose conversation element id is "address". If several match, the
            // last one wins. If none match, null is passed to FocusOnRect.
            foreach (Transform child in tutorialConversation.callWindow.dialogueOptions.transform)
            {
                if (child.GetComponent<DialogueOption>().GetConversationElement().id == "address")
                {
                    buttonToClick = child.GetComponent<Button>();
                }
            }

            yield return new FocusOnRect(buttonToClick, FocusOnRect.FocusType.RECT);
        }

        private IEnumerator FinishTutorialConversation()
        {
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("finish_conv", this, TutorialPanelScreenPositions.CALL);
            // Puts the dialog window at sibling index 0 under the overlay, with overlay raycasts
            // off, while it is focused. The next steps put both back.
            MoveObject(dialogWindowParent, MonoBehaviourSingleton<TutorialManager>.instance.Overlay, 0);
            MonoBehaviourSingleton<TutorialManager>.instance.SetOverlayRaycastState(false);
            yield return new FocusOnRect(dialogWindow, FocusOnRect.FocusType.RECT);
            MoveObject(dialogWindowParent, incidentInfoPanels, 1);
            MonoBehaviourSingleton<TutorialManager>.instance.SetOverlayRaycastState(true);
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
            TimeController.PauseGame();
            // Time was paused again just before, so the "decision" text is read with the game
            // stopped.
            yield return new ClickConfirmButtonTask(this, "decision", TutorialPanelScreenPositions.CALL);
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("report", this, TutorialPanelScreenPositions.CALL);
            yield return new FocusOnRect(callForm, FocusOnRect.FocusType.RECT, true);
            MoveObject(callForm, MonoBehaviourSingleton<TutorialManager>.instance.Overlay, 0);
            MonoBehaviourSingleton<TutorialManager>.instance.SetOverlayRaycastState(false);
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("symbols", this, TutorialPanelScreenPositions.CALL);
            // Each of the three report-form hints below turns on the confirm button before its
            // focus step, so the player moves on by confirming.
            MonoBehaviourSingleton<TutorialManager>.instance.SetStateConfirmButton(true);
            yield return new FocusOnRect(reportSymbols, FocusOnRect.FocusType.RECT, true);
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("description", this, TutorialPanelScreenPositions.CALL);
            MonoBehaviourSingleton<TutorialManager>.instance.SetStateConfirmButton(true);
            yield return new FocusOnRect(reportTitleDescription, FocusOnRect.FocusType.RECT, true);
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("can_ignore", this, TutorialPanelScreenPositions.CALL);
            MonoBehaviourSingleton<TutorialManager>.instance.SetStateConfirmButton(true);
            yield return new FocusOnRect(ignoreButton, FocusOnRect.FocusType.RECT, true);
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
            // Once the report part ends, time runs at speed 2 and the form goes back under
            // dialogPanel at index 1, as in FinishTutorial.
            TimeController.SetTimeSpeed2();
            MoveObject(callForm, dialogPanel, 1);
            MonoBehaviourSingleton<TutorialManager>.instance.SetOverlayRaycastState(true);
        }

        /// <summary>
        /// Reparents obj, then sets its place among its new siblings. For example, v = 0 makes it
        /// the first child and v = 1 the second. SetParent keeps the world position.
        /// </summary>
        private void MoveObject(Transform obj, GameObject parent, int v)
        {
            obj.SetParent(parent.transform);
            obj.SetSiblingIndex(v);
        }

        /// <summary>
        /// Each frame while the tutorial conversation is rolling, clears the call window's
        /// WaitingForAnswer flag. When rolling ends, it returns the dialog window to
        /// incidentInfoPanels and asks TutorialManager to skip the current tutorial state.
        /// </summary>
        private IEnumerator WaitUntilConversationRolling()
        {
            while (tutorialConversation.rolling)
            {
                if (MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.WaitingForAnswer)
                {
                    MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.WaitingForAnswer = false;
                }
                yield return null;
            }
            MoveObject(dialogWindowParent, incidentInfoPanels, 1);
            MonoBehaviourSingleton<TutorialManager>.instance.SkipCurrentTutorialState(null, true);
        }

        public override void CheckAssertions()
        {
            CheckObject(ignoreConvButton);
            CheckObject(dialogWindow);
            CheckObject(callForm);
            CheckObject(dialogWindowParent);
            CheckObject(incidentInfoPanels);
            CheckObject(infoPanel);
            CheckObject(incidentAnimator);
        }
    }
}
