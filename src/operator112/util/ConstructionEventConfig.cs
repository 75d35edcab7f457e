/*
 * Defaults for the construction event: optional call scheduling with a start delay and call id,
 * the spacing of electricity incidents, a traffic size, and the step and interval of each water
 * increase.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class ConstructionEventConfig
    {
        public float delayBeforeStart = 0f;

        public bool useCallScheduling;

        public string callId = "c_op_constr";

        public float delayBetweenElectricityIncidents = 130;

        public float trafficSize = 1f;

        public float amountOfWaterIncrease = 10f;

        public float timeBetweenEachWaterIncrease = 20f;
    }
}
