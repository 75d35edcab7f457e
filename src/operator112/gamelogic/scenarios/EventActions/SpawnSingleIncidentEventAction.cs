/*
 * Spawns one incident by id, either offset from another incident's position, at a given position,
 * or at a place the incident spawner chooses. It writes the result into a CoroutineResponse, which
 * the first constructor hands out through its out parameter. Other actions can hold that response
 * and read responseObject once the spawn coroutine has filled it. Optionally, the incident is
 * auto-solved when the game manager raises DutyTimeElapsed.
 */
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
    public class SpawnSingleIncidentEventAction : IEventAction, ICallSource
    {
        private readonly string incidentId;
        private CoroutineResponse<Incident> outResponse;
        private CoroutineResponse<Incident> incidetToSpawnAt;
        private float distanceFromIncidentToSpawn;
        private Vector3? position;
        private District _district;

        /// <summary>
        /// The out response is the same object that Execute later fills, so it stays empty until
        /// the spawn completes.
        /// </summary>
        public SpawnSingleIncidentEventAction(string incidentId, out CoroutineResponse<Incident> response,
            CoroutineResponse<Incident> incidentToSpawnAt = null, Vector3? position = null, District district = null, object delayBeforeExecution = null, bool isDeletedAfterTimeEclipsed = false, float distanceFromIncidentToSpawn = 1f)
        {
            this.incidentId = incidentId;
            DelayBeforeExecution = delayBeforeExecution;
            this.outResponse = new CoroutineResponse<Incident>();
            response = this.outResponse;
            this.position = position;
            this.incidetToSpawnAt = incidentToSpawnAt;
            this.distanceFromIncidentToSpawn = distanceFromIncidentToSpawn;
            _district = district;
            InitDeleteAfterTimeEclipsed(isDeletedAfterTimeEclipsed);
        }
        
        public SpawnSingleIncidentEventAction(string incidentId, Vector3? position = null, object delayBeforeExecution = null, bool isDeletedAfterTimeEclipsed = false)
        {
            this.incidentId = incidentId;
            DelayBeforeExecution = delayBeforeExecution;
            // A response is still created here, though it is not handed out, so SolveThisIncident
            // has something to check.
            this.outResponse = new CoroutineResponse<Incident>();
            this.position = position;
            InitDeleteAfterTimeEclipsed(isDeletedAfterTimeEclipsed);
        }

        private void InitDeleteAfterTimeEclipsed(bool isDeletedAfterTimeEclipsed)
        {
            // Subscribing happens at construction, not at Execute. If the event fires before the
            // spawn, SolveThisIncident finds no incident and just unsubscribes.
            if (isDeletedAfterTimeEclipsed)
            {
                GameManager.instance.DutyTimeElapsed += SolveThisIncident;
            }
        }

        private void SolveThisIncident()
        {
            if (outResponse.responseObject != null)
            {
                outResponse.responseObject.AutoSolve(ForceFinishType.SOLVE_ALL);
            }

            // The handler removes itself, so it runs at most once per action.
            GameManager.instance.DutyTimeElapsed -= SolveThisIncident;
        }

        public Coroutine ActionCoroutine { get; set; }
        public object DelayBeforeExecution { get; set; }
        public bool WaitForFinish
        {
            get { return false; }
        }

        public void Execute()
        {
            // An empty or null id makes Execute a no-op and leaves ActionCoroutine unchanged.
            if (string.IsNullOrEmpty(incidentId))
            {
                return;
            }
            
            // The other incident is checked when Execute runs. If it has not spawned yet, the
            // stored position or the spawner's own choice is used instead.
            if (incidetToSpawnAt != null && incidetToSpawnAt.responseObject != null)
            {
                // This offsets from the other incident's position by the given distance in a random
                // horizontal direction.
                Vector2 offset = Random.insideUnitCircle.normalized * distanceFromIncidentToSpawn;
                // With distanceFromIncidentToSpawn 1, the new incident lands 1 unit away on the XZ
                // plane, at the same height as the other incident's first scene.
                position = incidetToSpawnAt.responseObject.scenes[0].transform.position + new Vector3(offset.x, 0f, offset.y);
            }

            // Vector3.zero counts as no position, so an exact origin goes to SpawnIncident instead
            // of SpawnIncidentAt.
            if (position != null && position.Value != Vector3.zero)
            {
                ActionCoroutine = CoroutineRunner.instance.StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncidentAt(incidentId, position.Value, outResponse));
            }
            else
            {
                ActionCoroutine = CoroutineRunner.instance.StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncident(incidentId, outResponse));
            }
        }

        public void UnhookStaticEvent()
        {
        }

        public int GetCallCount()
        {
            return 0;
        }
    }
}
