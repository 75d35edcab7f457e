/*
 * Defaults for the protest event: scheduling and a delay, a call id, route length and speed, three
 * size-keyed tables, a squad check interval, a base spawn chance, and a campaign section with a
 * second call id. Each table gives a many_small, a many_medium and a many_large value.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class ProtestEventConfig
    {
        public bool useScheduling = false;
        /// <summary>
        /// This field has no initializer, so it starts at 0.
        /// </summary>
        public float delayBeforeExecution;

        public string callId = "c_op_riot_protests";
        public float distanceFromStartPositionToEndPosition = 10f;
        public float protestSpeed = 0.03f;

        /// <summary>
        /// Across the tables, larger sizes have shorter delays (130, 90, 65), wider spread (2, 4,
        /// 6) and lower police influence (0.6, 0.4, 0.35).
        /// </summary>
        public ProtestEventDelayBetweenIncidentsConfig protestEventDelayBetweenIncidentsConfig = new ProtestEventDelayBetweenIncidentsConfig();
        public ProtestEventMaxDistanceFromMainIncidentConfig protestEventMaxDistanceFromMainIncidentConfig = new ProtestEventMaxDistanceFromMainIncidentConfig();
        public ProtestEventPoliceInfluenceConfig protestEventPoliceInfluenceConfig = new ProtestEventPoliceInfluenceConfig();

        public float checkSquadInterval = 35f;
        public float baseChanceToSpawnIncident = 0.2f;
        public ProtestCampaignEventConfig protestCampaignEventConfig = new ProtestCampaignEventConfig();
    }

    [Serializable]
    public class ProtestCampaignEventConfig
    {
        public bool isTestingEnable = false;
        public string secondCallId = "c_op_riot_protests_2";
    }

    [Serializable]
    public class ProtestEventPoliceInfluenceConfig
    {
        public float many_small = 0.6f;
        public float many_medium = 0.4f;
        public float many_large = 0.35f;
    }

    [Serializable]
    public class ProtestEventDelayBetweenIncidentsConfig
    {
        public float many_small = 130f;
        public float many_medium = 90f;
        public float many_large = 65f;
    }
    [Serializable]
    public class ProtestEventMaxDistanceFromMainIncidentConfig
    {
        public float many_small = 2f;
        public float many_medium = 4f;
        public float many_large = 6f;
    }
}
