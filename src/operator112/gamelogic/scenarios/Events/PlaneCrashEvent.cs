/*
 * Runs a scripted plane-crash scenario. A call or conversation yields the crash incident, and a
 * plane incident is spawned at a configured distance from it and flown toward it. A cutscene
 * follows, and a cluster of follow-up incidents spawns once the plane has landed. StartEvent
 * queues these actions in order, with a wait on each response before the step that uses it.
 * PlaneArrived runs when the move ends: it picks the follow-up list, resolves or fails both
 * incidents, and sets planeLanded, which releases the cluster action.
 */
using com.drarezo.operator112.gamelogic.incidents;
using System.Linq;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using UnityEngine;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.visual;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    public class PlaneCrashEvent : ScenarioEvent
    {
        /// <summary>
        /// Set only at the end of PlaneArrived. The cluster action's WaitUntil polls it, so
        /// follow-ups spawn only after the plane's arrival has been handled.
        /// </summary>
        private bool planeLanded;
        private readonly float distanceFromCrash = Config.instance.devConfig.eventConfig.planeCrashEventConfig.planeDistanceFromCrashAtStart;
        private readonly string planeCrashIncidentId = Config.instance.devConfig.eventConfig.planeCrashEventConfig.planeCrashIncidentId;
        private readonly string planeIncidentId = Config.instance.devConfig.eventConfig.planeCrashEventConfig.planeIncidentId;
        private readonly string planeCrashCallId = Config.instance.devConfig.eventConfig.planeCrashEventConfig.planeCrashCallId;
        private readonly string planeSoundId = Config.instance.devConfig.eventConfig.planeCrashEventConfig.soundId;
        private SpawnIncidentClusterEventAction spawnIncidentClusterEventAction;
        private int index;
        private Vector3? customStartingPosition;
        /// <summary>
        /// Passed by out or ref to the queued actions, so those actions and PlaneArrived read the
        /// same response object.
        /// </summary>
        private CoroutineResponse<Incident> planeCrashIncident = new CoroutineResponse<Incident>();
        private CoroutineResponse<Incident> planeIncident = new CoroutineResponse<Incident>();
        private CoroutineResponse<Incident> planeIncident2 = new CoroutineResponse<Incident>();
        private CoroutineResponse<Incident> planeCrashIncident2 = new CoroutineResponse<Incident>();

        public PlaneCrashEvent(string eventId, string callId) : base(eventId, callId)
        {
            
        }

        public override void StartEvent()
        {
            if (this.answerCalls)
            {
                // Each spawn or move step uses an incident created by an earlier step, so a wait
                // on that response comes before it. The plane starts distanceFromCrash away from
                // the crash incident and, on arrival, calls PlaneArrived.
                EnqueueEvents(new StartCallEventAction(this.planeCrashCallId, out this.planeCrashIncident, null, "1", null, true,
                    Config.instance.devConfig.eventConfig.planeCrashEventConfig.useCallScheduling),
                    new WaitForResponseObjectEventAction<Incident>(ref this.planeCrashIncident),
                    new SpawnSingleIncidentEventAction(this.planeIncidentId, out planeIncident, this.planeCrashIncident, distanceFromIncidentToSpawn:this.distanceFromCrash),
                    new WaitForResponseObjectEventAction<Incident>(ref this.planeIncident),
                    new MoveSceneEventAction(ref this.planeIncident, 5f, this.planeCrashIncident, Vector3.zero,
                        this.PlaneArrived, timeFly:Config.instance.devConfig.eventConfig.planeCrashEventConfig.timeFly));

                this.EnqueueEvent(new PlayCutsceneEventAction("cutscene_planecrash",
                        delayBeforeExecution: Utils.WaitByGameplayTime(Config.instance.devConfig.eventConfig.planeCrashEventConfig.delayBeforeStartingCutScene),
                         waitForEnd:true));

                // The list and the Vector3.zero position given here are overwritten in
                // PlaneArrived just before planeLanded is set.
                this.spawnIncidentClusterEventAction =
                        new SpawnIncidentClusterEventAction(incidentsToSpawnList[this.eventId], Vector3.zero,
                        Config.instance.devConfig.eventConfig.planeCrashEventConfig
                            .maxDistanceFromPlaneCrashToSpawnIncidents, null, 0f,
                        new WaitUntil(() => this.planeLanded));

                this.EnqueueEvent(this.spawnIncidentClusterEventAction);
            }
            else
            {
                // Without answerCalls no call is started. The chain waits for an existing
                // conversation and takes the crash location from it. Only once the incident is set
                // does it queue the same plane, cutscene and cluster steps as the other branch.
                this.EnqueueEvent(new WaitUntilEventAction(() => this.eventConversation != null, () => this.EnqueueEvents(new SetLocationForCall(this.eventConversation, out this.planeCrashIncident, null), new WaitUntilEventAction(() => this.planeCrashIncident != null, () =>
                {
                    this.EnqueueEvents(new WaitForResponseObjectEventAction<Incident>(ref this.planeCrashIncident),
                        
                        new SpawnSingleIncidentEventAction(this.planeIncidentId, out planeIncident, this.planeCrashIncident, distanceFromIncidentToSpawn:this.distanceFromCrash),
                        new WaitForResponseObjectEventAction<Incident>(ref this.planeIncident),
                        new MoveSceneEventAction(ref this.planeIncident, 5f, this.planeCrashIncident, Vector3.zero,
                            this.PlaneArrived, timeFly:Config.instance.devConfig.eventConfig.planeCrashEventConfig.timeFly));

                    this.EnqueueEvent(new PlayCutsceneEventAction("cutscene_planecrash",
                        delayBeforeExecution: Utils.WaitByGameplayTime(Config.instance.devConfig.eventConfig.planeCrashEventConfig.delayBeforeStartingCutScene),
                            waitForEnd:true));

                    this.spawnIncidentClusterEventAction =
                            new SpawnIncidentClusterEventAction(incidentsToSpawnList[this.eventId], Vector3.zero,
                                Config.instance.devConfig.eventConfig.planeCrashEventConfig
                                    .maxDistanceFromPlaneCrashToSpawnIncidents, null, 0f,
                                new WaitUntil(() => this.planeLanded));

                    this.EnqueueEvent(this.spawnIncidentClusterEventAction);
                }, true)), true));
            }
        }

        public override com.drarezo.operator112.gamelogic.scenarios.ScenarioEvent InitParams(EventParam[] customParams)
        {
            // Each parameter's x and y are cast to int, truncating toward zero: (3.7, 2.2) becomes
            // cell (3, 2).
            var cellPositions = customParams.Select(p => new Vector2Int((int)p.x, (int)p.y)).ToArray();
            var fireCellInMapRange = GridLocationProvider.FireCellsInMapRange(cellPositions);
            
            // With no in-range fire cell the event is not started here, and only the base
            // initialisation runs.
            if (!fireCellInMapRange.Any())
                return base.InitParams(customParams);

            var firstFireLocation = GridLocationProvider.FireCellsInMapRange(cellPositions).First();
            // Stores the first in-range fire cell, converted using the fire grid's cell size, as
            // the location for the crash call id before StartEvent queues that call.
            MonoBehaviourSingleton<GameManager>.instance.IncidentSpawner.locationCluster[this.planeCrashCallId] = GridLocationProvider.GetLocationBaseOnPosition(firstFireLocation, MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid.CellSize);

            StartEvent();
            return base.InitParams(customParams);
        }

        private void PlaneArrived()
        {
            // A non-null crash incident selects the "<eventId>_on_failed" list, and a null one
            // selects "<eventId>_on_success".
            this.spawnIncidentClusterEventAction.SetNewIncidentToSpawn(incidentsToSpawnList[this.planeCrashIncident.responseObject != null ? $"{this.eventId}_on_failed" : $"{this.eventId}_on_success"]);
            // Follow-up incidents cluster around the position of the plane incident's first scene.
            this.spawnIncidentClusterEventAction.eventPosition = this.planeIncident.responseObject.scenes[0].transform.position;
            
            var playSound = true;
            // Impact effects play only when the crash incident exists and none of its scenes has
            // finished.
            if (planeCrashIncident.responseObject != null && planeCrashIncident.responseObject.finishedScenes.Count > 0)
            {
                playSound = false;
            }

            if (planeCrashIncident.responseObject == null)
            {
                playSound = false;
            }
            // With no crash incident the plane incident is solved outright. Otherwise it is failed
            // only in the case where the impact sound plays.
            if (this.planeCrashIncident.responseObject == null)
            {
                this.planeIncident.responseObject.AutoSolve(ForceFinishType.SOLVE_ALL);
            }
            else
            {
                if (playSound)
                {
                    var sound = new PlaySoundEventAction("planecrash_impact");
                    CoroutineRunner.instance.StartCoroutine(sound.PlaySound());
                    this.planeIncident.responseObject.AutoFail();
                }
            }

            // An existing crash incident is failed on arrival whether or not any of its scenes had
            // finished.
            if (this.planeCrashIncident.responseObject != null)
            {
                this.planeCrashIncident.responseObject.AutoFail();
            }
            
            if (playSound)
            {
                CoroutineRunner.instance.StartCoroutine(ScreenShake.ShakeCoroutine(
                    Config.instance.devConfig.eventConfig.planeCrashEventConfig.shakeConfig.strength,
                    Config.instance.devConfig.eventConfig.planeCrashEventConfig.shakeConfig.duration,
                    Config.instance.devConfig.eventConfig.planeCrashEventConfig.shakeConfig.screenShakeMode));
            }

            // Set last so that the cluster spawn sees the list and position assigned above.
            this.planeLanded = true;
        }

        public override bool CheckPrerequisites()
        {
            // The event is refused unless both the crash call and the plane incident can currently
            // be spawned. Only then are the base checks consulted.
            if (!MonoBehaviourSingleton<GameManager>.instance.ScenarioConversations.CanSpawnCall(this.planeCrashCallId) ||
                !MonoBehaviourSingleton<GameManager>.instance.IncidentsGenerator.CanSpawnIncident(this.planeIncidentId))
                return false;

            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            // StartEvent starts at most one call: the crash call, and only in the answerCalls
            // branch.
            return 1;
        }
    }
}
