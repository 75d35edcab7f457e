/*
 * Shows one incident type's statistics row, and declares IncidentsTypeCategory, the per-category
 * totals that IncidentsPanel builds and IncidentsTypeCategoryLabel displays.
 */
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.operator112.UI.common;
using TMPro;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using LocalizationEditor;

namespace com.drarezo.operator112.UI.management
{
    public class IncidentStatsLabel : ListElement<IncidentStats>
    {
        public TextMeshProUGUI id;
        public TextMeshProUGUI occurrences;
        public TextMeshProUGUI resolved;
        public TextMeshProUGUI efficiency;
        public TextMeshProUGUI popularity;

        protected override void UpdateElementData(IncidentStats element)
        {
            id.text = LEManager.Get(string.Format("incident.{0}.{0}", element.incidentTypeId));
            occurrences.text = string.Format("{0}", element.occurrences);
            resolved.text = string.Format("{0}", element.resolved);
            // OccurrenceEfficiency is a fraction scaled to a whole percent, e.g. 0.756 gives
            // "76%"; GetPopularity is printed unscaled because IncidentsPanel stores it as a
            // percentage already.
            efficiency.text = string.Format("{0:0}%", element.OccurrenceEfficiency * 100);
            popularity.text = string.Format("{0:0}%", element.GetPopularity());
        }
    }

    /// <summary>
    /// Values are set once in the constructor; the stats list is kept by reference, so the panel
    /// and the category row share the same IncidentStats objects.
    /// </summary>
    public class IncidentsTypeCategory
    {
        public IncidentsTypeCategory(string category, int occurences, int resolved, List<IncidentStats> list, float popularity)
        {
            this.category = category;
            this.occurences = occurences;
            this.resolved = resolved;
            this.incidentsInCategory = list;
            this.popularity = popularity;
        }
        public string category { get; private set; }
        public List<IncidentStats> incidentsInCategory { get; private set; }
        public int occurences { get; private set; }
        public int resolved { get; private set; }
        public float popularity { get; private set; }
    }
}
