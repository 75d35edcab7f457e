/*
 * Keeps five named outcome counters for an incident. Each counter is created through
 * CreateNewStat, so it can be reached through its own field and is also listed in stats.
 */
using System.Collections.Generic;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents  
{
    public class StatisticInfo
    {
        /// <summary>
        /// Entries appear in the order the constructor creates them, from Billed first to In jail
        /// last.
        /// </summary>
        public List<StatsInfo> stats = new List<StatsInfo>();

        public StatsInfo billed;
        public StatsInfo dead;
        public StatsInfo hospitalized;
        public StatsInfo healed;
        public StatsInfo imprisoned;

        public StatisticInfo()
        {
            billed = CreateNewStat("Billed");
            dead = CreateNewStat("Dead");
            hospitalized = CreateNewStat("Hospitalized");
            healed = CreateNewStat("Healed / Assisted");
            imprisoned = CreateNewStat("In jail");
        }

        public StatsInfo CreateNewStat(string id)
        {
            var newStat = new StatsInfo(id, false);
            // Any counter created later through this method is appended after the five built in.
            stats.Add(newStat);
            return newStat;
        }
    }
}
