/*
 * Defaults for the concert event: incident and sound ids, timing for incidents and squad checks,
 * per-service influence weights, an opinion value and a spawn radius.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class ConcertEventConfig
    {
        public float delayBetweenIncidents = 125f;
        public string concertIncidentId = "rep_concert";
        public string concertSoundId = "concert";
        public float checkSquadInterval = 45f;
        /// <summary>
        /// Police 0.35, medical 0.22 and fire 0.2 are separate values that sum to 0.77, not to 1.
        /// </summary>
        public float policeUnitInfluence = 0.35f;
        public float medicalUnitsInfluence = 0.22f;
        public float fireUnitsInfluence = 0.2f;
        public int opinionForStoppedIncident = 2; 
        public float maxDistanceToSpawnIncident = 6f;
    }
}
