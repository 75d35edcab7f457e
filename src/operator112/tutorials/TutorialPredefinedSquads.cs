/*
 * Introduces the predefined squads. It opens with a confirm-button step, then shows texts in the
 * middle panel while focusing the add-squad button, the first entry in the squad list, and that
 * entry's buy button. The list entry and its button are looked up only when their steps are
 * reached, after the earlier steps have finished. Abort and TaskEnded do nothing.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.management;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Extended tutorial that presents the predefined squads and describes how buy them
    /// </summary>
    public class TutorialPredefinedSquads : GenericTutorial
    {
        [SerializeField]
        private Button addPredefinedSquad;
        [SerializeField]
        private Transform predefinedSquadContent;

        public override string Id
        {
            get
            {
                return "TutorialManager.TUTORIAL_PREDEFINED_SQUADS";
            }
        }

        public override void Abort()
        {
            // nothing to do
        }

        public override void TaskEnded()
        {
            // nothing to do
        }

        public override IEnumerator Execute()
        {
            // Constructing the task sets the "start" text and turns the background on before it is
            // yielded.
            yield return new ClickConfirmButtonTask(this, "start", TutorialPanelScreenPositions.MIDDLE);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("button", this, TutorialPanelScreenPositions.MIDDLE);
            yield return new FocusOnRect(addPredefinedSquad, FocusOnRect.FocusType.RECT);

            // GetChild(0) needs the list to hold at least one entry by the time the previous focus
            // step ends.
            var firstSquad = predefinedSquadContent.GetChild(0).GetComponent<RectTransform>();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("squad", this, TutorialPanelScreenPositions.MIDDLE);
            yield return new FocusOnRect(firstSquad, FocusOnRect.FocusType.RECT);

            // Reads the button field of the PredefinedSquadLabel on the same first entry that was
            // just focused.
            Button buyButton = predefinedSquadContent.GetChild(0).GetComponent<PredefinedSquadLabel>().button;
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("buy", this, TutorialPanelScreenPositions.MIDDLE);
            yield return new FocusOnRect(buyButton, FocusOnRect.FocusType.RECT);
        }

        /// <summary>
        /// Only the two serialized references are checked; the list's children are not checked
        /// here.
        /// </summary>
        public override void CheckAssertions()
        {
            CheckObject(addPredefinedSquad);
            CheckObject(predefinedSquadContent);
        }
    }
}
