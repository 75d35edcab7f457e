/*
 * Shows a button on the management screen that replays the tutorial for whichever info panel is
 * currently toggled, and hides itself for panels that have none. Awake subscribes to the static
 * ManagementController.InfoToggled event, and OnDestroy removes the handler. Each toggle stores
 * the panel type, which GetTutorialToRun maps to a tutorial id. That id decides the button's
 * visibility and, on click, is passed to TutorialManager to start the tutorial.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class ReplayManagementTutorialButton : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        /// <summary>
        /// Holds the enum's default value until the first InfoToggled event arrives, so a click
        /// before any toggle uses that default.
        /// </summary>
        private InfoType CurrentInfoType;

        private void Awake()
        {
            ManagementController.InfoToggled += OnInfoToggled;
        }

        void Start()
        {
            ButtonAssignment.Assign(button, ReplayTutorial);
        }

        private void OnInfoToggled(InfoType infoType)
        {
            CurrentInfoType = infoType;

            // Hides the button for panels with no tutorial and shows it again for panels
            // that have one.
            if (GetTutorialToRun() == null)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
            }
        }

        private void ReplayTutorial()
        {
            string tutorialToRun = GetTutorialToRun();
            // Null means the current panel has no tutorial; the button is normally hidden then, so
            // this branch is reached mainly when no toggle has happened yet.
            if (tutorialToRun != null)
            {
                TutorialManager.instance.StartTutorialFromConsole(tutorialToRun);
            }
            else
            { 
                Debug.LogWarningFormat("No tutorial for {0}", CurrentInfoType);
            }
        }

        /// <summary>
        /// Returns null for INCIDENTS_STATS, for NONE and for any enum value not listed, which
        /// falls through to the final return.
        /// </summary>
        private string GetTutorialToRun()
        {
            switch (CurrentInfoType)
            {
                case InfoType.DISTRICTS:
                    return "tutorial_v2_mgmt_districts";
                case InfoType.GENERAL_STATS:
                    return "tutorial_v2_mgmt_stats";
                case InfoType.INCIDENTS_STATS:
                    return null;
                case InfoType.MAIL:
                    return "tutorial_v2_mgmt_mails";
                case InfoType.NONE:
                    return null;
                case InfoType.OBJECTIVES:
                    return "tutorial_v2_mgmt_missions";
                case InfoType.SQUADS:
                    return "tutorial_v2_management";
                case InfoType.WEATHER:
                    return "tutorial_v2_mgmt_weather";
                case InfoType.FACILITIES:
                    return "tutorial_v2_mgmt_facilities";
            }
            return null;
        }

        private void OnDestroy()
        {
            // The event is static, so without this removal the destroyed component would still be
            // invoked on every toggle.
            ManagementController.InfoToggled -= OnInfoToggled;
        }
    }
}
