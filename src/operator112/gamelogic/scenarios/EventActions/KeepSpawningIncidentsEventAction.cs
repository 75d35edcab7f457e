/*
 * Repeatedly spawns incidents from a weighted set of types near an anchor scene until told to
 * stop. Execute starts a coroutine that resolves the anchor transform, waits a jittered delay,
 * then on each round raises OnTryToSpawnIncident and rolls against chanceToSpawn. A successful
 * roll picks a random nearby point and finds a matching point of interest in that point's
 * district, then spawns the incident there. A failed roll can add opinion to the event incident
 * instead. StopSpawningIncidents ends the loop at its next check.
 */
using System;
using System.Collections;
using System.Linq;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class KeepSpawningIncidentsEventAction : IEventAction, ICallSource
    {
        /// <summary>
        /// Public, and read fresh on every round, so an OnTryToSpawnIncident handler can change it
        /// before that round's roll.
        /// </summary>
        public float chanceToSpawn;
        
        /// <summary>
        /// Cleared by StopSpawningIncidents and tested only at the top of the loop, so a wait
        /// already in progress still runs out before the loop ends.
        /// </summary>
        private bool active = true;

        private float delayBetweenIncidents;

        private Transform eventTransform;

        private WeightedSet<IncidentType> incidentToSpawn;

        private float maxDistanceToSpawnIncident;

        private bool useCallScene;

        private int opinionAmountForStoppedIncident;

        public KeepSpawningIncidentsEventAction(WeightedSet<IncidentType> incidentToSpawn,
            ref CoroutineResponse<Incident> eventIncident, float delayBetweenIncidents, float chanceToSpawn = 1f,
            object delayBeforeExecution = null, float maxDistanceToSpawnIncident = 1f, bool useCallScene = false, int opinionAmountForStoppedIncident = 0)
        {
            this.incidentToSpawn = incidentToSpawn;
            this.delayBetweenIncidents = delayBetweenIncidents;
            // The ref parameter is only read here. The field keeps the same response object, so a
            // responseObject filled in later is seen, but reassigning the caller's variable
            // afterwards is not.
            this.eventIncident = eventIncident;
            this.chanceToSpawn = chanceToSpawn;
            this.maxDistanceToSpawnIncident = maxDistanceToSpawnIncident;
            this.DelayBeforeExecution = delayBeforeExecution;
            this.useCallScene = useCallScene;
            this.opinionAmountForStoppedIncident = opinionAmountForStoppedIncident;
        }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        public bool WaitForFinish => false;

        private CoroutineResponse<Incident> eventIncident;

        public event Action<KeepSpawningIncidentsEventAction> OnTryToSpawnIncident;

        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(SpawnIncidentsCoroutine());
        }

        public void UnhookStaticEvent()
        {

        }

        private IEnumerator SpawnIncidentsCoroutine()
        {
            // The anchor is the event incident's first scene when one was given. Otherwise it is
            // the first scene of the incident in the current call conversation when useCallScene
            // is set. Otherwise it is null, which ends the coroutine below.
            var transform = eventIncident == null ? (useCallScene == false ? null : GameManager.instance.incidentInfo.CallWindow.currentConversationScene.incident.scenes[0].transform) : eventIncident.responseObject.scenes[0].transform;
            if (transform == null)
            {
                Debug.Log("No transform provided for KeepSpawningIncidentsEventAction");
                yield break;
            }

            if (incidentToSpawn.Count == 0)
            {
                Debug.Log("No incident to spawn");
                yield break;
            }

            // Draws a uniform delay around delayBetweenIncidents. For example, a deviation of 0.2
            // and a delay of 60 give a gameplay-time wait between 48 and 72.
            yield return Utils.WaitByGameplayTime(Random.Range((1 - Config.instance.devConfig.incidents.timeToIncidentDeviation) * delayBetweenIncidents, (1 + Config.instance.devConfig.incidents.timeToIncidentDeviation) * delayBetweenIncidents));

            while (active)
            {
                // Raised before the roll on every round, with this instance, whether or not an
                // incident spawns.
                OnTryToSpawnIncident?.Invoke(this);
                // With chanceToSpawn 0.3, a roll of 0.25 spawns and a roll of 0.5 takes the
                // opinion branch.
                if (Random.Range(0.0f, 1.0f) < chanceToSpawn)
                {
                    var position = IncidentLocation.RandomPositionNear(transform.position, maxDistanceToSpawnIncident).Value;
                    var district = GameManager.instance.CityArea.GetDistrictForPoint(new Vector2(position.x, position.z));
                    // A point outside every district skips the round entirely, with no spawn and
                    // no opinion change.
                    if (district != null)
                    {
                        CoroutineResponse<Vector3?> poiPosition = new CoroutineResponse<Vector3?>();
                        IncidentType incidentType = default(IncidentType);
                        // Repeats with a newly drawn random type each time until the search fills
                        // poiPosition, so the type that is finally spawned is the one whose POI
                        // was found.
                        while (!poiPosition.responseObject.HasValue)
                        {
                            incidentType = incidentToSpawn.RandomElement();

                            // Uses the first required POI type other than ROAD. It falls back to
                            // ROAD only when every required type is ROAD or the list is empty.
                            var poiType = incidentType.GetPOIRequired()
                                                      .Count(p => p != PoiType.ROAD) < 1
                                ? PoiType.ROAD
                                : incidentType.GetPOIRequired()
                                              .FirstOrDefault(p => p != PoiType.ROAD);
                            yield return district.GetClosestPoiOfType(poiType, position, poiPosition,
                                SearchType.BY_ROADS_AND_DISTANCE, GameManager.instance.incidentList);
                        }

                        // Spawns the same type the POI was searched for.
                        yield return GameManager.instance.IncidentSpawner.SpawnIncidentAt(incidentType.id, poiPosition.responseObject.Value, new CoroutineResponse<Incident>());
                    }
                }
                else
                {
                    // A failed roll adds opinion to the event incident's first scene, when an event
                    // incident was given.
                    if (eventIncident != null)
                        eventIncident.responseObject.scenes[0].IncidentScene.additionalOpinion += opinionAmountForStoppedIncident;
                }
                // Uses the same jitter as the first wait, drawn again for every round.
                yield return Utils.WaitByGameplayTime(Random.Range((1 - Config.instance.devConfig.incidents.timeToIncidentDeviation) * delayBetweenIncidents, (1 + Config.instance.devConfig.incidents.timeToIncidentDeviation) * delayBetweenIncidents));
            }
        }

        /// <summary>
        /// Only clears the flag. The coroutine keeps running until its current wait ends and the
        /// loop condition is checked again.
        /// </summary>
        public void StopSpawningIncidents()
        {
            active = false;
        }
        
        public int GetCallCount()
        {
            return 0;
        }
    }
}
