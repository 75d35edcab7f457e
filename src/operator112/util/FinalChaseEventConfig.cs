/*
 * Defaults for the final chase event: a testing switch, a call id, the injured person id and a
 * start delay of 350.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class FinalChaseEventConfig
    {
        public bool isTestingEnable = false;
        public string callId = "c_op_final_chase";
        public string presidentId = "injured_president";
        public float delayBeforeStart = 350f;
    }
}
