/*
 * Runs a concert incident that keeps spawning other incidents near it until it ends, with the
 * spawn chance cut by the squads on site. InitParams reads optional cell and call parameters, then
 * calls StartEvent, which queues the concert spawn, a wait for its response object, a concert
 * sound that lasts until the incident is gone, the repeating spawner, an optional call, and a stop
 * action that waits while the concert exists. The spawner raises OnTryToSpawnIncident, and
 * CheckSquads answers by recomputing its chance. Stopping ends the sound, plays a closing sound
 * and unhooks CheckSquads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    public class ConcertEvent : ScenarioEvent
    {
        private readonly float DELAY_BETWEEN_INCIDENTS = Singleton<util.Config>.instance.devConfig.eventConfig.concertEventConfig.delayBetweenIncidents;
        private string concertIncidentId = Singleton<util.Config>.instance.devConfig.eventConfig.concertEventConfig.concertIncidentId;

        private float checkInterval = Singleton<util.Config>.instance.devConfig.eventConfig.concertEventConfig.checkSquadInterval;
        private int opinionForStoppedIncident = Singleton<util.Config>.instance.devConfig.eventConfig.concertEventConfig.opinionForStoppedIncident;

        private float maxDistanceToSpawnIncident = Singleton<util.Config>.instance.devConfig.eventConfig.concertEventConfig.maxDistanceToSpawnIncident;

        /// <summary>
        /// Stays null when no usable cell param is given; the spawn action then receives null.
        /// </summary>
        private Vector3? position;
        private string call;
        /// <summary>
        /// Taken from the call param's x and waited out in gameplay time before the call starts.
        /// </summary>
        private float callDelay;

        private Transform transform;

        /// <summary>
        /// Filled by the spawn action through out and passed by ref to the later actions, so all of
        /// them see the same incident.
        /// </summary>
        private CoroutineResponse<Incident> concertIncident;

        /// <summary>
        /// Per-squad influence on the spawn chance; CheckSquads multiplies it by the count of
        /// squads of that type on site.
        /// </summary>
        private readonly Dictionary<ManagementObject.ObjectType, float> influence =
                new Dictionary<ManagementObject.ObjectType, float>
                {
                    { ManagementObject.ObjectType.POLICE, Singleton<util.Config>.instance.devConfig.eventConfig.concertEventConfig.policeUnitInfluence },
                    { ManagementObject.ObjectType.MEDICAL, Singleton<util.Config>.instance.devConfig.eventConfig.concertEventConfig.medicalUnitsInfluence },
                    { ManagementObject.ObjectType.FIRE, Singleton<util.Config>.instance.devConfig.eventConfig.concertEventConfig.fireUnitsInfluence },
                };

        private KeepSpawningIncidentsEventAction keepSpawningIncidentsEventAction;

        /// <summary>
        /// Makes the half-time sound play at most once.
        /// </summary>
        private bool halfTimeSoundPlayed = false;
        private PlaySoundEventAction concertSound;

        public ConcertEvent(string eventId, string callId = null)
            : base(eventId, callId)
        {
        }

        public override void StartEvent()
        {
            EnqueueEvent(new SpawnSingleIncidentEventAction(concertIncidentId, out concertIncident, null, position));
            EnqueueEvent(new WaitForResponseObjectEventAction<Incident>(ref concertIncident, null));

            // The sound's stop condition is the concert incident's response object becoming null.
            concertSound = new PlaySoundEventAction(Singleton<util.Config>.instance.devConfig.eventConfig.concertEventConfig.concertSoundId, new WaitUntil(() => concertIncident.responseObject == null));
            EnqueueEvent(concertSound);

            var incidents = incidentsToSpawnList[eventId];
            EnqueueEvent(keepSpawningIncidentsEventAction = new KeepSpawningIncidentsEventAction(incidents, ref concertIncident, DELAY_BETWEEN_INCIDENTS, maxDistanceToSpawnIncident: maxDistanceToSpawnIncident,
                opinionAmountForStoppedIncident: opinionForStoppedIncident));

            // The call is queued only for a non-empty call id while calls are answered;
            // SetCallPosition is handed in to place it next to the concert.
            if (!string.IsNullOrEmpty(call) && answerCalls == true)
                EnqueueEvent(new StartCallEventAction(call, planedAnswered, "1", Utils.WaitByGameplayTime(callDelay), false, false, null, SetCallPosition));

            // The scenario stops once the concert incident no longer exists.
            EnqueueEvent(new StopScenarioEvent(this, new WaitWhile(() => concertIncident.responseObject != null)));

            // Hooked here so CheckSquads sets the spawn chance when the spawner tries to spawn.
            keepSpawningIncidentsEventAction.OnTryToSpawnIncident += CheckSquads;
        }

        private void SetCallPosition()
        {
            if (concertIncident.responseObject != null && concertIncident.responseObject.scenes[0] != null)
            {
                // Random horizontal direction of length one; a near-zero draw normalizes to zero
                // and puts the call at the scene itself.
                var adjustPos = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized;
                var neighPosition = concertIncident.responseObject.scenes[0].transform.position + adjustPos;
                GameManager.instance.IncidentSpawner.locationCluster[call] =
                    new Location(null,
                        neighPosition, null);
            }
        }

        protected override void OnStopScenario()
        {
            if (concertSound != null)
            {
                concertSound.OnStopScenario();
            }
            
            // Started on the coroutine runner so the closing sound plays after this event stops.
            CoroutineRunner.instance.StartCoroutine(new PlaySoundEventAction("concert_over", null, true).PlayAsOneShoot());
            keepSpawningIncidentsEventAction.OnTryToSpawnIncident -= CheckSquads;
            base.OnStopScenario();
        }

        public override ScenarioEvent InitParams(EventParam[] customParams)
        {
            
            // Errors here are only logged, leaving position null so the concert spawns without a
            // given position.
            try
            {
                IEnumerable<EventParam> param = customParams.Where(e => e.name == "cell");
                if (param != null && param.Count() > 0)
                {
                    // Uses the first cell that FireCellsInMapRange keeps; if none remain, First
                    // throws and the catch below logs it.
                    Vector2Int pos = GridLocationProvider.FireCellsInMapRange(param.Select(c => new Vector2Int((int)c.x, (int)c.y))).First();
                    position = GridFunctions.GetCellCenter(pos.x, pos.y, GameManager.instance.GridsParent.FireGrid.CellSize);
                }
                    
            }
            catch (Exception e)
            {
                Debug.LogError("error when trying to set Concert location: " + e.Message);
            }

            CheckCall(customParams);
            // The action queue is built here, before base.InitParams runs.
            StartEvent();
            return base.InitParams(customParams);
        }

        private void CheckCall(EventParam[] customParams)
        {
            // Reset to empty so StartEvent skips the call when no call param exists.
            call = string.Empty;
            try
            {
                IEnumerable<EventParam> param = customParams.Where(e => e.name == "call");
                if (param != null && param.Count() > 0)
                {
                    call = param.First().value;
                    callDelay = param.First().x;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("error when trying to set Concert call: " + e.Message);
            }
        }

        private void CheckSquads(KeepSpawningIncidentsEventAction keepSpawningIncidentsEventAction)
        {
            // Half time is when the remaining duty time is at most half of the full duty time.
            if (halfTimeSoundPlayed == false && TimeController.DutyTimeLeft <= TimeController.DutyTime * 0.5f)
            {
                halfTimeSoundPlayed = true;
                CoroutineRunner.instance.StartCoroutine(new PlaySoundEventAction("concert_half", null, true).PlayAsOneShoot());
            }

            // Each squad type adds count times influence, capped at 0.22 for fire, 0.45 for police
            // and 0.33 for medical; with police influence 0.15, two police squads add 0.30.
            var chance = 0.0f;
            chance += Mathf.Clamp(
                concertIncident.responseObject.scenes[0].Onsite.GetSquads()
                               .Count(s => s.squad.Type == ManagementObject.ObjectType.FIRE) *
                influence[ManagementObject.ObjectType.FIRE], 0f,
                0.22f);
            chance += Mathf.Clamp(
                concertIncident.responseObject.scenes[0].Onsite.GetSquads()
                               .Count(s => s.squad.Type == ManagementObject.ObjectType.POLICE) *
                influence[ManagementObject.ObjectType.POLICE], 0f, 0.45f);
            chance += Mathf.Clamp(
                concertIncident.responseObject.scenes[0].Onsite.GetSquads()
                               .Count(s => s.squad.Type == ManagementObject.ObjectType.MEDICAL) *
                influence[ManagementObject.ObjectType.MEDICAL], 0f, 0.33f);

            // The total is capped at 0.8, so the spawn chance never drops below 0.2; a total of
            // 0.5 gives a chance of 0.5.
            keepSpawningIncidentsEventAction.chanceToSpawn = 1f - Mathf.Clamp(chance, 0f, 0.8f);
            Debug.LogFormat("KeepSpawningIncidentsEventAction chanceToSpawn : {0}",
                keepSpawningIncidentsEventAction.chanceToSpawn);
        }

        public override bool CheckPrerequisites()
        {
            // Blocked when the incident generator will not spawn the concert incident.
            if (GameManager.instance.IncidentsGenerator.CanSpawnIncident(concertIncidentId) == false)
                return false;
            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            return 0;
        }
    }
}
