/*
 * Defaults for the event zone: call and incident ids, spawn distances, a firefighter repair
 * multiplier, and two ladders of size-keyed entries. Each howmany_* entry pairs an incident count
 * with an infected count. Each citizens_* entry pairs an answer id with a reputation change for
 * failure and for success. Every entry is a separate object built by its own field initializer.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class EventZoneConfig
    {
        public bool useCallScheduling = false;
        public float delayBeforeCallStart;

        public string callId = "c_op_last_defend";
        public string LastStationCallId = "c_op_last_station";
        public string secondaryIncidentId = "rep_def_zone_fight_event";
        public string secondarySceneIncidentId = "scene_def_zone_fight_event";
        /// <summary>
        /// This value equals the anserCitizen of citizens_100 below. Changing only one of the two
        /// strings breaks that match.
        /// </summary>
        public string citizensFromHorde = "citizens_100";

        public float maxDistance = 0.9f;
        public float minIncydentDistance = 1.2f;
        public float randomMaxDistance = 0.5f;

        public float howfastFirefighterRepairMultiplayer = 0.017f;

        /// <summary>
        /// Incident counts climb slowly, from 3 to 6, while infected counts climb steeply, from 20
        /// to 3000. howmany_50 and howmany_100 both have 3 incidents and differ only in infected:
        /// 20 against 30.
        /// </summary>
        public IncidentEventZoneDef howmany_50 = new IncidentEventZoneDef() { howManyIncidents = 3, howManyInfected = 20 };
        public IncidentEventZoneDef howmany_100 = new IncidentEventZoneDef() { howManyIncidents = 3, howManyInfected = 30 };
        public IncidentEventZoneDef howmany_300 = new IncidentEventZoneDef() { howManyIncidents = 4, howManyInfected = 75 };
        public IncidentEventZoneDef howmany_500 = new IncidentEventZoneDef() { howManyIncidents = 4, howManyInfected = 125 };
        public IncidentEventZoneDef howmany_1000 = new IncidentEventZoneDef() { howManyIncidents = 5, howManyInfected = 200 };
        public IncidentEventZoneDef howmany_5000 = new IncidentEventZoneDef() { howManyIncidents = 5, howManyInfected = 1000 };
        public IncidentEventZoneDef howmany_tomany = new IncidentEventZoneDef() { howManyIncidents = 6, howManyInfected = 3000 };

        /// <summary>
        /// Each entry's anserCitizen repeats its own field name. Its reputation values are
        /// symmetric: citizens_50 gives -20 on failure and +20 on success, and each step adds 10 in
        /// both directions up to ±100 at citizens_10000.
        /// </summary>
        public CitizenEventZoneDef citizens_50 = new CitizenEventZoneDef() { anserCitizen = "citizens_50", reputationFail = -20, reputationSucess = 20 };
        public CitizenEventZoneDef citizens_100 = new CitizenEventZoneDef() { anserCitizen = "citizens_100", reputationFail = -30, reputationSucess = 30 };
        public CitizenEventZoneDef citizens_200 = new CitizenEventZoneDef() { anserCitizen = "citizens_200", reputationFail = -40, reputationSucess = 40 };
        public CitizenEventZoneDef citizens_300 = new CitizenEventZoneDef() { anserCitizen = "citizens_300", reputationFail = -50, reputationSucess = 50 };
        public CitizenEventZoneDef citizens_500 = new CitizenEventZoneDef() { anserCitizen = "citizens_500", reputationFail = -60, reputationSucess = 60 };
        public CitizenEventZoneDef citizens_1000 = new CitizenEventZoneDef() { anserCitizen = "citizens_1000", reputationFail = -70, reputationSucess = 70 };
        public CitizenEventZoneDef citizens_2000 = new CitizenEventZoneDef() { anserCitizen = "citizens_2000", reputationFail = -80, reputationSucess = 80 };
        public CitizenEventZoneDef citizens_5000 = new CitizenEventZoneDef() { anserCitizen = "citizens_5000", reputationFail = -90, reputationSucess = 90 };
        public CitizenEventZoneDef citizens_10000 = new CitizenEventZoneDef() { anserCitizen = "citizens_10000", reputationFail = -100, reputationSucess = 100 };
        
    }
}
