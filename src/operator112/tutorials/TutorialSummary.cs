/*
 * Walks through the duty summary window. TaskStarted makes sure the member events panel has at
 * least one entry, creating an event when it is empty. Execute opens with a confirm step, then
 * shows texts while focusing the incidents list, the first incident's button, the first child of
 * that incident's details, the last-duty stats panel and the first member event. Entries are read
 * only when their steps are reached. Abort and TaskEnded do nothing.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.management;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Extended tutorial panel that presents details for the duty summary window
    /// </summary>
    public class TutorialSummary : GenericTutorial
    {
        [SerializeField]
        private RectTransform incidentsSummary;
        [SerializeField]
        private RectTransform lastDutyStatsPanel;
        [SerializeField]
        private RectTransform memberEventsPanel;
        [SerializeField]
        private Button generalStatsButton;
        [SerializeField]
        private GameObject summaryWindow;

        public override string Id
        {
            get
            {
                return "TutorialManager.TUTORIAL_SUMMARY";
            }
        }

        public override void Abort()
        {
        }

        public override IEnumerator Execute()
        {
            // The constructor shows "start" in the middle and turns the background on before the
            // task is yielded.
            yield return new ClickConfirmButtonTask(this, "start", TutorialPanelScreenPositions.MIDDLE);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("incidents", this, TutorialPanelScreenPositions.RIGHT);
            // Focuses the parent of the incidents list, so the highlight covers the container
            // around it.
            yield return new FocusOnRect(incidentsSummary.parent.GetComponent<RectTransform>(), FocusOnRect.FocusType.RECT);

            // Needs at least one incident entry with an IncidentLabelNew component; the same label
            // is used by the next two steps.
            IncidentLabelNew firstIncidentLabel = incidentsSummary.GetChild(0).GetComponent<IncidentLabelNew>();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("first_incident", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(firstIncidentLabel.button, FocusOnRect.FocusType.RECT);

            // Lets one frame pass before the details holder's first child is read, so UI changes
            // from the previous step can take effect.
            yield return new WaitForEndOfFrame();
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("incident_details", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(firstIncidentLabel.DetailsHolder.transform.GetChild(0).GetComponent<RectTransform>(), FocusOnRect.FocusType.RECT);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("last_duty", this, TutorialPanelScreenPositions.LEFT);
            yield return new FocusOnRect(lastDutyStatsPanel, FocusOnRect.FocusType.RECT);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("members_events", this, TutorialPanelScreenPositions.LEFT);
            // The entry focused here is the one TaskStarted guarantees exists.
            yield return new FocusOnRect(memberEventsPanel.GetChild(0).GetComponent<RectTransform>(), FocusOnRect.FocusType.RECT);
        }

        public override void TaskEnded()
        {
        }

        public override void TaskStarted()
        {
            base.TaskStarted();

            // Does this only when the panel is empty, so an existing entry is never joined by a
            // made-up one.
            if (memberEventsPanel.childCount == 0)
            {
                // Random.Range with integers excludes the upper bound, so with 5 members the index
                // is 0 to 4; at least one member is required.
                TeamMember randomMember = MonoBehaviourSingleton<GameManager>.instance.levelData.members[Random.Range(0, MonoBehaviourSingleton<GameManager>.instance.levelData.members.Count)];
                // The NEW_LEVEL event is recorded in the active statistics, not only in the UI.
                MonoBehaviourSingleton<GameManager>.instance.levelData.activeStatistics.NotifyTeamMemberEvent(randomMember, TeamMemberEvent.TeamMemberEventType.NEW_LEVEL);
                // Rebuilds the list from lastDutyMemberEvents so the new event appears as a child
                // of the panel.
                MonoBehaviourSingleton<DutySummary>.instance.memberEventsList.UpdateList(MonoBehaviourSingleton<GameManager>.instance.levelData.activeStatistics.lastDutyMemberEvents);
            }
        }

        public override void CheckAssertions()
        {
            CheckObject(incidentsSummary);
            CheckObject(lastDutyStatsPanel);
            CheckObject(memberEventsPanel);
            CheckObject(generalStatsButton);
            CheckObject(summaryWindow);
        }
    }
}
