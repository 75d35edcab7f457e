/*
 * Accumulates a player's statistics: running counters for opinion, tickets, solved crashes and
 * fires, money earned and spent, bought units, casualties and extinguished cells, plus one
 * IncidentStats entry per incident type and district. Game code pushes data in through the Sum*
 * and Notify* methods and reads it back through the Get* properties and the effectiveness methods,
 * which derive ratios from the stored counts. An incident must be reported with
 * NotifyIncidentOccurrence before its resolved, failed, timed-out or info notifications, because
 * only that call creates its entry. Reputation totals come from SaveActiveReputationState, which
 * reads the incidents collected in incidentsRemovedFromMap.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic
{
    public class Statistics
    {
        #region FIELDS

        /// <summary>
        /// Running sum of every value passed to SumOpinion; nothing else in this class changes it.
        /// </summary>
        [SerializeField]
        float opinion;

        [SerializeField]
        int ticketsGivenValue; //overall value of tickets

        [SerializeField]
        int techworksSolvedCount; //number of all solved crashes
        [SerializeField]
        int firesSolvedCount; //number of all solved fires

        ////////////////////////////////
        //+ and - OPERATOR'S FINANCES //
        ////////////////////////////////
        [SerializeField]
        int financialAwards;
        [SerializeField]
        int overtimePenalty;
        [SerializeField]
        int missionRewards;
        [SerializeField]
        int spentMoney;

        ////////////////////////////
        //- OPERATOR'S POPULARITY //
        ////////////////////////////

        [SerializeField]
        int maxReputationToGet;
        /// <summary>
        /// With maxReputationToGet above, this is the numerator over denominator of
        /// OverallEfficiency; only positive opinion effects are summed into it, so bad outcomes
        /// lower efficiency by adding nothing rather than by subtracting.
        /// </summary>
        [SerializeField]
        int collectedPositivelyReputation;

        /////////////////////
        //BOUGHT UNITS     //
        /////////////////////

        [SerializeField]
        int boughtUnits;
        [SerializeField]
        int boughtPoliceUnits;
        [SerializeField]
        int boughtFireWorkUnits;
        [SerializeField]
        int boughtMedicUnits;
        [SerializeField]
        int boughtDispatchers;

        /////////////////////
        // TEAM MEMBERS    //
        /////////////////////

        [SerializeField]
        int injuredMembersCount;
        [SerializeField]
        int deathMembersCount;
        [SerializeField]
        int civiliansDeathCount;
        [SerializeField]
        int extingushedCells;
        /// <summary>
        /// Opinion earned on big fires and the most that could have been earned, compared in
        /// GetBigFireEffectivness; AddBigFireOpinion adds to both while SumBigfiresOpinion replaces
        /// both.
        /// </summary>
        [SerializeField]
        float bigFireOpinion;
        [SerializeField]
        int bigFireMaxOpinion;

        /// <summary>
        /// Purchases keyed by an id string; an id never bought has no key and reads as 0.
        /// </summary>
        [SerializeField]
        Dictionary<String, int> boughtUnitsOfId = new Dictionary<String, int>();


        /// <summary>
        /// Incidents taken off the map, read by SaveActiveReputationState; fsIgnore keeps
        /// FullSerializer from writing this list out with the other fields.
        /// </summary>
        [FullSerializer.fsIgnore]
        public List<IncidentInstance> incidentsRemovedFromMap = new List<IncidentInstance>();

        /// <summary>
        /// One entry per incident type and district, created on the first occurrence and searched
        /// linearly by every lookup below.
        /// </summary>
        public List<IncidentStats> incidentsStats = new List<IncidentStats>();
        /// <summary>
        /// At most one entry per team member and event type, kept that way by
        /// NotifyTeamMemberEvent.
        /// </summary>
        public List<TeamMemberEvent> lastDutyMemberEvents = new List<TeamMemberEvent>();

        #endregion

        #region GETTERS

        public float GetOpinion
        {
            get { return opinion; }
        }

        public int GetTicketsGivenValue
        {
            get { return ticketsGivenValue; }
        }    

        public int GetTechworksSolved
        {
            get { return techworksSolvedCount; }
        }    

        public int GetFiresSolved
        {
            get { return firesSolvedCount; }
        }

        ////////////////////////
        // + FINANCE AWARDS   //
        ////////////////////////

        public int GetFinancialAwards
        {
            get { return financialAwards; }
        }

        ////////////////////////
        //  - OVERTIME PENALTY//
        ////////////////////////
        public int OvertimePenalty
        {
            get { return overtimePenalty; }
            set { overtimePenalty = value; }
        }

        public int GetMissionRewards
        {
            get { return missionRewards; }
        }

        public int GetSpentMoney
        {
            get { return spentMoney; }
        }

        public int GetInjuredMembersCount
        {
            get { return injuredMembersCount; }
        }

        public int GetExtinguishedCells
        {
            get { return extingushedCells; }
        }

        ////////////////////////
        // - BOUGHT UNITS     //
        ////////////////////////

        public int GetBoughtUnitsOfTypeCount (ManagementObject.ObjectType type)
        {
            switch(type)
            {
                case ManagementObject.ObjectType.FIRE:
                    return boughtFireWorkUnits;
                case ManagementObject.ObjectType.POLICE:
                    return boughtPoliceUnits;
                case ManagementObject.ObjectType.MEDICAL:
                    return boughtMedicUnits;
                // Any other type falls back to the total of all bought units, not to a count for
                // that type.
                default:
                    return boughtUnits; 
            }
        }

        /// <summary>
        /// Returns 0 for an id that was never bought, without adding a key for it.
        /// </summary>
        public int GetBoughtUnitsCount(string id)
        {
            if (boughtUnitsOfId.ContainsKey(id))
            {
                return boughtUnitsOfId[id];
            }
            else
            {
                return 0;
            }
        }

        public int GetCiviliansDeathCount
        {
            get { return civiliansDeathCount; }
        }

        public int GetBoughtDispatcherCount
        {
            get { return boughtDispatchers; }
        }

        public float GetBigFireOpinion
        {
            get { return bigFireOpinion; }
        }

        public int GetBigFireMaxOpinion
        {
            get { return bigFireMaxOpinion; }
        }

        public int GetMaxRepToGet
        {
            get { return maxReputationToGet; }
        }

        public int GetCollectedPosRep
        {
            get { return collectedPositivelyReputation; }
        }

        public int GetDeathMembersCount
        {
            get { return deathMembersCount; }
        }

        #endregion

        #region INCIDENT STATS
        /// <summary>
        /// The incident name passed here becomes the entry's incidentId, which
        /// GetIncidentStatsOfIncident later matches.
        /// </summary>
        private IncidentStats AddIncidentToStats(IncidentType incidentType, long districtId, string incidentId)
        {
            IncidentStats incidentStats = new IncidentStats(incidentType, districtId, incidentId);
            incidentsStats.Add(incidentStats);
            return incidentStats;
        }

        /// <summary>
        /// Returns null when this type has not yet occurred in this district; Find returns the
        /// first match.
        /// </summary>
        private IncidentStats GetIncidentStatsPerDistrict(string id, long districtId)
        {
            return incidentsStats.Find(x => x.incidentTypeId == id && x.districtId == districtId);
        }

        public int NumberOfIncidentsResolved()
        {
            return incidentsStats.Sum(x => x.resolved);
        }

        /// <summary>
        /// Counts everything not resolved, so failed and timed-out incidents are included. Example:
        /// 10 occurrences with 7 resolved gives 3.
        /// </summary>
        public int NumberOfIncidentsUnresolved() 
        {
            return incidentsStats.Sum(x => x.occurrences) - NumberOfIncidentsResolved();
        }

        public int NumberOfIncidentsTimedOut()
        {
            return incidentsStats.Sum(x => x.timedOut);
        }


        /// <summary>
        /// Returns 0 when nothing was reachable instead of dividing by zero. Example: 30 collected
        /// of 40 reachable gives 0.75.
        /// </summary>
        public float OverallEfficiency()
        {
            return this.maxReputationToGet != 0 ? 
                  (float)this.collectedPositivelyReputation / (float)this.maxReputationToGet 
                  : 0;
        }

        /// <summary>
        /// Both steps read incidentsRemovedFromMap and add to running totals; nothing here empties
        /// that list, so calling this twice on the same list counts its incidents twice.
        /// </summary>
        public void SaveActiveReputationState()
        {
            SumPositiveReputation();
            SumMaxDutyReputation();
        }

        private void SumPositiveReputation()
        {
            // Summed as float and truncated once at the end, so effects of 2.6 and 3.7 add 6
            // rather than the 5 that truncating each would give.
            float reputation = 0;
            int count = this.incidentsRemovedFromMap.Count;
            for(int i = 0; i < count; i++)
            {
                IncidentInstance incident = this.incidentsRemovedFromMap[i];
                if(incident.opinionEffect > 0)
                {
                    reputation += incident.opinionEffect;
                }
            }

            this.collectedPositivelyReputation += (int)reputation;
        }

        private void SumMaxDutyReputation()
        {
            // Only active scenes raise the maximum, while the big-fire check runs once per
            // incident whatever the state of its scenes.
            for(int i = 0; i < this.incidentsRemovedFromMap.Count; i++)
            {
                for (int j = 0; j < this.incidentsRemovedFromMap[i].Scenes.Count; j++)
                {
                    if (this.incidentsRemovedFromMap[i].Scenes[j].isActive)
                    {
                        IncreaseMaxReputationToGet(this.incidentsRemovedFromMap[i].Scenes[j]);
                    }
                }

                AddBigFireOpinion(this.incidentsRemovedFromMap[i]);
            }
        }

        private void AddBigFireOpinion(IncidentInstance incident)
        {
            // Only the first scene decides: it must exist, not be MERGED and end as BIGFIRE. The
            // maximum grows by the configured basic opinion per such incident, whatever the
            // incident actually earned.
            if (incident.Scenes.Count > 0 &&
                incident.Scenes[0].solveType != IncidentScene.SolveType.MERGED &&
                incident.Scenes[0].finalSceneType == Scene.SceneType.BIGFIRE)
            {
                this.bigFireOpinion += incident.opinionEffect;
                this.bigFireMaxOpinion += Config.instance.devConfig.bigFire.bigFireBasicOpinion;
            }
        }

        private void IncreaseMaxReputationToGet(IncidentScene incidentScene)
        {
            // Adds the larger of the scene's maximum and its final effect, the latter rounded
            // down. Example: maximum 10 and final 12.7 add 12; maximum 10 and final 8 add 10.
            if (incidentScene.maximumOpinionEffect >= incidentScene.finalOpinionEffect)
            {
                this.maxReputationToGet += incidentScene.maximumOpinionEffect;
            }
            else
            {
                this.maxReputationToGet += Mathf.FloorToInt(incidentScene.finalOpinionEffect);
            }
        }


        public void NotifyIncidentOccurrence(Incident incident, int occurrences = 1)
        {
            if(incident == null)
            {
                Debug.LogError("173 NotifyIncidentOccurrence incident == null");
            }

            // Entries are keyed by incident type id and district, so repeated incidents of one
            // type in one district share one entry and add to its occurrences.
            IncidentType incidentType = incident.incidentInstance.Type;
            IncidentStats incidentStats = GetIncidentStatsPerDistrict(incidentType.id, incident.districtId);
            if (incidentStats == null)
            {
                if(incident != null)
                {
                    // The name of the first incident is stored as incidentId, so later incidents
                    // of the same type and district keep that first name.
                    incidentStats = AddIncidentToStats(incidentType, incident.districtId, incident.name);
                }
                else
                {
                    Debug.LogError("186 NotifyIncidentOccurrence incident == null");
                }
            }
            incidentStats.AddOccurrences(occurrences);
        }

        public void NotifyIncidentResolved(Incident incident, int resolved = 1)
        {
            // Unlike an occurrence, a missing entry is not created here: the result is logged and
            // dropped.
            IncidentStats incidentStats = GetIncidentStatsPerDistrict(incident.incidentInstance.Type.id, incident.districtId);
            if (incidentStats == null)
            {
                Debug.LogWarningFormat("Cannot add stats for incident '{0}' at district {1} (RESOLVED)", incident.incidentInstance.Type.id, incident.districtId);
                return;
            }
            // The opinion effect is truncated to int before being added, here and in the failed
            // and timed-out notifications.
            incidentStats.AddOpinion((int)incident.incidentInstance.opinionEffect);
            incidentStats.AddResolved(resolved);
        }

        public void NotifyIncidentFailed(Incident incident, int failed = 1)
        {
            IncidentStats incidentStats = GetIncidentStatsPerDistrict(incident.incidentInstance.Type.id, incident.districtId);
            if (incidentStats == null)
            {
                Debug.LogWarningFormat("Cannot add stats for incident '{0}' at district {1} (FAILED)", incident.incidentInstance.Type.id, incident.districtId);
                return;
            }
            incidentStats.AddOpinion((int)incident.incidentInstance.opinionEffect);
            incidentStats.AddFailed(failed);
        }

        public void NotifyIncidentTimedOut(Incident incident, int resolved = 1)
        {
            IncidentStats incidentStats = GetIncidentStatsPerDistrict(incident.incidentInstance.Type.id, incident.districtId);
            if (incidentStats == null)
            {
                Debug.LogWarningFormat("Cannot add stats for incident '{0}' at district {1} (TIMEOUT)", incident.incidentInstance.Type.id, incident.districtId);
                return;
            }
            // Opinion is recorded for timed-out incidents too, so GetCategoryOpinion sums
            // resolved, failed and timed-out outcomes alike.
            incidentStats.AddOpinion((int)incident.incidentInstance.opinionEffect);
            incidentStats.AddTimedOut(resolved);
        }

        /// <summary>
        /// Hands the info to the matching entry; how it is merged is up to IncidentStats.
        /// </summary>
        public void SetIncidentStatisticInfo(Incident incident, StatisticInfo info)
        {
            IncidentStats incidentStats = GetIncidentStatsPerDistrict(incident.incidentInstance.Type.id, incident.districtId);
            if (incidentStats == null)
            {
                Debug.LogWarningFormat("Cannot add stats for incident '{0}' at district {1} (SETSTATS)", incident.incidentInstance.Type.id, incident.districtId);
                return;
            }

            incidentStats.AddInfo(info);
        }

        public void AddIncidentImprisonedInfo(Incident incident, StatisticInfo info)
        {
            IncidentStats incidentStats = GetIncidentStatsPerDistrict(incident.incidentInstance.Type.id, incident.districtId);
            if (incidentStats == null)
            {
                Debug.LogWarningFormat("Cannot add stats for incident '{0}' at district {1} (SETSTATS)", incident.incidentInstance.Type.id, incident.districtId);
                return;
            }

            incidentStats.AddImprisonedInfo(info);
        }

        public void AddIncidentHospitalizedInfo(Incident incident, StatisticInfo info)
        {
            IncidentStats incidentStats = GetIncidentStatsPerDistrict(incident.incidentInstance.Type.id, incident.districtId);
            if(incidentStats == null)
            {
                Debug.LogWarningFormat("Cannot add stats for incident '{0}' at district {1} (SETSTATS)", incident.incidentInstance.Type.id, incident.districtId);
                return;
            }

            incidentStats.AddHospitalizedInfo(info);
        }

        public StatisticInfo GetStatisticInfo()
        {
            StatisticInfo statisticInfo = new StatisticInfo();
            // If any sum throws, the error is logged and the info is returned with the fields
            // filled before the failure and the rest left at their defaults.
            try
            {
                statisticInfo.billed.Value = incidentsStats.Sum(x => x.info.billed.Value);
                statisticInfo.dead.Value = incidentsStats.Sum(x => x.info.dead.Value);
                statisticInfo.healed.Value = incidentsStats.Sum(x => x.info.healed.Value);
                statisticInfo.hospitalized.Value = incidentsStats.Sum(x => x.info.hospitalized.Value);
                statisticInfo.imprisoned.Value = incidentsStats.Sum(x => x.info.imprisoned.Value);
            }
            catch(Exception e)
            {
                Debug.LogError("com.drarezo: error when summing incident stats " + e);
            }
            return statisticInfo;
        }

        /// <summary>
        /// Sums resolved counts of this type across all districts.
        /// </summary>
        internal int GetTypeResolved(string incidentTypeId)
        {
            int sum = 0;
            foreach (IncidentStats stats in GetIncidentStatsOfType(incidentTypeId))
            {
                sum += stats.resolved;
            }
            return sum;
        }

        public float GetIncidentEffectiveness(string incidentId)
        {
            IncidentStats stats = GetIncidentStatsOfIncident(incidentId);
            // An incident never recorded reads as fully effective (1).
            if (stats == null)
            {
                return 1;
            }
            // Only the first entry whose incidentId matches is used, so entries in other districts
            // with the same id are not included.
            return (float) stats.resolved / (float) stats.occurrences;
        }

        /// <summary>
        /// Returned as float although the stored count is an integer; 0 when no entry matches.
        /// </summary>
        public float GetIncidentSolvedCount(string incidentId)
        {
            IncidentStats stats = GetIncidentStatsOfIncident(incidentId);
            return stats != null ? stats.resolved : 0;

        }

        public float GetIncidentCount(string incidentId)
        {
            IncidentStats stats = GetIncidentStatsOfIncident(incidentId);
            return stats != null ? stats.occurrences : 0;
        }

        public float GetTypeEffectiveness(string type)
        {

            int occurrences = 0;
            int resolved = 0;
            foreach (IncidentStats stats in GetIncidentStatsOfType(type))
            {
                occurrences += stats.occurrences;
                resolved += stats.resolved;
            }

            // No occurrences of the type counts as fully effective rather than 0. Example: 8
            // resolved of 10 occurrences gives 0.8.
            if (occurrences == 0)
            {
                return 1;
            }
            return (float)resolved / occurrences;
        }

        public float GetCategoryEffectiveness(string category)
        {

            int occurrences = 0;
            int resolved = 0;
            // An entry counts toward every category in its incidentTypeCategories, so one incident
            // can feed several categories.
            foreach (IncidentStats stats in GetIncidentStatsOfCategory(category))
            {
                occurrences += stats.occurrences;
                resolved += stats.resolved;
            }

            if (occurrences == 0)
            {
                return 1;
            }
            return (float)resolved / occurrences;
        }

        /// <summary>
        /// Total recorded opinion of all entries in the category; negative effects reduce it.
        /// </summary>
        public float GetCategoryOpinion(string category)
        {
            float sum = 0;
            foreach(IncidentStats stats in GetIncidentStatsOfCategory(category))
            {
                sum += stats.opinion;
            }
            return sum;
        }

        public float GetBigFireEffectivness()
        {
            if(this.bigFireMaxOpinion == 0)
            {
                return 1f;
            }
            // Clamped to 0..1, so opinion above the configured maximum still reads as 1 and
            // negative opinion as 0. Example: 45 of 60 gives 0.75.
            return Mathf.Clamp(this.bigFireOpinion / bigFireMaxOpinion, 0, 1);
        }

        public int GetTypeOccurrences(string type)
        {
            int occurrences = 0;
            foreach (IncidentStats stats in GetIncidentStatsOfType(type))
            {
                occurrences += stats.occurrences;
            }

            return occurrences;
        }

        private IncidentStats GetIncidentStatsOfIncident(string incidentId)
        {

            // FirstOrDefault returns null when no entry matches.
            return incidentsStats.FirstOrDefault(s => s.incidentId.Equals(incidentId));
        }

        private List<IncidentStats> GetIncidentStatsOfType(string type)
        {

            return incidentsStats.FindAll(s => s.incidentTypeId.Equals(type));
        }

        private List<IncidentStats> GetIncidentStatsOfCategory(string category)
        {

            return incidentsStats.FindAll(s => s.incidentTypeCategories.Contains(category));
        }

        #endregion

        #region PLAYER'S badges

        /////////////////
        // FINANCIALLY //
        /////////////////

        internal void SumFinancialAwards(int amount)
        {
            this.financialAwards += amount;
        }

        internal void SumOvertimePenalty(int amount)
        {
            this.overtimePenalty += amount;
        }

        internal void SumMissionRewards(int amount)
        {
            this.missionRewards += amount;
        }

        internal void CalculateFinancialAwards()
        {
            // Income from career points is clamped between 0 and the room left above the base
            // income, and replaces any amounts added by SumFinancialAwards. Example: 12 points at
            // 50 each give 600; with a maximum income of 1000 and a base of 700 the award is
            // capped at 300.
            this.financialAwards = Mathf.Clamp(
                GameManager.instance.CityArea.CareerPoints 
                    * Config.instance.devConfig.game.economy.moneyForOneCareerPoint, 
                0,
                Config.instance.devConfig.game.economy.maxIncomePerDuty 
                    - Config.instance.devConfig.game.economy.baseIncome);
        }

        /////////////////////
        // TicketS //
        /////////////////////

        internal void SumTicketsGivenValue(int amount)
        {
            this.ticketsGivenValue += amount;
        }

        ////////////////////////
        // CRASHES AND FIRES  //
        ////////////////////////

        internal void SumTechworksSolved(int amount)
        {
            techworksSolvedCount += amount;
        }

        internal void SumFiresSolved(int amount)
        {
            firesSolvedCount += amount;
        }

        /////////////////////
        // TEAM MEMBERS    //
        /////////////////////

        internal void SumDeathMembers(int amount = 1)
        {
            deathMembersCount += amount;
        }

        /////////////////
        // CIVILIANS   //
        /////////////////

        internal void SumDeathCivilians(int amount = 1)
        {
            civiliansDeathCount += amount;
        }

        /////////////////
        // CELL        //
        /////////////////

        internal void SumExtingushedCells(int amount = 1)
        {
            extingushedCells += amount;
        }

        /////////////////////
        // BOUGH UNITS     //
        /////////////////////

        internal void SumBoughtUnits(ManagementObject.ObjectType type, int amount)
        {
            // Only FIRE, POLICE and MEDICAL have their own counter; every type, these included,
            // also adds to the overall boughtUnits total below.
            switch (type)
            {
                case ManagementObject.ObjectType.FIRE:
                    this.boughtFireWorkUnits += amount;
                    break;
                case ManagementObject.ObjectType.POLICE:
                    this.boughtPoliceUnits += amount;
                    break;
                case ManagementObject.ObjectType.MEDICAL:
                    this.boughtMedicUnits += amount;
                    break;
                default:
                    break;
            }

            boughtUnits += amount;           
        }

        internal void SumBoughtUnits (string id, int amount)
        {
            // A new id starts at amount; an existing one accumulates.
            if (boughtUnitsOfId.ContainsKey(id))
            {
                boughtUnitsOfId[id] += amount;
            }
            else
            { 
                boughtUnitsOfId.Add(id, amount);
            }
        }

        internal void SumBoughtDispatcher(int amount)
        {
            boughtDispatchers += amount;
        }

        internal void SumOpinion(float opinion)
        {
            this.opinion += opinion;
        }

        internal void SumInjuredMember(int amount = 1)
        {
            injuredMembersCount += amount;
        }

        internal void SumBigfiresOpinion(float opinion, int maxOpinion)
        {
            // Replaces rather than adds to the big-fire totals, discarding whatever
            // AddBigFireOpinion had collected.
            this.bigFireOpinion = opinion;
            this.bigFireMaxOpinion = maxOpinion;
        }
        #endregion

        public void NotifyTeamMemberEvent(TeamMember teamMember, TeamMemberEvent.TeamMemberEventType eventType)
        {
            // Keeps one entry per member and type: a repeat of the same type is ignored and an
            // INJURED entry becomes DEAD in place, so a member injured and then killed shows only
            // as dead. Any other combination adds a new entry.
            int lastCount = this.lastDutyMemberEvents.Count;
            for(int i = 0; i < lastCount; i++)
            {
                TeamMemberEvent memberEvent = lastDutyMemberEvents[i];
                // Compared as object references, so any overloaded equality on TeamMember is
                // bypassed.
                if ((object)memberEvent.member == (object)teamMember)
                {
                    if(memberEvent.type == eventType)
                    {
                        return;
                    }
                    else if (memberEvent.type == TeamMemberEvent.TeamMemberEventType.INJURED &&
                        eventType == TeamMemberEvent.TeamMemberEventType.DEAD)
                    {
                        lastDutyMemberEvents[i].SetEventType(eventType);
                        return;
                    }
                }
            }

            lastDutyMemberEvents.Add(new TeamMemberEvent(teamMember, eventType));
        }

        internal void SumSpentMoney(int amount)
        {
            spentMoney += amount;
        }

        /// <summary>
        /// Adds to the same denominator as the per-incident sums in SaveActiveReputationState.
        /// </summary>
        public void SumOverallReputationToGet(int maxDutyReputation)
        {
            maxReputationToGet += maxDutyReputation;
        }

        public void SumPositiveReputation(int collectedReputation)
        {
            collectedPositivelyReputation += collectedReputation;
        }
    }


    public class TeamMemberEvent
    {
        public enum TeamMemberEventType
        {
            NEW_LEVEL,
            INJURED,
            DEAD,
            PANDEMIC_ILL,
            DESTROYED,
        }

        public TeamMember member;
        public TeamMemberEventType type;

        public TeamMemberEvent(TeamMember member, TeamMemberEventType type)
        {
            this.member = member;
            this.type = type;

            // When constructed for a DefuseRobot, INJURED and DEAD are both stored as DESTROYED;
            // other event types are kept as given.
            if(member is DefuseRobot)
            {
                if(type == TeamMemberEventType.DEAD || type == TeamMemberEventType.INJURED)
                {
                    this.type = TeamMemberEventType.DESTROYED; 
                }
            }
        }

        /// <summary>
        /// Sets the type directly, without the DefuseRobot conversion the constructor applies.
        /// </summary>
        public void SetEventType(TeamMemberEventType type)
        {
            this.type = type;
        }
    }

    /// <summary>
    /// A named integer counter with a flag marking it as a finances value; Value and value read and
    /// write the same storage.
    /// </summary>
    public class StatsInfo
    {
        public StatsInfo(string id, bool finances)
        {
            this.id = id;
            this.Finances = finances;
        }

        public string id { get; private set; }
        public bool Finances { get; private set; }

        public int value;
        public int Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public void AddValue(int value)
        {
            this.value += value;
        }
    }
}
