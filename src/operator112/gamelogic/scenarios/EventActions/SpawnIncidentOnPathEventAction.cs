/*
 * Places incidents along the route of a moving incident and can react as the mover comes near and
 * reaches each one. PlaceIncidentOnPath waits until the moving incident's first scene runs a
 * MapMoveTask with a non-empty path. It then spreads spawns over evenly stepped path indices and
 * opens newIncidentCanBeAdded, so AddIncidentToPath can insert more between occupied indices.
 * Every spawn goes through SpawnSingleIncidentOnPath, which records the index and the incident
 * and, when callbacks exist, runs CheckIfIncidentReached either in parallel or inline.
 * SolveAllIncidentsOnPath auto-solves everything placed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.gamelogic.incidents;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;
using UnityEngine.Experimental.UIElements;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class SpawnIncidentOnPathEventAction : IEventAction, ICallSource
    {
        
        /// <summary>
        /// True exactly when a reached callback was passed; this also turns on watching in
        /// SpawnSingleIncidentOnPath.
        /// </summary>
        private readonly bool failIncidentsWhenMainIncidentReachIt;
        private readonly Incident.IncidentDelegate OnIncidentOnPathFaild;
        private readonly Incident.IncidentDelegate onIncidentCloseToOtherIncidents;
        private readonly int amountOfIncidentToSpawn = 10;
        private List<Incident> _incidentsOnPath = new List<Incident>();
        private readonly bool spawnAllIncidentAtStart;
        private readonly float distanceToReachIncident;
        /// <summary>
        /// Path indices are kept in placement order, not sorted, and AddIncidentToPath reads
        /// neighbours in this order.
        /// </summary>
        private List<int> occupiedIndexsOnPath = new List<int>();
        private CoroutineResponse<Incident> incidentWithPath;
        private WeightedSet<IncidentType> incidentToSpawn;
        private MapMoveTask mapMoveTask;
        private bool newIncidentCanBeAdded;
        private int minIndexDifferentBetweenIncidents;

        public SpawnIncidentOnPathEventAction(CoroutineResponse<Incident> incidentWithPath,
            WeightedSet<IncidentType> incidentToSpawn,
            int amountOfIncidentToSpawn, int minIndexDifferentBetweenIncidents,
            Incident.IncidentDelegate onIncidentReached = null, bool spawnAllIncidentAtStart = false,
            Incident.IncidentDelegate onIncidentCloseToOtherIncidents = null,
            float distanceToReachIncident = 0.1f, bool waitForFinish = false, object delayBeforeExecution = null)
        {
            this.incidentWithPath = incidentWithPath;
            this.incidentToSpawn = incidentToSpawn;
            this.amountOfIncidentToSpawn = amountOfIncidentToSpawn;
            this.OnIncidentOnPathFaild = onIncidentReached;
            this.failIncidentsWhenMainIncidentReachIt = onIncidentReached != null;
            this.onIncidentCloseToOtherIncidents = onIncidentCloseToOtherIncidents;
            this.spawnAllIncidentAtStart = spawnAllIncidentAtStart;
            this.distanceToReachIncident = distanceToReachIncident;
            this.minIndexDifferentBetweenIncidents = minIndexDifferentBetweenIncidents;
            this.WaitForFinish = waitForFinish;
            this.DelayBeforeExecution = delayBeforeExecution;
        }

        public int GetCallCount()
        {
            return 0;
        }

        public Coroutine ActionCoroutine { get; set; }
        public object DelayBeforeExecution { get; set; }
        public bool WaitForFinish { get; private set; }

        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(PlaceIncidentOnPath());
        }

        public void UnhookStaticEvent()
        {
        }

        private IEnumerator PlaceIncidentOnPath()
        {
            int counter = 0;
            // The wait is counted in frames. After 101 frames without an incident that has scenes,
            // the reached callback gets the possibly null response and the coroutine stops,
            // leaving newIncidentCanBeAdded false.
            while (incidentWithPath.responseObject == null || incidentWithPath.responseObject.scenes.IsNullOrEmpty())
            {
                Debug.LogError("Waiting for incident or scene");
                yield return null;
                counter++;
                if (counter > 100)
                {
                    if (OnIncidentOnPathFaild!= null)
                    {
                        OnIncidentOnPathFaild(incidentWithPath.responseObject);
                    }
                    yield break;
                }
            }
            
            yield return new WaitUntil((() => incidentWithPath.responseObject.scenes[0].sceneMovement.GetTaskExecuter().CurrentTask != null));

            // The mover's task is read only after its executer has one. It is then taken as a
            // MapMoveTask, so any other task type gives null here.
            mapMoveTask = incidentWithPath.responseObject.scenes[0].sceneMovement.GetTaskExecuter().CurrentTask as MapMoveTask;

            yield return new WaitUntil((() => mapMoveTask.Move != null));

            yield return new WaitUntil((() => mapMoveTask.Move.pathEnumerator.Count > 0));
            
            // The step is the path length divided by the wanted count, and at least 1. For 100
            // nodes and 10 incidents the step is 10, so spawns land at 10, 20, ... 90, nine in
            // all; index 0 is never used.
            int indexAmountToMove = Mathf.Max(1, mapMoveTask.Move.pathEnumerator.Count / amountOfIncidentToSpawn);
            for (int i = indexAmountToMove; i < mapMoveTask.Move.pathEnumerator.Count; i+=indexAmountToMove)
            {
                // When a full step would run past the end, the spawn moves back half a step. For
                // example, 25 nodes and 10 incidents give a step of 2 and twelve spawns, with the
                // last at 23 instead of 24.
                if (i+ indexAmountToMove > mapMoveTask.Move.pathEnumerator.Count)
                    yield return SpawnSingleIncidentOnPath(incidentToSpawn.RandomElement().id, i - indexAmountToMove/ 2);
                else
                    yield return SpawnSingleIncidentOnPath(incidentToSpawn.RandomElement().id, i);
                
            }

            // This is set only after every planned spawn, and any inline watch, has finished.
            newIncidentCanBeAdded = true;
        }

        public IEnumerator AddIncidentToPath(string incidentId)
        {
            yield return new WaitUntil((() => newIncidentCanBeAdded));
            // With fewer than 2 placed there is no gap between two, so the incident goes halfway
            // between the one placed (or the start) and the path end.
            if (occupiedIndexsOnPath.Count < 2)
            {
                int lastIndex = occupiedIndexsOnPath.Count == 0 ? 0 : occupiedIndexsOnPath[0];
                // For example, with 21 path nodes and none placed, the index is 0 + 20 / 2 = 10.
                // With one placed at 4, it is 4 + 16 / 2 = 12.
                yield return SpawnSingleIncidentOnPath(incidentId, lastIndex + (mapMoveTask.Move.pathEnumerator.Count - 1 - lastIndex) / 2);
                yield break;
            }
            // Unity's integer Range excludes the upper bound, so the pair is taken from the second
            // half of the list together with its next entry. For example, with [10, 20, 30, 40]
            // the pick is entry 2 and the new index is 30 + (40 - 30) / 2 = 35.
            int randomIndex = UnityEngine.Random.Range(occupiedIndexsOnPath.Count / 2, occupiedIndexsOnPath.Count - 1);
            int middleIndex = occupiedIndexsOnPath[randomIndex] + (occupiedIndexsOnPath[randomIndex+1]-occupiedIndexsOnPath[randomIndex])/2;
            yield return SpawnSingleIncidentOnPath(incidentId, middleIndex);
        }
        

        private IEnumerator SpawnSingleIncidentOnPath(string id, int indexToSpawnAt)
        {
                // The index is recorded before the spawn finishes. The response is stored even if
                // it stays null, and SolveAllIncidentsOnPath skips nulls.
                occupiedIndexsOnPath.Add(indexToSpawnAt);
                CoroutineResponse<Incident> incident = new CoroutineResponse<Incident>();
                yield return GameManager.instance.IncidentSpawner.SpawnIncidentAt(id, mapMoveTask.Move.pathEnumerator[indexToSpawnAt].Position, incident);
                _incidentsOnPath.Add(incident.responseObject);
                // Watching runs when there is a reached callback (the fail flag) or a close-by one.
                if (failIncidentsWhenMainIncidentReachIt || onIncidentCloseToOtherIncidents != null)
                {
                    if (spawnAllIncidentAtStart)
                    {
                        // In parallel mode the watch runs as a separate coroutine, so spawning
                        // continues at once and several watches can run together.
                        CoroutineRunner.instance.StartCoroutine(
                            CheckIfIncidentReached(incidentWithPath.responseObject, incident));
                    }
                    else
                    {
                        // Inline, the watch blocks the caller, so PlaceIncidentOnPath spawns the
                        // next incident only after the mover has reached this one.
                        yield return CheckIfIncidentReached(incidentWithPath.responseObject, incident);
                    }
                }
        }

        private IEnumerator CheckIfIncidentReached(Incident movingIncident,
            CoroutineResponse<Incident> staticIncident)
        {
            // The target position is captured once, so later movement of the placed incident's
            // scene is not followed.
            Vector3 endPosition = staticIncident.responseObject.scenes[0].gameObject.transform.position;
            // The threshold is compared with the squared distance, so 0.1 means about 0.32 world
            // units. The wait also ends if the mover is null or has no scenes, and the callbacks
            // then still fire.
            yield return new WaitWhile((() => movingIncident != null && 
                                              (!movingIncident.scenes.IsNullOrEmpty() && 
                                               ((endPosition - movingIncident.scenes[0].gameObject.transform.position).sqrMagnitude) > distanceToReachIncident)));

            if (staticIncident.responseObject != null && onIncidentCloseToOtherIncidents != null)
                onIncidentCloseToOtherIncidents(staticIncident.responseObject);
            
            // A second, fixed squared-distance threshold of 0.1 marks arrival, and only then is
            // the reached callback called.
            yield return new WaitWhile((() => movingIncident != null &&
                                              (!movingIncident.scenes.IsNullOrEmpty() && 
                                              (endPosition - movingIncident.scenes[0].gameObject.transform.position).sqrMagnitude > 0.1f)));

            if (staticIncident.responseObject != null && OnIncidentOnPathFaild!= null)
                OnIncidentOnPathFaild(staticIncident.responseObject);
        }

        public void SolveAllIncidentsOnPath()
        {
            foreach (Incident incident in _incidentsOnPath)
            {
                if (incident != null) 
                    incident.AutoSolve(ForceFinishType.SOLVE_ALL);
            }
        }
    }
}
