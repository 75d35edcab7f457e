/*
 * Dropdown in the management menu offering general and incident statistics. It keeps its
 * PanelActivationButton marked while the dropdown is open or either statistics panel is showing.
 * It also plays a shine effect on the button at each state change.
 */
using com.drarezo.operator112.gamelogic;

namespace com.drarezo.operator112.UI.management
{
    public class StatisticsDropDown : ManagementMenuDropdown
    {
        PanelActivationButton activationButton;

        protected override void Awake()
        {
            base.Awake();
            // Expects a PanelActivationButton on the same object as button.
            activationButton = button.GetComponent<PanelActivationButton>();
        }

        public override void ChangeState()
        {
            base.ChangeState();
            if (content.activeSelf)
            {
                activationButton.Mark();
            }
            else if (!ManagementUI.instance.generalStatsPanel.activeSelf
                && !ManagementUI.instance.incidentStatsPanel.activeSelf)
            {
                activationButton.Unmark();
            }

            ManagementController.instance.MakeShineEffect(button);
        }

        public override void CreateOptions()
        {
            CreateDropdownOption("GENERAL STATISTICS",
                ShowGeneralStats);
            CreateDropdownOption("INCIDENTS STATS",
                ShowIncidentsStats);
        }

        void ShowGeneralStats()
        {
            ManagementController.instance.ShowGeneralStats();
        }

        void ShowIncidentsStats()
        {
            UnityEngine.Debug.LogError("this calss in not use can remove?");
            activationButton.Mark();
        }
    }
}
