/*
 * Defaults for the sinking ship event: scheduling, an id, and three sized spawn lists built on
 * EventSpawnIncidentsConfig.
 */
using System;
using System.Collections.Generic;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class SinkingShipEventConfig
    {
        public bool useCallScheduling;
        public string sinknigShipEventId = "c_op_water_sinkingship";

        /// <summary>
        /// The lists grow from 5 to 6 to 8 entries while the spawn delay falls from 21 to 18 to 15.
        /// howBig3 lists rep_sinkingship2 twice, and a List keeps both copies. distanceFromEvent is
        /// not set here, so each preset keeps that type's default of 3.
        /// </summary>
        public EventSpawnIncidentsConfig howBig1Incidents = new EventSpawnIncidentsConfig() { incidents = new List<string>() { "rep_water_landing_a_3", "rep_water_landing_b_1", "rep_water_landing_b_2", "rep_water_landing_b_4", "rep_sinkingship1" }, delayBetweenSpawns = 21 };
        public EventSpawnIncidentsConfig howBig2Incidents = new EventSpawnIncidentsConfig() { incidents = new List<string>() { "rep_water_landing_a_3", "rep_water_landing_b_1", "rep_water_landing_b_2", "rep_water_landing_b_4", "rep_sinkingship2", "rep_sinkingship_blocked" }, delayBetweenSpawns = 18 };
        public EventSpawnIncidentsConfig howBig3Incidents = new EventSpawnIncidentsConfig() { incidents = new List<string>() { "rep_water_landing_a_3", "rep_water_landing_b_1", "rep_water_landing_b_2", "rep_water_landing_b_4", "rep_sinkingship2", "rep_sinkingship2", "rep_sinkingship_blocked", "rep_sinkingship_blocked" }, delayBetweenSpawns = 15 };
    }
}
