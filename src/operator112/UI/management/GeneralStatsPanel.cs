/*
 * Fills the statistics list and four headline values from the global Statistics, and refreshes
 * them whenever GeneralStatsListUpdate fires. Two toggles show and hide the details and finances
 * sections and flip the toggle graphic.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class GeneralStatsPanel : ListView<StatsInfo, GeneralStatLabel>
    {
        [SerializeField]
        private TextMeshProUGUI reputationValue;

        [SerializeField]
        private TextMeshProUGUI caseResolvedValue;

        [SerializeField]
        private TextMeshProUGUI efficiencyValue;

        [SerializeField]
        private TextMeshProUGUI dutiesValue;

        [SerializeField]
        private Toggle detailsToggle;

        [SerializeField]
        private Toggle financesToggle;

        [SerializeField]
        private GameObject detailsSection;

        [SerializeField]
        private GameObject financesSection;

        void Awake()
        {
            LevelDataHelper.GeneralStatsListUpdate += UpdateGeneralStats;
            // Fills the panel once right away, because the event only fires on later changes.
            UpdateGeneralStats(LevelDataHelper.GetGlobalStats());

            detailsToggle.onValueChanged.AddListener(delegate { ChangeSectionState(detailsToggle, detailsSection); });
            financesToggle.onValueChanged.AddListener(delegate { ChangeSectionState(financesToggle, financesSection); });
        }

        private void ChangeSectionState(Toggle toggle, GameObject section)
        {
            bool isOn = toggle.isOn;
            int angle = 180;
            // Turning on rotates by -180 degrees and turning off by +180, so the graphic returns
            // to where it started after an on-off pair.
            toggle.transform.Rotate(0, 0, isOn ? -angle : angle);
            section.SetActive(isOn);
        }

        private void OnDestroy()
        {
            LevelDataHelper.GeneralStatsListUpdate -= UpdateGeneralStats;
        }

        private void UpdateGeneralStats(Statistics generalStats)
        {
            UpdateList(generalStats.GetStatisticInfo().stats);

            reputationValue.text = generalStats.GetOpinion.ToString();
            caseResolvedValue.text = generalStats.NumberOfIncidentsResolved().ToString();
            // Efficiency is a fraction shown as a rounded percent: 0.873 becomes 87.3 and shows as
            // "87%".
            efficiencyValue.text = $"{(generalStats.OverallEfficiency() * 100):0}%";
            dutiesValue.text = LevelDataHelper.DutyNumber.ToString();
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
