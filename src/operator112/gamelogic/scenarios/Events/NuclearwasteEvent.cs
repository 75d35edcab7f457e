/*
 * Spawns one configured incident and waits for it to exist. While it is live, it keeps spawning
 * incidents from the event's list at a configured delay. It stops the scenario event once that
 * incident's response object becomes null. It places no operator calls.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.templates;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    public class NuclearwasteEvent : ScenarioEvent
    {
        private CoroutineResponse<Incident> chemicalsIncident;
        private string cistenrIncidentId = Singleton<Config>.instance.devConfig.eventConfig.nuclearwasteEventConfig.incidentId;
        
        public NuclearwasteEvent(string eventId, string callId = null) :
            base(eventId, callId)
        {
        }

        public override void StartEvent()
        {
            // C# evaluates arguments left to right, so the out assignment in the first action sets
            // chemicalsIncident before the later actions receive it, and all of them see that same
            // response object.
            EnqueueEvents(
                new SpawnSingleIncidentEventAction(cistenrIncidentId,
                    out chemicalsIncident),
                new WaitForResponseObjectEventAction<Incident>(ref chemicalsIncident),
                new KeepSpawningIncidentsEventAction(incidentsToSpawnList[eventId],
                    ref chemicalsIncident, 
                    Singleton<Config>.instance.devConfig.eventConfig.nuclearwasteEventConfig.delayBetweenIncidents
                ),
                new StopScenarioEvent(this, new WaitWhile(() => chemicalsIncident.responseObject != null))
            );
        }

        public override bool CheckPrerequisites()
        {
            if (!GameManager.instance.IncidentsGenerator.CanSpawnIncident(cistenrIncidentId))
            {
                return false;
            }
            
            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            return 0;
        }
    }
}
