/*
 * Shows incident statistics as a list, one IncidentStatsLabel row per IncidentStats entry, rebuilt
 * whenever UpdateIncidentStats passes in a new list.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.UI.common;
using System.Collections.Generic;

namespace com.drarezo.operator112.UI.management
{
    public class IncidentsTypeContainer : ListView<IncidentStats, IncidentStatsLabel>
    {
        public void UpdateIncidentStats(List<IncidentStats> data)
        {
            UpdateList(data);
        }
    }
}
