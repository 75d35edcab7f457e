/*
 * Defaults for the tornado event: scheduling, a call id, movement speed, a start delay of 333, and
 * three nested tables. One gives the main-incident delay by when level; the other two give
 * incident spacing and spawn radius by size.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class TornadoEventConfig 
    {
        public bool useCallScheduling;
        public string callId = "c_op_tornado";


        public float tornadoSpeed = 0.1f;
        public TornadoEventDelayBeforeMainIncidentSpawnConfig delayBeforeMainIncidentSpawnConfig = new TornadoEventDelayBeforeMainIncidentSpawnConfig();
        public TornadoEventDelayBetweenIncidentsConfig delayBetweenIncidentsConfig = new TornadoEventDelayBetweenIncidentsConfig();
        public TornadoEventIncidentSpawnMaxDistanceConfig IncidentSpawnMaxDistanceConfig = new TornadoEventIncidentSpawnMaxDistanceConfig();


        public float delayBeforeEventStart = 333f;
    }

    [Serializable]
    public class TornadoEventDelayBeforeMainIncidentSpawnConfig
    {
        /// <summary>
        /// This field has no initializer, so when_1 is 0, followed by 220 and 380.
        /// </summary>
        public float when_1;
        public float when_2 = 220f;
        public float when_3 = 380f;
    }

    [Serializable]
    public class TornadoEventDelayBetweenIncidentsConfig
    {
        /// <summary>
        /// Larger tornadoes have shorter delays between incidents, 50, 40 and 30, and the next
        /// table widens the spawn radius, 2, 3 and 6.
        /// </summary>
        public float size_small = 50f;
        public float size_medium = 40f;
        public float size_large = 30f;
    }

    [Serializable]
    public class TornadoEventIncidentSpawnMaxDistanceConfig
    {
        public float size_small = 2f;
        public float size_medium = 3f;
        public float size_large = 6f;
    }
}
