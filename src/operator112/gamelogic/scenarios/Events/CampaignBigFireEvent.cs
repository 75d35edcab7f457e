/*
 * Sets up a large area fire, either around a park the city search picks or at cells given as
 * parameters, and registers a location so the fire call points near it. When calls are answered,
 * StartEvent hooks EnqueueSpawnFire to the call window's pickup-deadline and call-ended events,
 * queues the fire call, then waits for the latest big fire incident to have a scene and points the
 * call location panel at it. EnqueueSpawnFire unhooks itself, uses fireSpawned so the fire is
 * queued only once, queues the fire and the same wait, then starts the event coroutine. Without
 * answered calls the fire is queued at once.
 */
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class CampaignBigFireEvent : ScenarioEvent
    {
        /// <summary>
        /// Static and shared by all instances; each place that subscribes first sets it to null, so
        /// it holds just one handler, from the instance that hooked last, and InvokeSpawnFire
        /// reaches only that one.
        /// </summary>
        private static event Action SpawnFire;

        private const float TIME_BEFORE_START = 20f;
        /// <summary>
        /// Read from config when the instance is built; used as the jitter radius in
        /// RandomizeCellsPosition.
        /// </summary>
        private readonly int CELL_OFFSET = Singleton<util.Config>.instance.devConfig.eventConfig.bigFireConfig.CELL_OFFSET;
        private const float TIME_BEFORE_FIRE_LOCATED = 20f;
        private const string freegameCallId = "c_sm_areafire";

        /// <summary>
        /// Set when no park position is found; CheckPrerequisites then keeps the event from
        /// running.
        /// </summary>
        private bool failed;

        private operator112.gamelogic.city.BigFireGrid fireGrid;
        private List<Vector2Int> cells;

        /// <summary>
        /// Guards against a second spawn, since a missed pickup, a call end and SpawnFire can each
        /// reach EnqueueSpawnFire.
        /// </summary>
        private bool fireSpawned;

        public CampaignBigFireEvent(string eventId, string callId) : base(eventId, callId)
        {
            fireGrid = GameManager.instance.GridsParent.FireGrid;
            // Cells and the call location are chosen while the event is being constructed;
            // InitParams may later replace the cells.
            FindPositions();
        }

        public override void StartEvent()
        {
            if (answerCalls)
            {
                // Hooked before the call is queued, so either a missed pickup or the end of the
                // call triggers the fire.
                CallWindow.OnCallPickUpDeadline += EnqueueSpawnFire;
                CallWindow.CallEnded += EnqueueSpawnFire;
                EnqueueEvent(new StartCallEventAction(freegameCallId, null, "1", Singleton<util.Config>.instance.devConfig.eventConfig.bigFireConfig.delayBeforeCallStarts, false, false, null, null));

                // Waits until the most recently created big fire incident has a response object
                // with at least one scene, then points the call window's location panel at that
                // first scene.
                EnqueueEvent(new WaitUntilEventAction(() => GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat != null && GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat.responseObject != null && GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat.responseObject.scenes != null && GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat.responseObject.scenes.Count > 0,
                    () =>
                    {
                        var bigFireIncident = GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat;
                        // The wait condition already guarantees scenes, so the else branch only
                        // logs.
                        if (bigFireIncident.responseObject.scenes != null && bigFireIncident.responseObject.scenes.Count > 0)
                        {
                            GameManager.instance.incidentInfo.CallWindow.SpecialCaseSetCallLocationPanel(bigFireIncident.responseObject.scenes[0]);
                        }
                        else
                        {
                            Debug.LogError("70 StartEvent");
                        }
                    }, true));
            }
            else
            {
                // Marked spawned here so a later call window event or SpawnFire cannot queue a
                // second fire.
                fireSpawned = true;
                EnqueueEvent(new SpawnAreaFireEventAction(cells, null, null));
            }
        }

        public override void FindPositions()
        {
            SpawnFire = null;
            SpawnFire += EnqueueSpawnFire;
            var cellPosition = BigParksFinder.GetPositionForBigFire(GameManager.instance.CityArea.GetPoisOfType(worldmaker.data.PoiType.PARK), fireGrid);
            // Vector2Int.zero is treated as "no position found", so a result at (0,0) also marks
            // the event as failed.
            if (cellPosition == Vector2Int.zero)
            {
                failed = true;
                return;
            }
            // Takes the fire grid cells within range 1 of the chosen cell as the fire area.
            cells = fireGrid.FireGridCellsInRange(cellPosition, 1).ToList();
            SetConversationLocationCluster();
        }

        private void SetConversationLocationCluster()
        {
            // Cells are jittered lazily; only the first jittered cell is used to place the call.
            var routePositions = RandomizeCellsPosition(cells.ToList());

            var cellPos = routePositions.First();
            var position = operator112.utils.GridFunctions.GetCellCenter(cellPos.x, routePositions.First().y, GameManager.instance.GridsParent.FireGrid.CellSize);
            // A point outside every district falls back to the first district.
            var district = GameManager.instance.CityArea.GetDistrictForPoint(position.ToVector2WithoutY()) ?? GameManager.instance.CityArea.Districts[0];
            var location = new Location(district, position, null);
            // Keyed by the fire call id, so the call started under that id is placed at this
            // location.
            GameManager.instance.IncidentSpawner.locationCluster[freegameCallId] = location;
        }

        public override ScenarioEvent InitParams(EventParam[] customParams)
        {
            // Cell params carry grid coordinates in x and y, cast to int, so 3.7 becomes 3.
            var cellsForFire = customParams.Where(e => e.name == "cell").Select(c => new Vector2Int((int)c.x, (int)c.y));
            var callsId = customParams.Where(e => e.name == "call").Select(c => c.value);

            // Replaces the cells picked in the constructor with the given cells kept by
            // FireCellsInMapRange; when none remain, the warning is logged and the earlier call
            // location stays.
            cells = GridLocationProvider.FireCellsInMapRange(cellsForFire).ToList();
            if (cells.Count == 0)
            {
                Debug.LogWarning("No cells to start big fire! BigFire event will not happen!");
            }
            else
            {
                var routePositions = RandomizeCellsPosition(cells);
                var position = operator112.utils.GridFunctions.GetCellCenter(routePositions.First().x, routePositions.First().y, GameManager.instance.GridsParent.FireGrid.CellSize);
                var district = GameManager.instance.CityArea.GetDistrictForPoint(position.ToVector2WithoutY()) ?? GameManager.instance.CityArea.Districts[0];
                var location = new Location(district, position, null);
                GameManager.instance.IncidentSpawner.locationCluster[freegameCallId] = location;
            }

            foreach (var callId in callsId)
            {
                // Each call action gets AssignEnqueueSpawnFireToEvents as its last argument, so
                // the fire spawn is hooked through that call rather than in StartEvent.
                EnqueueEvent(new StartCallEventAction(callId, null, "1", null, false, true, null, AssignEnqueueSpawnFireToEvents));
            }

            return base.InitParams(customParams);
        }

        private void AssignEnqueueSpawnFireToEvents()
        {
            SpawnFire = null;
            SpawnFire += EnqueueSpawnFire;
            CallWindow.OnCallPickUpDeadline += EnqueueSpawnFire;
            CallWindow.CallEnded += EnqueueSpawnFire;
        }

        /// <summary>
        /// Unsubscribes first so one trigger uses up both hooks; any later trigger stops at the
        /// fireSpawned check.
        /// </summary>
        private void EnqueueSpawnFire()
        {
            CallWindow.OnCallPickUpDeadline -= EnqueueSpawnFire;
            CallWindow.CallEnded -= EnqueueSpawnFire;
            if (fireSpawned == true)
            {
                return;
            }
            
            fireSpawned = true;
            EnqueueEvent(new SpawnAreaFireEventAction(cells, null, null));
            EnqueueEvent(new WaitUntilEventAction(() => GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat != null && GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat.responseObject != null && GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat.responseObject.scenes != null && GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat.responseObject.scenes.Count > 0,
                () =>
                {
                    var bigFireIncident = GameManager.instance.GridsParent.FireGrid.bigFireIncidentLastCreat;
                    if (bigFireIncident.responseObject.scenes != null && bigFireIncident.responseObject.scenes.Count > 0)
                    {
                        GameManager.instance.incidentInfo.CallWindow.SpecialCaseSetCallLocationPanel(bigFireIncident.responseObject.scenes[0]);
                    }
                    else
                    {
                        Debug.LogError("191 StartEvent");
                    }
                }, true));
            // Needed because this handler is reached from events, so it starts the coroutine that
            // runs the actions it just queued.
            StartScenarioEventCoroutine();
        }

        private IEnumerable<Vector2Int> RandomizeCellsPosition(List<Vector2Int> cellsForFire)
        {
            foreach (var cell in cellsForFire)
            {
                // Integer Random.Range excludes its upper bound: with CELL_OFFSET 2 and x 10, the
                // new x is 8 to 11.
                yield return new Vector2Int(UnityEngine.Random.Range(cell.x - CELL_OFFSET, cell.x + CELL_OFFSET),
                    UnityEngine.Random.Range(cell.y - CELL_OFFSET, cell.y + CELL_OFFSET));
            }
        }

        public override bool CheckPrerequisites()
        {
            // Also blocked when the conversation system will not spawn the fire call.
            if (failed || GameManager.instance.ScenarioConversations.CanSpawnCall(freegameCallId) == false)
                return false;

            return base.CheckPrerequisites();
        }

        public override void UnhookFromStaticEvents()
        {
            // Drops the instance's call window hooks and clears the static event.
            CallWindow.OnCallPickUpDeadline -= EnqueueSpawnFire;
            CallWindow.CallEnded -= EnqueueSpawnFire;
            SpawnFire = null;
            base.UnhookFromStaticEvents();
        }

        protected override void OnStopScenario()
        {
            CallWindow.OnCallPickUpDeadline -= EnqueueSpawnFire;
            CallWindow.CallEnded -= EnqueueSpawnFire;
            SpawnFire = null;
        }

        public static void InvokeSpawnFire()
        {
            // Null check needed because the event is cleared on unhook and stop.
            if (SpawnFire != null) SpawnFire();
        }

        public static void VerifyUnhooked()
        {
            // Debug check that no SpawnFire handler is left after unhooking.
            debugging.VerifyEventHandlers.VerifyUnhooked(SpawnFire, "SpawnFire");
        }

        public override int GetCallCount()
        {
            return 1;
        }
    }
}
