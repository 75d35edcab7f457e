/*
 * Defaults for the train crash event: scheduling, a call id, ids for person-hit and car-hit
 * incidents, and, for derailment and other-train incidents, an id, a count range and a spread
 * distance.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class TrainCrashEventConfig
    {
        public bool useCallScheduling = false;

        public string callId = "c_op_railroad";

        public string personhitIncidentId = "rep_train_personhit";
        public string personhit2IncidnetId = "rep_train_personhit2";
        public string carhitIncidentId = "rep_train_carhit";

        public string derailmentIncidnentId = "rep_train_derailment";
        /// <summary>
        /// The derailment min and max are both 2, so its count is fixed. The other-train count
        /// spans 2 to 3.
        /// </summary>
        public int derailmentMinIncidentAmount = 2;
        public int derailmentMaxIncidentAmount = 2;
        public float derailmentIncidentsDistanceFromMainIncident = 0.1f;

        public string othertrainIncidnetId = "rep_train_othertrain";
        public int othertrainMinIncidentAmount = 2;
        public int othertrainMaxIncidentAmount = 3;
        public float othertrainIncidentsDistanceFromMainIncident = 0.1f;
    }
}
