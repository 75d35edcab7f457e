/*
 * Shows three finance totals (fines, mission rewards and money spent) as a list of labels. Awake
 * creates the three entries once, and each time the panel is enabled their values are refreshed
 * from the global statistics and the list is redrawn.
 */
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic;
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.UI.management
{
    public class FinancesGeneralStatsPanel : ListView<StatsInfo, GeneralStatLabel>
    {
        private StatsInfo fines;
        private StatsInfo rewards;
        private StatsInfo spent;

        private List<StatsInfo> financesStats = new List<StatsInfo>();

        private void Awake()
        {
            CreateFinancesToShow();
        }

        private void OnEnable()
        {
            UpdateFinances(LevelDataHelper.GetGlobalStats());
        }

        private void CreateFinancesToShow()
        {
            financesStats.Add(fines = new StatsInfo("Fines", true));
            financesStats.Add(rewards = new StatsInfo("Rewards", true));
            financesStats.Add(spent = new StatsInfo("Money Spent", true));
        }

        private void UpdateFinances(Statistics data)
        {
            // Each entry is looked up by id and its Value is set on the object that Find returns.
            // The field keeps a reference to that same entry.
            financesStats.Find(x => x.id == fines.id).Value = data.GetTicketsGivenValue;
            financesStats.Find(x => x.id == rewards.id).Value = data.GetMissionRewards;
            // Money spent adds the stored total to the current level's spending so far. For
            // example, 200 stored plus 50 current shows 250.
            financesStats.Find(x => x.id == spent.id).Value = data.GetSpentMoney + LevelDataHelper.GetCurrentSpending();

            UpdateList(financesStats);
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }

}
