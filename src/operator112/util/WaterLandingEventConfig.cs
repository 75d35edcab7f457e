/*
 * Defaults for the water landing event, plus EventSpawnIncidentsConfig, the spawn list type that
 * the sinking ship config also uses. The plane distance is picked by three when levels, and three
 * size-keyed spawn lists pair incident ids with a spawn delay.
 */
using System;
using System.Collections.Generic;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class WaterLandingEventConfig
    {
        public bool useCallScheduling;

        public string waterLandingCallId = "c_op_water_landing";

        /// <summary>
        /// The when levels 1 to 3 give distances of 16, 28 and 85.
        /// </summary>
        public float planeDistanceForWhen1 = 16;
        public float planeDistanceForWhen2 = 28f;
        public float planeDistanceForWhen3 = 85f;

        public float planeSpeed = 0.1f;

        /// <summary>
        /// The lists hold 3, 5 and 7 ids with delays of 21, 18 and 15. howBig3 repeats
        /// rep_water_landing_b_4 and rep_water_landing_b_2, and a List keeps the repeats.
        /// </summary>
        public EventSpawnIncidentsConfig howBig1Incidents = new EventSpawnIncidentsConfig() { incidents = new List<string>() { "rep_water_landing_a_1", "rep_water_landing_a_2", "rep_water_landing_a_3" }, delayBetweenSpawns = 21};
        public EventSpawnIncidentsConfig howBig2Incidents = new EventSpawnIncidentsConfig() { incidents = new List<string>() { "rep_water_landing_b_1", "rep_water_landing_b_2", "rep_water_landing_a_3", "rep_water_landing_b_3", "rep_water_landing_b_4" }, delayBetweenSpawns = 18};
        public EventSpawnIncidentsConfig howBig3Incidents = new EventSpawnIncidentsConfig() { incidents = new List<string>() { "rep_water_landing_b_1", "rep_water_landing_b_2", "rep_water_landing_a_3", "rep_water_landing_b_3", "rep_water_landing_b_4", "rep_water_landing_b_4", "rep_water_landing_b_2" }, delayBetweenSpawns = 15};
    }

    [Serializable]
    public class EventSpawnIncidentsConfig
    {
        /// <summary>
        /// This field has no initializer, so it is null unless the creating code sets it, as each
        /// preset in these configs does.
        /// </summary>
        public List<string> incidents;
        public float distanceFromEvent = 3f;
        /// <summary>
        /// The delay is an int, so delays are whole numbers; 10 applies when an initializer leaves
        /// this field out.
        /// </summary>
        public int delayBetweenSpawns = 10;
    }
}
