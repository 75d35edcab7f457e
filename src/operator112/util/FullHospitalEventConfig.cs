/*
 * Defaults for the full hospital event: its call id, a close chance of 0.45 and a distance
 * threshold of 1.3.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class FullHospitalEventConfig
    {
        public string callId = "c_op_hospital_closed";
        public float chanceFullHospitalEventClose = 0.45f;
        public float xCloseHospitalifDistanceLess = 1.3f;
    }
}
