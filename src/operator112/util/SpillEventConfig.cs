/*
 * Defaults for the spill event: scheduling, incident and call ids, and two nested tables that give
 * injured counts and road block amounts by size.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class SpillEventConfig
    {
        public bool useCallScheduling;
        public string incidentID = "rep_spill";
        public string callId = "c_op_spill";
        public SpillEventAmountOfInjuredConfig AmountOfInjuredConfig = new SpillEventAmountOfInjuredConfig();
        public SpillEventRoadBlockAmountConfig RoadBlockAmountConfig = new SpillEventRoadBlockAmountConfig();
    }

    [Serializable]
    public class SpillEventAmountOfInjuredConfig
    {
        /// <summary>
        /// This field has no initializer, so the small case has 0 injured. The medium case is fixed
        /// at 1 because its min equals its max, and the big case spans 2 to 4.
        /// </summary>
        public int injured_small ;
        public int injured_medium_min = 1;
        public int injured_medium_max = 1;
        public int injured_big_min = 2;
        public int injured_big_max = 4;
    }

    [Serializable]
    public class SpillEventRoadBlockAmountConfig
    {
        /// <summary>
        /// traffic_none starts at 0, and the other two levels are 0.5 and 1.
        /// </summary>
        public float traffic_none;
        public float traffic_diffy = 0.5f;
        public float traffic_blocked= 1f;
    }
}
