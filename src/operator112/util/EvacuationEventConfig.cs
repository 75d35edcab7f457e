/*
 * Defaults for the evacuation event: optional call scheduling with a start delay, a call id, work
 * amounts for the evacuation and for two kinds of bomb, and a nested campaign section.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class EvacuationEventConfig
    {
        public float delayBeforeStart = 0f;

        public bool useCallScheduling;

        public string callId = "c_op_evac";

        public int evacuationTechWorkAmount = 20;

        /// <summary>
        /// The professional bomb work amount, 400, is twice the homemade amount, 200.
        /// </summary>
        public int bombTechWorkAmountProffesional = 400;

        public int bombTechWorkAmountHomemade = 200;

        public EvacuationCampaingEventConfig EvacuationCampaingEventConfig = new EvacuationCampaingEventConfig();
    }

    [Serializable]
    public class EvacuationCampaingEventConfig
    {
        public bool isTestingEnable = false;
    }
}
