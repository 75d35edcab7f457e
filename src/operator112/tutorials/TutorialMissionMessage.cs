/*
 * Walks the player through the management screen in a fixed order of six buttons, after first
 * highlighting the whole button panel. Each step sets a text option on the right-hand panel and
 * yields a FocusOnRect on the matching rect. After every focus step except the first and the last,
 * one ManagementController info panel is toggled, so the screen changes before the next text
 * appears. Abort and TaskEnded do nothing, so whichever info panel was toggled last stays as it
 * is.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.management;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Extended panel tutorial that presents distributions, goals and potential of the squad
    /// </summary>
    public class TutorialMissionMessage : GenericTutorial
    {
        /// <summary>
        /// Highlighted as a whole in the opening "start" step.
        /// </summary>
        [SerializeField]
        private RectTransform panelButtons;
        [SerializeField]
        private RectTransform startButtonRectTransform;
        [SerializeField]
        private Button squadd;
        [SerializeField]
        private Button mission;
        [SerializeField]
        private Button message;
        [SerializeField]
        private Button weather;
        [SerializeField]
        private Button statistics;
        [SerializeField]
        private Button districts;

        /// <summary>
        /// Fixed key for this tutorial; the other tutorials return their own constant keys the same
        /// way.
        /// </summary>
        public override string Id
        {
            get
            {
                return "TutorialManager.TUTORIAL_MISSION_MESSAGE";
            }
        }

        /// <summary>
        /// Panels toggled during Execute are not reset here.
        /// </summary>
        public override void Abort()
        {
            // Nothing.
        }

        /// <summary>
        /// Each of the eight serialized references is passed to CheckObject, including ones Execute
        /// does not focus.
        /// </summary>
        public override void CheckAssertions()
        {
            CheckObject(panelButtons);
            CheckObject(startButtonRectTransform);
            CheckObject(squadd);
            CheckObject(mission);
            CheckObject(message);
            CheckObject(weather);
            CheckObject(statistics);
            CheckObject(districts);
        }

        public override System.Collections.IEnumerator Execute()
        {
            // The text option is set before each focus is yielded, so the panel already shows the
            // matching text while the rect is highlighted.
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("start", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(panelButtons, FocusOnRect.FocusType.RECT);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("squad", this, TutorialPanelScreenPositions.RIGHT);
            // FocusOnRect is given the RectTransform found on the button's GameObject rather than
            // the button itself.
            yield return new FocusOnRect(squadd.gameObject.GetComponent<RectTransform>(), FocusOnRect.FocusType.RECT);
            // Runs only after the squad focus step finishes, switching the info area to the
            // objectives panel before the mission text is shown.
            MonoBehaviourSingleton<ManagementController>.instance.ToggleInfoPanel(MonoBehaviourSingleton<ManagementController>.instance.objectivesPanelButton, InfoType.OBJECTIVES);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("mission", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(mission.gameObject.GetComponent<RectTransform>(), FocusOnRect.FocusType.RECT);
            // Each ToggleInfoPanel call passes the controller's own panel button together with the
            // InfoType it should show.
            MonoBehaviourSingleton<ManagementController>.instance.ToggleInfoPanel(MonoBehaviourSingleton<ManagementController>.instance.mailPanelButton, InfoType.MAIL);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("message", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(message.gameObject.GetComponent<RectTransform>(), FocusOnRect.FocusType.RECT);
            MonoBehaviourSingleton<ManagementController>.instance.ToggleInfoPanel(MonoBehaviourSingleton<ManagementController>.instance.weatherPanelButton, InfoType.WEATHER);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("weather", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(weather.gameObject.GetComponent<RectTransform>(), FocusOnRect.FocusType.RECT);
            MonoBehaviourSingleton<ManagementController>.instance.ToggleInfoPanel(MonoBehaviourSingleton<ManagementController>.instance.statisticsPanelButton, InfoType.GENERAL_STATS);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("statistics", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(statistics.gameObject.GetComponent<RectTransform>(), FocusOnRect.FocusType.RECT);
            MonoBehaviourSingleton<ManagementController>.instance.ToggleInfoPanel(MonoBehaviourSingleton<ManagementController>.instance.districtsPanelButton, InfoType.DISTRICTS);

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("districts", this, TutorialPanelScreenPositions.RIGHT);
            // Final step; no panel is toggled afterwards, and the coroutine ends once this focus
            // finishes.
            yield return new FocusOnRect(districts.gameObject.GetComponent<RectTransform>(), FocusOnRect.FocusType.RECT);
        }

        public override void TaskEnded()
        {
            // Nothing to do here.
        }
    }
}
