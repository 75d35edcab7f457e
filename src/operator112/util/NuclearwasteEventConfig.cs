/*
 * Defaults for the nuclear waste event: an incident id and a delay of 100 between incidents.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class NuclearwasteEventConfig
    {
        public string incidentId = "rep_nuclearewaste";
        public float delayBetweenIncidents = 100f;
    }
}
