/*
 * Holds default settings for the arrival unit event: an optional scheduled call with its start
 * delay, the call id, a send time and two penalties.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class ArrivalEventEventConfig
    {
        public bool useCallScheduling;

        public float delayBeforeCallStarts = 0f;

        public string callId = "c_op_arrival_unit";

        public float timeToSendUnit = 1250f;

        public float basePenalty = -10f;
        public float squadPenalty = -11f;
    }
}
