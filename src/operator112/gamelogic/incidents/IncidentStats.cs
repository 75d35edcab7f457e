/*
 * Statistics record for one incident. The Add methods accumulate counters for occurrences,
 * resolutions, failures, timeouts and opinion. Casualty and custody figures are merged in from
 * StatisticInfo objects, and popularity sits in a private field behind a getter and an internal
 * setter. The constructors take identifying data from an incident type, a district and an incident
 * id.
 */
using FullSerializer;
using System;
using System.Collections.Generic;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class IncidentStats
    {
        public IncidentStats()
        {
        }

        public IncidentStats(IncidentType incidentType, long districtId, string incidentId)
            : this(incidentType.id, incidentType.type, districtId, incidentId)
        {
        }

        /// <summary>
        /// The category list is stored by reference, so later changes to the type's list show here
        /// too.
        /// </summary>
        public IncidentStats(string incidentTypeId, List<string> incidentTypeCategories, long districtId, string incidentId)
        {
            this.incidentId = incidentId;
            this.incidentTypeId = incidentTypeId;
            this.incidentTypeCategories = incidentTypeCategories;
            this.districtId = districtId;
        }

        /// <summary>
        /// Values are added as given, so a negative value lowers the counter.
        /// </summary>
        public void AddOccurrences(int value)
        {
            occurrences += value;
        }

        public void AddResolved(int value)
        {
            resolved += value;
        }

        public void AddFailed(int value)
        {
            failed += value;
        }

        public void AddTimedOut(int value)
        {
            timedOut += value;
        }

        public void AddOpinion(int value)
        {
            opinion += value;
        }

        public string incidentId;
        public string incidentTypeId;
        /// <summary>
        /// Mapped to the serialized key incidentType so FullSerializer can still fill it; nothing
        /// shown reads it.
        /// </summary>
        [Obsolete("Don't use it - its a trap!")]
        [fsPropertyAttribute("incidentType")]
        public IncidentType incidentType__unused_but_needed_for_old_saves__;
        public List<string> incidentTypeCategories;
        public int occurrences;
        public int resolved;
        public int failed;
        public int timedOut;
        public int opinion;
        public long districtId;
        /// <summary>
        /// Ratio of resolved to occurrences, or 0 when nothing occurred; e.g. 3 resolved of 4 gives
        /// 0.75.
        /// </summary>
        public float OccurrenceEfficiency { get { return occurrences != 0 ? (float)resolved / (float)occurrences : 0; } }

        public StatisticInfo info = new StatisticInfo();

        /// <summary>
        /// A null argument is ignored; otherwise all five counters of the argument are added to
        /// this record's.
        /// </summary>
        public void AddInfo(StatisticInfo info)
        {
            if (info == null) return;

            this.info.dead.AddValue(info.dead.Value);
            this.info.billed.AddValue(info.billed.Value);
            this.info.healed.AddValue(info.healed.Value);
            this.info.imprisoned.AddValue(info.imprisoned.Value);
            this.info.hospitalized.AddValue(info.hospitalized.Value);
        }

        public void AddImprisonedInfo(StatisticInfo info)
        {
            if (info == null) return;
            this.info.imprisoned.AddValue(info.imprisoned.Value);
        }

        public void AddHospitalizedInfo(StatisticInfo info)
        {
            if (info == null) return;
            this.info.hospitalized.AddValue(info.hospitalized.Value);
        }

        internal void SetPopularity(float value)
        {
            popularity = value;
        }
        private float popularity;


        public float GetPopularity()
        {
            return popularity;
        }
    }
}
