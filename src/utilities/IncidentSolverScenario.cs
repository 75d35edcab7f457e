/*
 * Plain data holder pairing an incident id with its squad strings.
 */
using UnityEngine;

namespace com.drarezo.utilities {
    public class IncidentSolverScenario {
        public string incidentId;
        public string[] squads;
    }
}
