/*
 * Defaults for the VIP event: scheduling, an opinion debug switch, a call id, route length, start
 * and moving delays, the number of incidents on the path, normal and slowed speeds, a decrease in
 * time between points, demonstrator incident ids, a slow-down distance, two pre-answer ids, and a
 * campaign testing section.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class VipEventConfig
    {
        public bool useCallScheduling = false;
        public bool debugOpinionEffect = false;

        public string callId = "c_op_vip";
        public float delayBeforeStart = 430f;

        public float distanceFromStartPositionToEndPosition = 17f;
        public float delayBeforeVipIncidentStartMoving = 600f;

        public int amountOfIncidentToSpawnOnPath = 5;

        /// <summary>
        /// The slowed speed of 10 is one thirteenth of the normal speed of 130.
        /// </summary>
        public float vipSpeed = 130f;
        public float vipSlowedSpeed = 10f;
        public float timeBetweenPointsDecrease = 25f;

        public string demonsProtestIncidentId = "rep_vip_protest";
        public string demonsRiotIncidentId = "rep_vip_riot";

        public float distanceToSlowDown = 0.6f;

        public CampaignVipConfig campaignVipConfig = new CampaignVipConfig();

        public string preVipDang = "dang_none";
        public string preVipDemons = "demons_none";
    }

    [Serializable]
    public class CampaignVipConfig
    {
        public bool isTestingEnable = false;
        public int timeToStartNextVipCall = 400;
        public string cityNameForTest = "Warsaw";
        /// <summary>
        /// The campaign start delay, 200, is a separate value from the main delayBeforeStart, 430.
        /// </summary>
        public float delayBeforeStart = 200f;

    }
}
