using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.audio;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.traffic;
using LocalizationEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using Vectrosity;

namespace com.drarezo.operator112.units
{
    /// <summary>
    /// Class representing single unit on map.
    /// Each unit has a squad, car, waypoints and other stuff assigned.
    /// </summary>
    [RequireComponent(typeof(TaskExecuter))]
    public class Unit : Updatable, IHasTaskExecuter, IComparer<Unit>, IRuntimeChangingSortingOrder
    {
        #region Constants

        /// <summary>
        /// Value of the street class for off-road ways
        /// </summary>
		public const int OFFROAD_CLASS = -50;
        /// <summary>
        /// Value of the min distance to choose patrolling route
        /// </summary>
        public const float MIN_PATROL_RANGE = 0.6f;
        /// <summary>
        /// Value of the max distance to choose patrolling route
        /// </summary>
        public const float MAX_PATROL_RANGE = 0.9f;

        #endregion Constants

        #region Editor fields
        /// <summary>
        /// Vector line to draw path of a current searched path
        /// </summary>
        public VectorLine pathLine;
        /// <summary>
        /// Game object holding siren gameObject
        /// </summary>
        public GameObject sirenLights;
        /// <summary>
        /// Selection outline object
        /// </summary>
        public GameObject selectionOutline;
        /// <summary>
        /// Flag informs if the unit currently uses sirens
        /// </summary>
        public bool sirenOn;
        /// <summary>
        /// On-site scene where the unit is, for example unit is by a fire officer. Should be sync with incident scene marker onsite list
        /// </summary>
        public OnsiteScene atOnsite;
        /// <summary>
        /// On-site scene of the incident where this officer was killed
        /// Workaround for QM-14231
        /// </summary>
        public OnsiteScene killedAtOnSite;
        /// <summary>
        /// Maximum speed of the unit in traffic
        /// </summary>
        public float trafficMaxSpeed;

        public float offroadSpeedModif = 1f;

        /// <summary>
        /// Unit's tag
        /// </summary>
        public UnitTag tag;

        public TagStacker tagStacker;

        public Transform tagScaler;

        public SortingGroup sortingGroup;
        #endregion Editor fields


        [SerializeField] public AnimationCurve tagMoveCurve;
        #region Private fields

        protected TaskExecuter taskExecuter;

        /// <summary>
        /// GameObject which represents the destination of the unit and its direction
        /// </summary>
        protected GameObject lineEnding;

        /// <summary>
        /// Unit's square, listening range for events (fire, crime etc) proportional to unit's size
        /// </summary>
        protected float pathWidth = 8;
        /// <summary>
        /// Maximum amount of fire shields
        /// </summary>
        private int fireResistance;
        /// <summary>
        /// Reference to a task that was interupted, to continue executing after a task that called current EnequeueTask is finished
        /// </summary>
        private ITask interruptedTask;

        private UpdateCategory updateCategory = UpdateCategory.MAP_UNITS;

        /// <summary>
        /// Informas that unit is patrolling (or went to point of interest and waiting there) and when event fires it should wake up and return to patrol task
        /// </summary>
        public event Action<Unit> OnTaskIdleForPatrol;

        public float caughtRange = 0.03f;

        /// <summary>
        /// Coroutine for tag moving
        /// </summary>
        private Coroutine tagMoveCoroutine;

        private int originalSortingOrder;

        /// <summary>
        /// Members of the squad which are currently fighting
        /// </summary>
        private HashSet<TeamMember> fightingMembers = new HashSet<TeamMember>();
        #endregion Private fields

        #region Public fields and properties

        /// <summary>
        /// Variable controlling animation states of a exit state.
        /// Exit state if needed because there is long exit animation to a patrol state
        /// </summary>
        public bool hordeBlock = false;

        /// <summary>
        /// Index of currently used route
        /// </summary>
        public int currentRoute = 0;
        /// <summary>
        /// in-game border on which the unit currently travels
        /// </summary>
        public NavConnection currentRoad { get; set; }
        /// <summary>
        /// "Target" of the nav connection which is currently used
        /// </summary>
        public NavNode currentNode { get; set; }

        /// <summary>
        /// Current district
        /// </summary>
        public District District { get; private set; }
        /// <summary>
        /// Dispatcher assigned to this unit
        /// </summary>
        public DistrictDispatcher Dispatcher { get; private set; }
        /// <summary>
        /// Squad using this vehicle
        /// </summary>
		private Squad squad;
        /// <summary>
        /// Squad using this vehicle
        /// </summary>
        public Squad Squad
        {
            get
            {
                return squad;
            }
        }
        /// <summary>
        /// Indicates if this unit is instructed by a dispatcher
        /// </summary>
		public bool ControlledByDispatcher { get; private set; }
        /// <summary>
        /// Informs that the crew of this unit is not capable of e.g. driving the car (no crew for vehicle)
        /// </summary>
        public bool IsInactive
        {
            get
            {
                // A squad whose member list is empty also counts as inactive, because Any returns
                // false.
                return !Squad.members.Any(m => m.hp > 0);
            }
        }
        /// <summary>
        /// Get current task which is being executed
        /// </summary>
        public ITask CurrentTask
        {
            get { return taskExecuter.CurrentTask; }
        }
        /// <summary>
        /// Informs that this unit is executing a task
        /// </summary>
        public bool IsExecutingTask
        {
            get { return taskExecuter.IsExecutingTask; }
        }
        /// <summary>
        /// Closest node to the unit which till remain its "node designator" when
        /// unit is "teleported" under some condition to some exact location
        /// </summary>
        public Vector3 AttachedToNode
        {
            get
            {
                return taskExecuter.AttachedToNode;
            }
            set
            {
                taskExecuter.AttachedToNode = value;
            }
        }
        /// <summary>
        /// Inform if the unit is in don't disturb mode (patrol unit is avoided by the dispatch system)
        /// </summary>
        public bool DontDisturb
        {
            get
            {
                return CurrentState is UnitDontDisturbState;
            }
        }
        /// <summary>
        /// Informs that the unit can't ride - no water, or is not able
        /// </summary>
        public bool IsImmobilized
        {
            get
            {
                return CurrentState is UnitImmobilizedState;
            }
        }
        /// <summary>
        /// Informs that the unit can't ride - no water, or is not able
        /// </summary>
        public bool IsImmobilizedByWeather
        {
            get
            {
                var immobilizedState = CurrentState as UnitImmobilizedState;
                // The state is cast once, so this is false whenever the unit is in any other
                // state.
                return immobilizedState != null && immobilizedState.ImmobilizedByWeather;
            }
        }
        /// <summary>
        /// Is dead
        /// </summary>
        public bool IsDead
        {
            get
            {
                return CurrentState is UnitDeadState;
            }
        }
        [Obsolete]
        public Sprite StatusIcon { get; private set; }
        /// <summary>
        /// Get current state of the unit
        /// </summary>
        public UnitState CurrentState { get; private set; }
        /// <summary>
        /// Status invoker and publisher instance
        /// </summary>
        public StatusProxy Status = new StatusProxy();
        /// <summary>
        /// Status display near the vehicle
        /// </summary>
        public UnitStatusDisplay statusDisplay;
        /// <summary>
        /// Tooltip trigger for unit status info
        /// </summary>
        public TooltipTrigger statusTooltipTrigger;
        /// <summary>
        /// Unit name text at the status panel near the vehicle
        /// </summary>
        public TMPro.TextMeshPro unitNameInStatusInfo;
        /// <summary>
        /// Allow play radio message about this unit
        /// </summary>
        public RadioTooltip radioTooltip;
        /// <summary>
        /// Audio source for doing it loop
        /// </summary>
        private RadioBar radioBar;

        /// <summary>
        /// Called when this unit is selected
        /// </summary>
        public Action<Unit> unitSelected = unit => { };
        /// <summary>
        /// Called when this unit is deselected
        /// </summary>
        public Action unitDeselected = () => { };

        /// <summary>
        /// Inform if the unit is in normal state
        /// </summary>
        public bool IsInNormalState
        {
            get
            {
                return CurrentState is UnitNormalState;
            }
        }

        /// <summary>
        /// Informs if this unit flies
        /// </summary>
        public virtual bool IsAirUnit()
        {
            return false;
        }

        /// <summary>
        /// Accelerates the unit according to the driver's skill and the road, and returns the distance to move in this update
        /// </summary>
        public float EffectiveSpeed
        {
            get
            {
                TeamMember driver = Squad.GetDriver();
                // A missing driver or a skill under 0.05 is floored at 0.05, so the unit still
                // accelerates, slowly, instead of being stuck at zero.
                float drivingSkill = driver == null ? 0.05f : Mathf.Max(driver.drivingSkill, 0.05f);
                // The top speed grows by a tenth of the driving skill as a fraction. For example,
                // maxSpeed 10 with skill 2 gives 10 + 10*0.2 = 12.
                float topSpeed = taskExecuter.maxSpeed + taskExecuter.maxSpeed * (drivingSkill / 10f);
                // This getter mutates taskExecuter.speed on every read. Reading it more than once
                // per update accelerates the unit more than once.
                taskExecuter.speed += taskExecuter.acceleration * drivingSkill * TimeController.GameTimeDelta;
                if (taskExecuter.speed > topSpeed)
                {
                    taskExecuter.speed = topSpeed;
                }
                if (currentRoad != null)
                {
                    // Road classes at or below OFFROAD_CLASS are off-road. Classes between
                    // OFFROAD_CLASS and 0 get neither the off-road cap nor the traffic cap.
                    if (currentRoad.roadClass <= OFFROAD_CLASS)
                    {
                        taskExecuter.speed = Mathf.Min(taskExecuter.speed, topSpeed * offroadSpeedModif);
                    }
                    else if (currentRoad.roadClass >= 0)
                    {
                        float trafficSpeed = TrafficCongestionUpdater.ClampSpeedWithTraffic(currentRoad, taskExecuter.speed, sirenOn);
                        float limitedSpeed = Mathf.Min(taskExecuter.speed, trafficMaxSpeed);
                        // The larger of the traffic-clamped speed and the trafficMaxSpeed-limited
                        // speed wins, so either limit alone cannot slow the unit below the other.
                        taskExecuter.speed = Mathf.Max(trafficSpeed, limitedSpeed);
                    }
                }
                // The speed is converted to distance for this frame and scaled by the state's
                // modifier and the global dev multiplier.
                return taskExecuter.speed * TimeController.GameTimeDelta * CurrentState.SpeedModifier * Singleton<Config>.instance.devConfig.game.units.unitSpeedMultiplier;
            }
        }

        /// <summary>
        /// Current state of unit normal state
        /// </summary>
        private UnitNormalState normalState;
        /// <summary>
        /// Immobilized when the vehicle can't move for some reason
        /// </summary>
        private UnitImmobilizedState immobilizedState;
        /// <summary>
        /// State that means "don't go anywhere, we don't want to interact with this unit"
        /// </summary>
        private UnitDontDisturbState dontDisturbState;
        /// <summary>
        /// Unit state when this unit is destroyed. It indicates that it should be removed from the game. But in fact just don't move.
        /// </summary>
        private UnitDeadState unitDeadState;
        private UnitGoingToPoiState poiState;

        /// <summary>
        /// The unit search grid.
        /// Grid saving the path of the unit at runtime.
        /// </summary>
        [NonSerialized]
        public SearchGrid UnitSearchGrid;
        #endregion Public fields and properties
        #region Public methods
        /// <summary>
        /// Find requried components and make basic settings
        /// </summary>
        public void Init()
        {
            // Handlers are subscribed here and removed in Deinit. Init must run once per Deinit,
            // or the handlers are invoked repeatedly.
            taskExecuter = GetComponent<TaskExecuter>();
            taskExecuter.OnTaskFinished += OnTaskFinish;
            taskExecuter.OnTaskAborted += OnTaskAbort;
            //this is not perfect way to handle this event
            taskExecuter.OnTaskIdle += TurnOffSiren;
            // Idle handlers run in subscription order: the siren goes off first, then a fire or
            // dispatcher decision, then any waiting patrol is woken.
            taskExecuter.OnTaskIdle += TryFindIntervention;
            taskExecuter.OnTaskIdle += InvokeOnTaskIdleForPatrol;

            Status.OnStatusChanged += TellOnRadioBaseOnStatus;
            Status.OnStatusChanged += statusDisplay.UnitStatusChanged;

            // This runs before SetState and the duty events, so the tooltip reflects the current
            // layer visibility from the start.
            SetStatusTooltipTrigger(ViewData.layerVisibility[MapLayer.EXTRA_UNIT_INFO]);
            statusTooltipTrigger.blockMouseInput = true;
            GameManager.instance.DutyStarted += EnableTooltip;
            GameManager.instance.DutyEnded += DisableTooltip;
            GameManager.instance.DutyStarted += TryActivatePatrolling;

            // The sorting order is captured before any tag merge changes it, so DetachCoroutine
            // can restore it.
            originalSortingOrder = sortingGroup.sortingOrder;
            ViewData.LayerVisibilityChanged += ToggleUnitStatus;
            // The fire shield count starts at three per Init.
            fireResistance = 3;
            radioBar = GameManager.instance.radioBar;

            // The normal state is created once here. SetNormalState and the position setters rely
            // on it being non-null afterwards.
            normalState = new UnitNormalState(this, taskExecuter);
            SetState(normalState);

            statusDisplay.gameObject.SetActive(ViewData.layerVisibility[MapLayer.EXTRA_UNIT_INFO]);
            unitNameInStatusInfo.gameObject.SetActive(ViewData.layerVisibility[MapLayer.EXTRA_UNIT_INFO]);
            TurnOffSiren();
        }

        /// <summary>
        /// Is invoked before this unit is removed from the game world
        /// </summary>
        public void Deinit()
        {
            taskExecuter.OnTaskFinished -= OnTaskFinish;
            taskExecuter.OnTaskAborted -= OnTaskAbort;
            //this is not perfect way to handle this event
            taskExecuter.OnTaskIdle -= TurnOffSiren;
            taskExecuter.OnTaskIdle -= TryFindIntervention;
            taskExecuter.OnTaskIdle -= InvokeOnTaskIdleForPatrol;

            Status.OnStatusChanged -= TellOnRadioBaseOnStatus;
            Status.OnStatusChanged -= statusDisplay.UnitStatusChanged;

            GameManager.instance.DutyStarted -= EnableTooltip;
            GameManager.instance.DutyEnded -= DisableTooltip;
            GameManager.instance.DutyStarted -= TryActivatePatrolling;

            ViewData.LayerVisibilityChanged -= ToggleUnitStatus;
        }
        /// <summary>
        /// The way of changing unit's state. State is the class responsible for handling changes
        /// in unit's behaviour according to unit state.
        /// </summary>
        /// <param name="state"></param>
        public void SetState(UnitState state)
        {
            UnitState old = null;
            if (CurrentState != null)
            {
                old = CurrentState;
                // The old state exits before the new one is assigned and entered, so OnStateExit
                // still sees the unit in the old state.
                CurrentState.OnStateExit();
            }
            CurrentState = state;
            if (CurrentState != null)
            {
                CurrentState.OnStateEnter();
            }
            Debug.LogFormat("Unit {0} enter {1}, exits {2}", ((this.squad == null) ? "?" : squad.Name), GetStateName(state), GetStateName(old));
        }

        private string GetStateName(UnitState state)
        {
            return ((state == null) ? "(null)" : state.GetType().Name);
        }
        /// <summary>
        /// Method wich informs PatrolTask that it can finish
        /// </summary>
        private void InvokeOnTaskIdleForPatrol()
        {
            OnTaskIdleForPatrol?.Invoke(this);
        }
        /// <summary>
        /// For remove action form PatrolTask
        /// </summary>
        public void ClearOnTaskIdleForPatrol()
        {
            OnTaskIdleForPatrol = null;
        }
        /// <summary>
        /// Checks fire grid and sets extinquishing task if there is a fire
        /// </summary>
        private void TryFindIntervention()
        {
            // Only units with water capacity look at the fire grid. Every other idle unit is
            // handed back to its dispatcher.
            if (CanExtinguish() && CheckFireGrid())
            {
                EnqueueExtinguishFireTask(GameManager.instance.GridsParent.FireGrid, gameObject.transform.position);
            }
            else
            {
                ReturnToDispatcher();
            }
        }

        private void GoToDefaultPlace()
        {
            if (Squad == null) return;
            MoveToPosition(Squad.DispatcherAssignedToPlace, false);
        }
        /// <summary>
        /// Check if the unit can extinguish the fire
        /// </summary>
        /// <returns>Returns true if the unit may extinguish the fire</returns>
        public bool CanExtinguish()
        {
            if (Squad == null || Squad.VehicleType == null)
                return false;
            return Squad.VehicleType.WaterCapacity > 0;
        }
        /// <summary>
        /// Check nearby scenes and accept required
        /// </summary>
        private void FindScene()
        {
            // Squad types with no matching scene type never auto-pick scenes.
            Scene.SceneType scene = UnitUtils.GetMatchingSceneType(Squad.Type);
            if (scene == Scene.SceneType.UNKNOWN)
                return;

            Scene closestSceneWhichNeedThisUnit = null;
            float distanceClosestSceneWhichNeedThisUnit = -1;
            foreach (Scene s in GameManager.instance.sceneList)
            {
                if (s == null)
                    continue;
                //if scene is ended then skip. Null means that scene is incident. Incidents are never ended.
                if (s.Ended)
                    continue;
                //if no solvable scene then skip
                if (s.SceneInteraction is NoSolvableSceneInteraction)
                    continue;

                // The scene type is a flag set: every bit of the unit's scene type must be present
                // in it.
                if ((s.sceneType & scene) == scene)
                {
                    float distance = Vector3.Distance(transform.position, s.transform.position);
                    bool inDistance = distance <= Singleton<Config>.instance.devConfig.game.units.autoPickSceneDistance;
                    // A negative stored distance marks "none found yet", so the first in-range
                    // scene is always taken.
                    if (inDistance && (distanceClosestSceneWhichNeedThisUnit < 0 || distanceClosestSceneWhichNeedThisUnit > distance))
                    {
                        closestSceneWhichNeedThisUnit = s;
                        distanceClosestSceneWhichNeedThisUnit = distance;
                    }
                }
            }

            if (closestSceneWhichNeedThisUnit != null)
            {
                //Interventions are resolved
                EnqueueSolveIncidentTask(closestSceneWhichNeedThisUnit, false, true);
                // A scene is marked spotted only once, so the spotted radio line and the
                // reaction-time reset happen only for the first unit that finds it.
                if (!closestSceneWhichNeedThisUnit.Spoted)
                {
                    closestSceneWhichNeedThisUnit.Spoted = true;
                    TellOnRadioSpotted(closestSceneWhichNeedThisUnit.GetIncidentId());
                    closestSceneWhichNeedThisUnit.RestoreTimeToReact();
                }
            }
        }

        public void AssignSquad(Squad squad)
        {
            this.squad = squad;
            UpdateGroups();
            GameManager.instance.InGameUI.selectedUnitPanel.PatrolToggleOnValueChange(squad.isPatrollingOn, this);
        }
        /// <summary>
        /// Check if fire is nearby and is worth to stop and put out the fire
        /// </summary>
        /// <returns></returns>
        private bool CheckFireGrid()
        {
            var fireGrid = GameManager.instance.GridsParent.FireGrid;
            //Checking where should unit start cooling the fire
            Vector2Int center = GridFunctions.GetCell(transform.position, fireGrid.CellSize);
            //At least on of adjacent cell has to burn at least a bit
            if (fireGrid.GetMaxAdjacentFire(center) > 0)
                return true;
            return false;
        }

        public override void CustomUpdate()
        {
            CurrentState.CustomUpdate();
            // Only fire squads try to refill water, and they do it after the state update every
            // frame.
            if (squad != null && squad.Type == ManagementObject.ObjectType.FIRE)
            {
                TryToRefillWater();
            }
        }

        public override UpdateCategory GetUpdateCategory()
        {
            return updateCategory;
        }
        public TaskExecuter GetTaskExecuter()
        {
            return taskExecuter;
        }

        private Vector3 lastPos;
        /// <summary>
        /// Refills water in fire truck if it is close to water
        /// </summary>
        public void TryToRefillWater()
        {
            if (squad.VehicleType != null && squad.WaterAmount < squad.VehicleType.WaterCapacity)
            {
                if (GameManager.instance != null && GameManager.instance.GridsParent != null && GameManager.instance.GridsParent.FireGrid != null)
                {
                    if (GameManager.instance.GridsParent.FireGrid.IsWaterAround(transform.position))
                    {
                        // Water is added only when the position equals the previous frame's
                        // position, so a truck refills only while standing still near water. The
                        // first frame near water only records the position.
                        if(lastPos == transform.position)
                        {
                            // The refill rate is per game time, so paused or scaled time refills
                            // proportionally.
                            squad.AddWater(Singleton<Config>.instance.devConfig.fireParameters.waterRefillAmount * TimeController.GameTimeDelta);
                        }
                        lastPos = transform.position;
                    }
                }
            }
        }

        public void TryEnqueueTask(ITask task)
        {
            CurrentState.TryEnqueueTask(task);
        }

        public void TryEnqueueTaskAsFirst(ITask task)
        {
            CurrentState.TryEnqueueTaskAsFirst(task);
        }
        /// <summary>
        /// Ruthless unit filler
        /// Enqueue proper type of move task for current vehicle type
        /// </summary>
        /// <param name="loc"></param>
        /// <param name="assignDispatcherPosition"></param>
        public virtual void EnqueueMoveTask(Vector3 target, bool assignDispatcherPosition = false)
        {
           
        }

        private bool wasTryingToPatrol;
        public virtual void EnqueuePatrolTask()
        {
            // Patrolling is only set up during duty and for squads able to patrol.
            if (GameManager.instance.GameMode != GameMode.DUTY || !Squad.IsAbleToPatrol)
                return;


            bool waterArea = false;
            if (District != null && District is WaterDistrict)
                waterArea = ((District as WaterDistrict).WaterPolygons.Water.ContainsPoint(transform.position.ToVector2WithoutY()));

            // The unit counts as home when its position lies in the district's selection area or,
            // for water districts, in its water polygons.
            if ((District != null && District.SelectionArea.ContainsPoint(transform.position.ToVector2WithoutY())) || waterArea)
            {
                //close to base - enqueue patrol task straight away
                TryEnqueueTask(new PatrolTask(this, MAX_PATROL_RANGE, MIN_PATROL_RANGE, true, 2f, 5f));
            }
            else
            {
                // When the unit is outside its district, the district is recomputed before
                // checking again, so a stale district does not send it to a POI by mistake.
                CheckIfAreaChanged();
                if (District != null && District is WaterDistrict)
                    waterArea = ((District as WaterDistrict).WaterPolygons.Water.ContainsPoint(transform.position.ToVector2WithoutY()));

                if ((District != null && District.SelectionArea.ContainsPoint(transform.position.ToVector2WithoutY())) || waterArea)
                {
                    TryEnqueueTask(new PatrolTask(this, MAX_PATROL_RANGE, MIN_PATROL_RANGE, true, 2f, 5f));
                }
                else
                { 
                    // wasTryingToPatrol makes this a two-step fallback. The first failure drives
                    // the unit to a POI. A second consecutive failure turns patrolling off instead
                    // of looping.
                    if (wasTryingToPatrol)
                    {
                        //If we tried to patrol and something went wrong then give up and disable patrol state on to prevent infinite loop
                        wasTryingToPatrol = false;
                        GameManager.instance.InGameUI.selectedUnitPanel.PatrolToggleOnValueChange(false, this);
                    }
                    else
                    {
                        wasTryingToPatrol = true;
                        // The POI trip and the patrol are queued together, so the patrol starts on
                        // arrival.
                        TryEnqueueTask(new GoToPOITask(this, GetPoiType(), true));
                        //enqueue patrol task to prevent button bug on comeback home
                        TryEnqueueTask(new PatrolTask(this, MAX_PATROL_RANGE, MIN_PATROL_RANGE, true, 2f, 5f));
                    }
                }
            }
        }

        /// <summary>
        /// Enequeue task to get close to the destination unit. Unit should be near it after execution.
        /// </summary>
        /// <param name="target">Destination unit</param>
        public virtual void EnequeueChaseTask(TaskExecuter target)
        {
           
        }
        /// <summary>
        /// Task should enqueue everything what is required to geto to the scene
        /// </summary>
        /// <param name="scene">Scene to solve</param>
        public void EnqueueSolveIncidentTask(Scene scene, bool abortAllTasks = false, bool moveToIncident = true)
        {
            //We should not enqueue NoSolvableScene
            if (scene.SceneInteraction is NoSolvableSceneInteraction)
                return;
            CurrentState.EnqueueSolveIncidentTask(scene, abortAllTasks, moveToIncident);
        }
        /// <summary>
        /// Check if unit is enough close to the target
        /// </summary>
        /// <param name="position">Position of the expected target</param>
        public bool IsNearTarget(Vector3 position)
        {
            return taskExecuter.IsNearTarget(position);
        }
        public bool IsInCaughtRange(Vector3 target)
        {
            Vector3 me = transform.position;
            // The distance is checked on the XZ plane only, and squares are compared, which avoids
            // a square root.
            return Mathf.Pow(me.x - target.x, 2) + Mathf.Pow(transform.position.z - target.z, 2) <= Mathf.Pow(caughtRange, 2);
        }

        public void AbortAllTasks()
        {
            TurnOffSiren();
            CurrentState.AbortAllTasks();
        }
        /// <summary>
        /// Aborts current task
        /// </summary>
        public void AbortCurrentTask()
        {
            TurnOffSiren();
            CurrentState.AbortCurrentTask();
        }

        public void ResetSpeed()
        {
            taskExecuter.ResetSpeed();
        }

        #endregion Public methods

        #region Task enqueueing methods
        public void EnqueueExtinguishFireTask(BigFireGrid bigFireGrid, Vector3 position)
        {
            TryEnqueueTask(new ExtinguishGridFireTask(this, bigFireGrid, position));
        }
        #endregion Task enqueueing methods

        #region Dispatcher methods
        /// <summary>
        /// Connects unit with dispatcher. Called by the dispatcher on its creation when it is assigned to that unit.
        /// </summary>
        /// <param name="dispatcher">Current district's dispatcher</param>
        public void SetDispatcher(DistrictDispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            // Assigning a null dispatcher clears ControlledByDispatcher.
            ControlledByDispatcher = dispatcher != null;

            // Squads the dispatcher may not use are removed from the dispatcher's list right after
            // being attached.
            if (!Squad.UsableByDispatcher)
            {
                TakeFromDispatcher();
            }
        }

        /// <summary>
        /// Removes dispatcher from unit
        /// </summary>
        public void TakeUnit(bool takeFromDispatcher = true)
        {
            if (takeFromDispatcher)
            {
                TakeFromDispatcher();
            }
        }

        /// <summary>
        /// Removes this unit from dispatcher's list. Called when unit is moved from one dispatcher to another, or user forced unit to perform operation (move, set to scene).
        /// </summary>
        public void TakeFromDispatcher()
        {
            // With no dispatcher, ControlledByDispatcher is left unchanged.
            if (Dispatcher != null)
            {
                ControlledByDispatcher = false;
                Dispatcher.RemoveUnit(this);
            }
        }
        /// <summary>
        /// Return unit to dispatcher, then let decide what to do with this unit
        /// </summary>
        public void ReturnToDispatcher()
        {
            // Squads the dispatcher may not use are never handed back.
            if (!Squad.UsableByDispatcher)
                return;

            if (Dispatcher != null)
            {
                // The own dispatcher is preferred. The district's dispatcher is only the fallback.
                Dispatcher.AddUnit(this);
            }
            else if (District != null && District.DistrictDispatcher != null)
            {
                District.DistrictDispatcher.AddUnit(this);
            }
        }

        public void OnTaskAbort()
        {
            CurrentState.OnTaskAbort();
        }

        public void OnTaskFinish()
        {
            // RoadMoveTask only triggers a scene search when nothing else is queued. The other
            // listed task types always do.
            if ((!taskExecuter.HasTasksQueued() &&
                taskExecuter.CurrentTask is RoadMoveTask) ||
                taskExecuter.CurrentTask is AirFollowTask ||
                taskExecuter.CurrentTask is WaterMoveTask ||
                taskExecuter.CurrentTask is SolveSceneTask ||
                taskExecuter.CurrentTask is RefillWaterTask ||
                taskExecuter.CurrentTask is PatrolTask)
            {
                //workaround. There could be gap between finish task and enqueue new task, activities for few frame after, but it does not matter.
                FindScene();
            }
            // Scene search runs before the state's finish handling, so the solve task it queues
            // goes ahead of the state's own follow-up.
            CurrentState.OnTaskFinish();
        }

        public void Select()
        {
            Drone.UnselectDrone();
            // A unit that has ever been dead cannot be selected. unitDeadState is never cleared
            // once it is created.
            if (unitDeadState != null) return;

            if (!selectionOutline.activeSelf)
            {
                selectionOutline.SetActive(true);
            }

            if (unitSelected != null)
            {
                unitSelected(this);
            }

            tagStacker.IsSelected = true;
        }
        [Obsolete("Use DeselectUnit function from GameManager")]
        public void Deselect()
        {
            tag.selected = false;
            if (selectionOutline.activeSelf)
            {
                selectionOutline.SetActive(false);
            }

            if (unitDeselected != null)
            {
                unitDeselected();
            }

            tagStacker.IsSelected = false;
        }

        /// <summary>
        /// Check method params, and make a descission what to do
        /// </summary>
        /// <param name="damageDealer"></param>
        public virtual void Burn(BigFireGrid damageDealer) { }

        public void TakeBurningDamage(BigFireGrid damageDealer)
        {
            CurrentState.TakeBurningDamage(damageDealer);
        }
        /// <summary>
        /// Method switches unit siren on
        /// </summary>
		public void TurnOnSiren()
        {
            sirenOn = true;
            sirenLights.SetActive(true);
        }
        /// <summary>
        /// Method switches unit siren off
        /// </summary>
        public void TurnOffSiren()
        {
            sirenOn = false;
            sirenLights.SetActive(false);
        }

        /// <summary>
        /// Connect unit with given district
        /// </summary>
        /// <param name="district"></param>
        public void AssignToDistrict(District district)
        {
            this.District = district;
            // -1 marks a squad with no district.
            this.Squad.districtId = (district != null) ? (long)district.DistrictBounds.id : -1;
            if (GameManager.instance != null && GameManager.instance.GameMode == GameMode.MANAGEMENT)
            {
                ViewData.Refilter();
            }
        }

        /// <summary>
        /// Move the unit to current position to near base if exist or invoke GoNearTo
        /// </summary>
        /// <param name="position"></param>
        public void MoveToPosition(Vector3 position, bool takeFromDispatcher = true)
        {
            if (Squad != null)
            {
                Squad.isInBase = false;
            }
            CurrentState.MoveToPosition(position, takeFromDispatcher);
        }

        public virtual void CheckIfAreaChanged()
        {

            // The district is re-resolved only when it is unknown, the unit is off-road, or the
            // current road belongs to another district.
            if (District == null || currentRoad == null || District.DistrictBounds.id != currentRoad.districtId)
            {
                var newDis = GameManager.instance.CityArea.GetDistrictForRoadUnit(this);
                // If no district is found, the current registration is kept.
                if (newDis != null)
                {
                    if (District != null)
                    {
                        District.UnregisterUnit(this);
                    }
                    newDis.RegisterUnit(this);
                }
            }

        }

        private void OnDestroy()
        {
            if (District != null)
            {
                District.UnregisterUnit(this);
            }

            if (taskExecuter != null)
            {
                taskExecuter.OnTaskFinished -= OnTaskFinish;
                taskExecuter.OnTaskAborted -= OnTaskAbort;
            }

            if (Status != null)
            {
                Status.OnStatusChanged -= TellOnRadioBaseOnStatus;
                Status.OnStatusChanged -= statusDisplay.UnitStatusChanged;
            }

            if (CurrentState != null)
            {
                CurrentState.Destroyed();
            }

            ViewData.LayerVisibilityChanged -= ToggleUnitStatus;
        }
        #endregion Dispatcher methods
        #region Unit actions
        /// <summary>
        /// Informs is that man from squad are fighting
        /// </summary>
        /// <param name="teamMember"></param>
        public void MemberFighting(TeamMember teamMember)
        {
            //add fighter to the set of fighters
            fightingMembers.Add(teamMember);
            //inform the current automat
            CurrentState.MemberFighting();
        }
        /// <summary>
        /// Member stops fighting member
        /// </summary>
        /// <param name="teamMember"></param>
        public void MemberStopsFighting(TeamMember teamMember)
        {
            //remove form the fiting set
            fightingMembers.Remove(teamMember);
            //if there is no more fighters inform the state machine
            if (fightingMembers.Count < 1)
                CurrentState.MemberStopsFighting();
        }

        /// <summary>
        /// Transports injured or suspects to the proper facility, or sends a fire truck without water to refill
        /// </summary>
        public void TryBackToStation()
        {
            TransportToPOITask transportTask = null;
            switch (Squad.Type)
            {
                case ManagementObject.ObjectType.MEDICAL:
                    // A transport is only started when there is at least one injured person or
                    // suspect on board.
                    if (Squad.InjuredInVehicle.FirstOrDefault() != null)
                    {
                        transportTask = new TransportToHospitalTask(this, null);
                    }
                    break;
                case ManagementObject.ObjectType.POLICE:
                    if (Squad.SuspectsInVehicle.FirstOrDefault() != null)
                    {
                        transportTask = new TransportToPoliceStationTask(this, null);
                    }
                    break;
                case ManagementObject.ObjectType.FIRE:
                    // Only an empty tank triggers a refill, and it is queued directly, not through
                    // TryTransportToPOI.
                    if (Squad.WaterAmount <= 0)
                    {
                        TryEnqueueTask(new RefillWaterTask(this));
                    }
                    break;
            }
            if (transportTask != null)
            {
                TryTransportToPOI(transportTask);
            }
        }

        public void TryTransportToPOI(TransportToPOITask task)
        {
            CurrentState.TryTransportToPOI(task);
        }

        public void TransportedToPOI()
        {
            CurrentState.TransportedToPOI();
        }

        public void SetStatus(UnitStatusType status)
        {
            CurrentState.SetStatus(status);
        }

        /// <summary>
        /// The unit is immobilized
        /// </summary>
        /// <param name="immobilizedBy"></param>
        public void MakeImmobile(ImmobilizedBy immobilizedBy)
        {
            // Immobilization reasons accumulate. The state is entered only for the first reason,
            // and the state object is reused.
            if (IsImmobilized)
            {
                immobilizedState.AddReason(immobilizedBy);
            }
            else
            {
                if (immobilizedState == null)
                {
                    immobilizedState = new UnitImmobilizedState(this, taskExecuter);
                }
                immobilizedState.AddReason(immobilizedBy);
                SetState(immobilizedState);
            }
        }
        /// <summary>
        /// The unit motion is retored
        /// </summary>
        /// <param name="immobilizedBy"></param>
        public void MakeMobile(ImmobilizedBy immobilizedBy)
        {
            if (IsImmobilized)
            {
                // Releasing a reason on a unit that is not immobilized does nothing.
                immobilizedState.MakeMobile(immobilizedBy);
            }
        }

        /// <summary>
        /// Unit nomral state methods
        /// </summary>
        public void SetNormalState()
        {
            SetState(normalState);
        }
        /// <summary>
        /// Set the position to which unit will go after give took
        /// </summary>
        /// <param name="normalStatePosition"></param>
        public void SetNormalStatePosition(Vector3 normalStatePosition)
        {
            if (normalState != null)
            {
                normalState.normalPosition = normalStatePosition;
            }
            else
            {
                Debug.LogError("SetNormalStatePosition normalState==null");
            }
        }
        /// <summary>
        /// Reset normal state position
        /// </summary>
        public void ReseyNormalStatePosition()
        {
            // This assumes Init has run. Unlike SetNormalStatePosition, there is no null check.
            normalState.normalPosition = null;
            normalState.gotoNormalPosition = false;
        }
        /// <summary>
        /// The unit in this state is ignored by dispatcher, it does not ridaly outside base.
        /// </summary>
        public void SetDontDisturbState()
        {
            if (dontDisturbState == null)
            {
                dontDisturbState = new UnitDontDisturbState(this, taskExecuter);
            }
            SetState(dontDisturbState);
        }
        /// <summary>
        /// The unit can't any more ridaly, mayby the car is burn out...
        /// When everuone die we switch this state. Why? becouse we don't want notifaction that unit don't have any people crew in it.
        /// </summary>
        public void SetDeadState()
        {
            if (unitDeadState == null)
            {
                // The "unit lost" message is sent only when the dead state is first created, so
                // repeated calls stay silent.
                unitDeadState = new UnitDeadState(this, taskExecuter);
                if (Dispatcher != null)
                {
                    ScriptableObjectLibrary.instance.radioMessageLibrary.TellInRadioMessageDispatcher("unit_lost", Dispatcher.Controller.DispatcherPerson);
                }
            }
            SetState(unitDeadState);
        }

        /// <summary>
        /// The unit died. It was removed wiht todays fashoined moden ? hand gesture - OBLITERATED.
        /// </summary>
        public void SetDeadStateAndRemove()
        {
            SetDeadState();
            if (killedAtOnSite != null)
            {
                //this is workaround for QM-14231
                //wait till scene is ended
                //(it may take some time, depends on delays and extingish time)
                killedAtOnSite.sceneMarker.IncidentScene.onSceneEnd += RemoveUnit;
            }
            else
            {
                //in some cases, kill is not related to a scene (e.g. by harakiri)
                RemoveUnit(IncidentScene.SolveType.IN_PROGRESS, true);
            }
        }

        public void SetGoingToPoiState()
        {
            if (poiState == null)
            {
                poiState = new UnitGoingToPoiState(this, taskExecuter);
            }
            SetState(poiState);
        }

        /// <summary>
        /// The unit is removed from the team, form the game, from the game engine - from the pure meaning of life.
        /// </summary>
        /// <param name="solveType"></param>
        public void RemoveUnit(IncidentScene.SolveType solveType, bool immediate)
        {
            // The squad is removed from management first, and the memorial check then runs on the
            // removed squad.
            Debug.LogFormat("Removing Squad {0}", Squad.Name);
            ManagementController.instance.Remove(Squad);
            if (killedAtOnSite != null
                && killedAtOnSite.sceneMarker != null
                && killedAtOnSite.sceneMarker.IncidentScene != null)
            {
                killedAtOnSite.sceneMarker.IncidentScene.onSceneEnd -= RemoveUnit;
                killedAtOnSite = null;
            }
            AchievementsGranter.CheckMemorial(Squad);
           
        }

        private void ToggleUnitStatus(MapLayer layer, bool isEnabled)
        {
            if (layer == MapLayer.EXTRA_UNIT_INFO)
            {
                statusDisplay.gameObject.SetActive(isEnabled);
                unitNameInStatusInfo.gameObject.SetActive(isEnabled);
                SetStatusTooltipTrigger(isEnabled);
            }

            //IMPORTANT - leave always display on to show death icon
            if (CurrentState == unitDeadState)
                statusDisplay.gameObject.SetActive(true);
        }

        /// <summary>
        /// Load new text into a unit groups number
        /// </summary>
        /// <returns></returns>
        public void UpdateGroups()
        {
            if (Squad == null)
                return;
            StringBuilder result = new StringBuilder();
            result.Append(squad.Name + " ");
            foreach (int groupID in Squad.groupIds)
            {
                // Group ids are zero-based and shown one-based: ids 0 and 2 give "Name [1][3]".
                int i = groupID + 1;
                result.AppendFormat("[{0}]", i);
            }
            unitNameInStatusInfo.text = result.ToString();
        }

        /// <summary>
        /// Enable the ability for mouse input in tooltip triger when duty starts
        /// </summary>
        private void EnableTooltip()
        {
            SetStatusTooltipTrigger(ViewData.layerVisibility[MapLayer.EXTRA_UNIT_INFO]);
        }

        /// <summary>
        /// Disable the ability for mouse input in tooltip triger when duty ends
        /// </summary>
        private void DisableTooltip()
        {
            SetStatusTooltipTrigger(false);
        }

        /// <summary>
        /// Check patrol state on start duty if it is disabled and unit is able to patrol
        /// </summary>
        private void TryActivatePatrolling()
        {
            if (squad.isPatrollingOn && squad.IsAbleToPatrol)
            {
                EnqueuePatrolTask();
            }
        }

        /// <summary>
        /// Set the tooltip and avalibility in status info panel on map
        /// </summary>
        /// <param name="isEnabled"></param>
        private void SetStatusTooltipTrigger(bool isEnabled)
        {
            // Without a vehicle or squad, the tooltip is left untouched, including its input
            // blocking.
            if (statusTooltipTrigger == null || Squad == null || Squad.vehicle == null) return;
            statusTooltipTrigger.blockMouseInput = !isEnabled;
            try
            {
                // If the localized vehicle name lookup throws, the tooltip falls back to the squad
                // name alone.
                statusTooltipTrigger.SetTooltipName($"{Squad.Name} - {LEManager.Get($"text.names.{Squad.vehicle.ofTypeId}")}");
            }
            catch (Exception ex)
            {
                statusTooltipTrigger.SetTooltipName(Squad.Name);
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Seeks the path from the attached node to the target and stores its points in the result
        /// </summary>
        public virtual IEnumerator GetMovePath(Vector3 target, CoroutineResponse<List<Vector3>> result)
        {
            SeekPathTask seek = null;
            // Water followers seek with a different graph mask and their water road unit.
            if (this is WaterFollower)
            {
                seek = new SeekPathTask(squad.unit.GetComponent<Pathfinding.Seeker>(), AttachedToNode, target, 1, (this as WaterFollower).waterRoadUnit, false, null);
            }
            else
            {
                seek = new SeekPathTask(squad.unit.GetComponent<Pathfinding.Seeker>(), AttachedToNode, target, 0, false, false, null);
            }
            yield return seek.Execute();
            // A failed search leaves no result outside management, and no path is given.
            if (seek.Result == null)
            {
                yield break;
            }
            // The path may come back in up to three segments. Later segments are appended only
            // when present and non-empty, and a non-empty third is used only if the second exists.
            if (seek.Result2 != null && !seek.Result2.vectorPath.IsNullOrEmpty())
            {
                if (seek.Result3 != null && !seek.Result3.vectorPath.IsNullOrEmpty())
                {
                    result.responseObject = seek.Result.vectorPath.Concat(seek.Result2.vectorPath).Concat(seek.Result3.vectorPath).ToList();
                }
                else
                {
                    result.responseObject = seek.Result.vectorPath.Concat(seek.Result2.vectorPath).ToList();
                }
            }
            else
            {
                result.responseObject = seek.Result.vectorPath;
            }
        }
        #endregion Unit actions

        #region Tag logic
        /// <summary>
        /// Starts movement in tag x and z position
        /// </summary>
        /// <param name="offset">New local position</param>
        public void AttachTagToMergedScene(Transform targetTransform, Vector3 target, int index)
        {
            // Any running tag move is stopped first, so attach and detach animations never fight
            // over the tag.
            if (tagMoveCoroutine != null)
                StopCoroutine(tagMoveCoroutine);

            if (tagStacker != null)
                tagStacker.DontUpdatePosition = true;

            //set in merge place to def bottom on stecker
            sortingGroup.sortingOrder = index;
            tagMoveCoroutine = StartCoroutine(AttachCoroutine(target, targetTransform));
        }

        /// <summary>
        /// Detach unit from place on stecker list
        /// </summary>
        public void DetachTagFromMergedScene()
        {
            if (tagMoveCoroutine != null)
                StopCoroutine(tagMoveCoroutine);

            // The tag is reparented back immediately. The coroutine then animates from its local
            // position there.
            tagScaler.SetParent(transform);
            tagMoveCoroutine = StartCoroutine(DetachCoroutine());
        }

        /// <summary>
        /// Coroutine to move and bind tag to merged scenes
        /// </summary>
        /// <param name="offset">target local position</param>
        /// <returns></returns>
        private IEnumerator AttachCoroutine(Vector3 offset, Transform targetTransform)
        {
            //wait to prevent using old position
            yield return new WaitForSeconds(Time.fixedDeltaTime);
            // worldPositionStays keeps the tag visually in place, so the lerp starts from where it
            // was.
            tagScaler.SetParent(targetTransform,true); 
            Vector3 startPosition = tagScaler.transform.localPosition;

            float duration = 0;
            while (duration <= Singleton<Config>.instance.devConfig.game.TAG_MOVE_DURATION)
            {
                duration += Time.deltaTime;
                float percent = Mathf.Clamp01(duration / Singleton<Config>.instance.devConfig.game.TAG_MOVE_DURATION);
                float curvePercent = tagMoveCurve.Evaluate(percent);
                // LerpUnclamped lets a curve that overshoots 0..1 move the tag past its target.
                tagScaler.localPosition = Vector3.LerpUnclamped(startPosition, offset, curvePercent);
                yield return null;
            }
            // After the move, the tag is hidden and snapped exactly to the target.
            tagScaler.gameObject.SetActive(false);
            tagScaler.localPosition = offset;
        }

        /// <summary>
        /// Coroutine to move and bind tag to merged scenes
        /// </summary>
        /// <param name="offset">target local position</param>
        /// <returns></returns>
        private IEnumerator DetachCoroutine()
        {
           
            Vector3 startPosition = tagScaler.localPosition;
            Vector3 offset = new Vector3(0, 0, 0);
  
            float duration = 0;
            tagScaler.gameObject.SetActive(true);
            while (duration <= Singleton<Config>.instance.devConfig.game.TAG_MOVE_DURATION)
            {
                duration += Time.deltaTime;
                float percent = Mathf.Clamp01(duration / Singleton<Config>.instance.devConfig.game.TAG_MOVE_DURATION);
                float curvePercent = tagMoveCurve.Evaluate(percent);
                tagScaler.localPosition = Vector3.LerpUnclamped(startPosition, offset, curvePercent);
                yield return null;
            }
            tagScaler.localPosition = offset;
            sortingGroup.sortingOrder = originalSortingOrder;
            if (tagStacker != null)
                tagStacker.DontUpdatePosition = false;
        }
        #endregion

        #region Radio messages

        /// <summary>
        /// Minimal time in seconds between two "spotted" messages
        /// </summary>
        private const float timeSpottedCanSayAgain = 5f;
        /// <summary>
        /// Time of the last "spotted" message
        /// </summary>
        private float timeSpotted;

        /// <summary>
        /// Say message on radio options
        /// </summary>
        public void TellOnRadio(RadioMessage message, bool onlyOneSpeaker = false, string messageParameter = null, bool important = false)
        {
            // When onlyOneSpeaker is set, a message already playing is not repeated by another
            // unit.
            if (onlyOneSpeaker && AudioManager.instance.IsPlayingSameOneShotRadioMessage(message))
            {
                return;
            }

            if (!Singleton<Config>.instance.devConfig.game.radioMessages)
            {
                return;
            }

            // Once the unit has died, it never speaks on the radio again.
            if (unitDeadState != null)
            {
                //It is hardcode because for every case there could be need for using different functions to say messages
                //To handle this just overload this funciton
                return;
            }

            // Dispatcher-controlled units speak only for messages flagged for that, or while the
            // player is acting.
            if (Dispatcher != null && !message.tellInRadioWhenDispatcher && !GameManager.HandlingUserInput)
            {
                //this is temporary change to not spam while moving many units
                return;
            }

            TellOnRadioRoutine(message, messageParameter: messageParameter, important: important);
        }

        /// <summary>
        /// Just say some message on radio using message paramters 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageParameter"></param>
        /// <param name="important"></param>
        private void TellOnRadioRoutine(RadioMessage message, string messageParameter = null, bool important = false)
        {
            // The index defaults to 1 for messages without voice, so their tooltip id ends in
            // "_1".
            int audioIndex = 1;

            if (message != null)
            {

                if (message.useVoice)
                {
                    if (Squad == null || Squad.GetDriver() == null)
                    {
                        Debug.LogError("TellOnRadioRoutine squad==null || squad.GetDriver() == null");
                        return;
                    }
                    AudioClip[] audios;
                    if (Squad.GetDriver().appearance.appearance.GetSex() == PeopleEnums.Sex.MALE)
                    {
                        audios = message.GetAudioMale(Squad.GetDriver().appearance.appearance.VoiceSet);
                    }
                    else
                    {
                        audios = message.GetAudioFemale(Squad.GetDriver().appearance.appearance.VoiceSet);
                    }
                    if (audios != null && audios.Length > 0)
                    {
                        // The upper bound is exclusive, so the index ranges over 0..Length-1. With
                        // voice, the tooltip key follows the chosen clip.
                        audioIndex = UnityEngine.Random.Range(0, audios.Length);
                        AudioManager.instance.PlayAudio(audios[audioIndex], AudioManager.MuteReason.UNIT, false, true, message);
                    }
                    else
                    {
                        Debug.LogWarningFormat("No audio for message '{0}'", message.id);
                    }
                }
                string tooltipId = "rvoice_" + message.id + "_" + audioIndex;

                if (!message.EditorTryFix)
                {
                    //this code is for tools
                    tooltipId = "rvoice_" + message.id + "_" + audioIndex;
                }
                else
                {
                    //currently work only for management editor
                    int tempIndex = Mathf.Clamp(audioIndex, message.TranslateStartIndex, message.TranslateEndIndex);
                    tooltipId = "rvoice_" + message.id + "_" + tempIndex;

                }

                if (message.useTooltip)
                {
                    if (message.toolTipStay)
                    {
                        // Staying tooltips remain shown while the condition from
                        // GetWaitUntilTooltip holds.
                        radioTooltip.ShowRadioTooltip(tooltipId, GetWaitUntilTooltip(message.id), null, important);
                    }
                    else
                    {
                        radioTooltip.ShowRadioTooltip(tooltipId, null, messageParameter, important);
                    }
                }

                if (message.useRadioBar)
                {
                    radioBar.NewReport(message, tooltipId, transform, important);
                }
            }
            else
            {
                Debug.LogError("message == null");
            }
        }
        /// <summary>
        /// Called when the unit status changes to send proper message on radio
        /// </summary>
        /// <param name="statusType"></param>
        public void TellOnRadioBaseOnStatus(UnitStatusType statusType)
        {
            //we split the response to the change in two phases:
            //1. to update our internal record of what unit do
            //2. we wait one frame and then fire the speak logic - it worked because it waits till all dispatchers polled units states
            //so the logic can decide if it is dispatcher unit not
            if (ChaseTask.ChaseTaskFollowUpdateTask)
            {
     
                //Sometimes the chase task resets
                Debug.Log("preventym StartChase when not  need");
                return;
            }
            // Status changes in the first second of duty are silenced, so units do not all talk at
            // once on start.
            if(Time.time - GameManager.instance.HelpTimeStartDuty < 1)
            {
                Debug.Log("preventym start duty tell on radio");
                return;
            }



            // Only the latest status in a frame is spoken. A pending utterance is cancelled and
            // replaced.
            if (cWaitFrameTellOnRadioBaseOnStatus != null)
            {
                this.taskExecuter.StopCoroutine(cWaitFrameTellOnRadioBaseOnStatus);
                cWaitFrameTellOnRadioBaseOnStatus = null;
            }
            // StartCoroutine fails on an inactive object, so inactive units skip speaking.
            if (taskExecuter.gameObject.activeSelf)
            {
                this.cWaitFrameTellOnRadioBaseOnStatus = this.taskExecuter.StartCoroutine(waitFrameTellOnRadioBaseOnStatus(statusType));
            }
        }
        Coroutine cWaitFrameTellOnRadioBaseOnStatus;
        IEnumerator waitFrameTellOnRadioBaseOnStatus(UnitStatusType statusType)
        {
            yield return new WaitForEndOfFrame();
            this.TellOnRadioBaseOnStatusAfterFrame(statusType);
            this.cWaitFrameTellOnRadioBaseOnStatus = null;
        }
        UnitStatusType statusTypeLAstTellOnRadioBaseOnStatusAfterFrame;
        public void TellOnRadioBaseOnStatusAfterFrame(UnitStatusType statusType)
        {
            // The same status twice in a row is spoken only once.
            if (statusTypeLAstTellOnRadioBaseOnStatusAfterFrame != statusType)
            {
                this.statusTypeLAstTellOnRadioBaseOnStatusAfterFrame = statusType;
                TellOnRadioBaseOnStatusNow(statusType);
            }
            
        }
        private void TellOnRadioBaseOnStatusNow(UnitStatusType statusType)
        {
            switch (statusType)
            {
                case UnitStatusType.GOING_TO_INCIDENT:
                    TellOnRadioGoToIncident(); break;
                case UnitStatusType.CHASING:
                    // Units whose vehicle cannot chase do not announce a chase.
                    if (Squad != null && Squad.VehicleType.ChaseProficiency > 0)
                    {
                        TellOnRadioChaseStarted();
                    }
                    break;
                case UnitStatusType.GOING:
                    TellOnRadioGo(); break;
                case UnitStatusType.GOING_TO_BASE:
                    TellOnRadioReturningToBase(); break;
                case UnitStatusType.IMMOBILIZED:
                    TellOnRadioStuck(); break;
            }
        }

        /// <summary>
        /// Unit done task and back to starting position.
        /// Ie. Arrested a suspect, etc. 
        /// </summary>
        public void TellOnRadioResolved()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("resolved"), true);
        }
        /// <summary>
        /// Unit is overwhelmed by the current situation
        /// and needs additional monitor that is police unit request
        /// </summary>
        public void TellOnRadioPoliceReq()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("polreq"), false);
        }
        /// <summary>
        /// Unit is returning to base for any reason
        /// </summary>
        public void TellOnRadioReturningToBase()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("rtb"), true);
        }
        /// <summary>
        /// Police unit is impossibilized and dispatcher complians about it
        /// </summary>
        public void TellOnRadioStuck()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("stuck"), true);
        }
        /// <summary>
        /// Police unit stucks in snow/sand
        /// </summary>
        public void TellOnRadioStuckInSnow()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("stuckInSnow"), true);
        }
        /// <summary>
        /// Police unit goes in defined direction
        /// </summary>
        public void TellOnRadioGo()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("go"), true);
        }
        /// <summary>
        /// Police unit initiated chase
        /// </summary>
        public void TellOnRadioChaseStarted()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("chase_start"), true);
        }
        /// <summary>
        /// Police unit heading to the incident
        /// </summary>
        public void TellOnRadioGoToIncident()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("goToIncident"), true);
        }

        /// <summary>
        /// Unit is waiting signal
        /// </summary>
        public void TellOnRadioWaitingForBackup()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("waiting_backup"), false);
        }
        /// <summary>
        /// Notify that hard resistance occured while arresting
        /// </summary>
        public void TellOnRadioOfficerDown()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("officerdown"), false, important: true);
        }

        /// <summary>
        /// Medicuniform archieved input that ony medicuniform can help with
        /// </summary>
        public void TellOnRadioMedTransport()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("medical"), false);
        }

        public void TellOnRadioPolMedFireRequire(Scene.SceneType sceneType)
        {
            if (sceneType == Scene.SceneType.MEDICAL)
            {
                TellOnRadioMedReq();
            }
            else if (sceneType == Scene.SceneType.POLICE)
            {
                TellOnRadioPoliceReq();
            }
            else if (sceneType == Scene.SceneType.FIRE)
            {
                TellOnRadioFireMenNeedBackUp();
            }
        }

        public void TellOnRadioFireMenNeedBackUp()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("fire"), false);
        }

        /// <summary>
        /// Medical should be the one who needs transport
        /// </summary>
        public void TellOnRadioMedTransReq()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("medtranreq"), false);
        }

        public void TellOnRadioMedReq()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("medreq"), false);
        }
        /// <summary>
        /// When the police/fire/paramedic is awaiting for its final decision
        /// to pick up resolve given by priority list or resolve list.
        /// </summary>
        public void TellOnRadioChoose()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("choose"), true);
        }
        /// <summary>
        /// Unit needs to transport to another place action for dispatcher
        /// But the required unit is busy or not available
        /// </summary>
        public void TellOnRadioUnable()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("unable"), true);
        }
        /// <summary>
        /// To many unit on action - very annoying and unrational - it destroys the realizm of the game
        /// </summary>
        public void TellOnRadioTooManyUnitOnSite()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("toomany"), false);
        }

        /// <summary>
        /// Blah blah blah for a no reason call
        /// </summary>
        public void TellOnRadioWhyWeCameHere()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("wtf"), false);
        }
        /// <summary>
        /// Your order is cancelled
        /// </summary>
        public void TellOnRadioOrderCancelled()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("cancelled"), true);
        }

        public void TellOnRadioCallAllUnits()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("callall"), true);
        }

        public void TellOnRadioReinforcement()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("reinforcement"), false);
        }

        public void TellOnRadioChecked()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("checked"), false);
        }

        public void TellOnRadioPolTransReq()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("poltransreq"), false);
        }

        public void TellOnRadioRoger()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("roger"), false);
        }

        public void TellOnRadioBillGiven()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("billgiven"), false);
        }

        public void TellOnRadioUnderFire()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("underfire"), false);
        }

        public void TellOnRadioInPrison()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("inprison"), false);
        }

        public void TellOnRadioInHospital()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("inhospital"), false);
        }

        [Obsolete("Not implemented in radio massages libary")]
        public void TellOnRadioOffDuty()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("offduty"), false);
        }

        public void TellOnRadioPatrolOnWay()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("patrolonway"), true);
        }

        public void TellOnRadioFinishSearch()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("finishSearch"), false);
        }

        public void TellOnRadioDoctorNeeded()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("doctorNeeded"), false);
        }

        public void TellOnRadioOutOfWater()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("need_water"), false);
        }

        public void TellOnRadioCantInj()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("cant_inj"), false);
        }

        public void TellOnRadioAttacked()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("attacked"), false);
        }

        public void TellOnRadioDeployStart()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("deploy_start"), false);
        }

        public void TellOnRadioDeployEnd()
        {
            switch (squad.Type)
            {
                case ManagementObject.ObjectType.FIRE:

                    TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("deploy_firestation"), false);
                    break;
                case ManagementObject.ObjectType.MEDICAL:

                    TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("deploy_medstation"), false);
                    break;
                case ManagementObject.ObjectType.POLICE:

                    TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("deploy_polstation"), false);
                    break;
            }

        }

        /// <summary>
        /// It is impossible due weather
        /// </summary>
        public void TellOnRadioImpossibleDoToWeather()
        {
            TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("immobilizedByWeather"), true);
        }

        /// <summary>
        /// Spotted incident
        /// </summary>
        public void TellOnRadioSpotted(string incidentID)
        {
            // The spotted message is throttled to once per five seconds per unit.
            if (Time.time - timeSpotted > timeSpottedCanSayAgain)
            {
                timeSpotted = Time.time;
                string parameter = LEManager.Get(string.Format("incident.{0}.{1}", incidentID, incidentID));
                TellOnRadio(ScriptableObjectLibrary.instance.radioMessageLibrary.GetMessage("spotted"), true, parameter);
            }
        }
        #endregion Radio messages

        #region To update dispatcher

        public virtual ITaskWithDestination GetMoveTask(Vector3 target, bool exactPosition = false, bool fromPatrolTask = false)
        {
            return new MapMoveTask(this, target, true, exactPosition:exactPosition, _fromPatrolTask:fromPatrolTask);
        }
        public virtual GenericTask GetMoveTask(IFollowable target)
        {
            return new MapMoveTask(this, target.AttachedToNode);
        }
        #endregion To update dispatcher
        #region IRuntimeChangingSortingOrder
        /// <summary>
        /// Event SetSortingOrderChange of the IRuntimeChangingSortingOrder interface
        /// </summary>
        public event Action SetSortingOrderChange;
        // Implementatio of invoke event SetSortingOrderChange
        public void InvokeEventSetSortingOrderChange()
        {
            SetSortingOrderChange?.Invoke();
        }
        #endregion IRuntimeChangingSortingOrder

        /// <summary>
        /// Get units priority in AZ order and CreationPriority order in case of the same priority
        /// </summary>
        /// <param name="x">Unit object</param>
        /// <param name="y">Unit object</param>
        /// <returns>0 - whether the objects are equal; -1 - if the first object
        /// is greater; 1 - if the second one is greater.</returns>
        public int Compare(Unit x, Unit y)
        {
            // Temp valaribles for store score when compare units 
            var xIntPriority = -1;
            // Both scores start at -1 so a unit without status ties with others rather than taking
            // a status score.
            var yIntPriority = -1;
            // Comparening by state when sorting button is active
            if (GameManager.instance != null && GameManager.instance.InGameUI.unitsList.IsSortingByPriorityEnable)
            {
                var multiplayer = GameManager.instance.InGameUI.unitsList.ReversedSortingByPriority ? -1 : 1;
                if (x != null && x.Status != null && x.Status.currentState != null)
                {
                    // The status enum value is scaled by 10000 so it outweighs the other criteria.
                    // The multiplier flips the order when reversed sorting is on.
                    xIntPriority = (int)x.Status.currentState.UnitStatus * 10000 * multiplayer;
                }
                if (y != null && y.Status != null && y.Status.currentState != null)
                {
                    yIntPriority = (int)y.Status.currentState.UnitStatus * 10000 * multiplayer;
                }
            }
            // Comparening by first letter of squad name when sorting button is active
            if (GameManager.instance != null && GameManager.instance.InGameUI.unitsList.IsSortingByNameEnable)
            {
                var multiplayer = GameManager.instance.InGameUI.unitsList.ReversedSortingByName ? -1 : 1;
                if (x.Squad != null)
                {
                    // The first character's UTF-16 code is scaled by 1000. An empty squad name
                    // throws here.
                    xIntPriority -= x.Squad.Name[0] * 1000 * multiplayer;
                }
                if (y.Squad != null)
                {
                    yIntPriority -= y.Squad.Name[0] * 1000 * multiplayer;
                }
            }

            // Simple compareng by type of service
            if (x.Squad != null)
            {
                xIntPriority -= (int)x.Squad.Type * 100;
            }
            if (y.Squad != null)
            {
                yIntPriority -= (int)y.Squad.Type * 100;
            }

            // Compareng by priority of creationg
            if (x.Squad != null)
            {
                xIntPriority -= x.Squad.FakeIDToSorting;
            }
            if (y.Squad != null)
            {
                yIntPriority -= y.Squad.FakeIDToSorting;
            }
            // Lower score sorts later: the result is negated, so the unit with the higher combined
            // score comes first. The weights stack as status*10000, first name character*1000,
            // type*100, then the creation id. A gap in a higher-weighted field is only guaranteed
            // to win if each lower field's spread stays below that weight.
            return xIntPriority.CompareTo(yIntPriority) * -1;
        }

        /// <summary>
        /// Creates new POI and make previus POI as unavaliable
        /// </summary>
        public void DeployPoi()
        {
            if (GameManager.instance.GameMode == GameMode.DUTY
                && squad != null && squad.VehicleType != null && squad.VehicleType.DeployInto != PoiType.NONE
                && CurrentState is UnitNormalState
                && atOnsite == null
                && killedAtOnSite == null
                )
            {
                var district = GameManager.instance.CityArea.GetDistrictForPoint(transform.position.ToVector2WithoutY());
                POI poiToDeployInto;
                // Water districts and positions outside any district deploy into the city's spawn
                // points. Any other district is assumed to be an AreaDistrict.
                if (district != null && !(district is WaterDistrict))
                {
                    poiToDeployInto = (district as AreaDistrict).POI;
                }
                else
                {
                    poiToDeployInto = GameManager.instance.CityArea.SpawnPoints;
                }
                var newDeployPOI = poiToDeployInto.AddNewPoiFromUnit(this, squad.VehicleType.DeployInto);
                // The unit is hidden after deploying, so it leaves the normal state and cannot
                // deploy again.
                SetState(new UnitHideState(this, GetTaskExecuter()));
                GameManager.instance.deployedUnits.Add(newDeployPOI);
            }
        }
        #region Unit status checks for tellonradio
        /// <summary>
        /// Returns the condition which keeps the radio tooltip of the given message displayed
        /// </summary>
        /// <param name="idMessage"></param>
        /// <returns></returns>
        public Func<bool> GetWaitUntilTooltip(string idMessage)
        {
            if (idMessage == "medtranreq")
            {
                return OnSiteMedTranReq;
            }

            //wait for action operation on unit
            if (idMessage == "officerdown")
            {
                return OnSiteHaveInjurd;
            }

            //wait for action operation on unit
            if (idMessage == "medreq")
            {
                return OnSiteMedicNeed;
            }

            //wait for action operation on unit
            if (idMessage == "poltransreq")
            {
                return OnSitePolTransReq;
            }

            if (idMessage == "polreq")
            {
                return OnSiteHaveSuspectToArestAndNotHavePolice;
            }

            if (idMessage == "fire")
            {
                return OnSiteFire;
            }

            if (idMessage == "waiting_backup")
            {
                return WaitingForBackup;
            }

            // Unknown ids fall back to a condition that is always false, so the tooltip does not
            // stay.
            Debug.LogError("idMessage=" + idMessage);
            return DefaultWaitUntil;
        }

        /// <summary>
        /// Only for debug do not allow to use this
        /// </summary>
        /// <returns></returns>
        private bool DefaultWaitUntil()
        {
            Debug.LogError("not Implemnet");
            return false;
        }

        private bool OnSiteMedTranReq()
        {
            // The comparison with null catches destroyed Unity objects whose callbacks are still
            // held by a tooltip.
            if (this == null || atOnsite == null)
            {
                return false;
            }
            // The result is true when no medic squad is present, or when every medic squad is
            // full.
            bool onSceneExitsMedic = atOnsite.squads.Count(s => s.squad.Type == ManagementObject.ObjectType.MEDICAL) <= 0;
            if (!onSceneExitsMedic)
            {
                onSceneExitsMedic = atOnsite.squads.Count(s => s.squad.Type == ManagementObject.ObjectType.MEDICAL && s.squad.HasFreeSeats) <= 0;
            }

            if (onSceneExitsMedic && OnsiteLogic.RequiresMedical(atOnsite))
            {
                return onSceneExitsMedic;
            }
            return false;
        }

        private bool OnSiteMedicNeed()
        {
            if (this == null || atOnsite == null)
            {
                return false;
            }
            bool onSceneExitsMedic = atOnsite.squads.Count(s => s.squad.Type == ManagementObject.ObjectType.MEDICAL) <= 0;
            if (onSceneExitsMedic && OnsiteLogic.RequiresMedical(atOnsite))
            {
                return onSceneExitsMedic;
            }
            return false;
        }

        private bool OnSiteHaveInjurd()
        {
            if (this == null || atOnsite == null)
            {
                return false;
            }
            bool onSiteExitsInjured = OnsiteLogic.GetInjuredCount(atOnsite) > 0;
            return onSiteExitsInjured;
        }

        private bool OnSiteHaveSuspectToArestAndNotHavePolice()
        {
            if (this == null || atOnsite == null)
            {
                return false;
            }
            bool onSiteTheresIsSuspect = OnsiteLogic.GetSuspectCount(atOnsite) > 0;
            if (onSiteTheresIsSuspect)
            {
                bool onSceneExitsPolice = atOnsite.squads.Count(s => s.squad.Type == ManagementObject.ObjectType.POLICE) <= 0;
                if (onSceneExitsPolice && OnsiteLogic.RequiresPolice(atOnsite))
                {
                    return true;
                }
                return false;
            }
            // This is reached only when there are no suspects, so it returns false.
            return onSiteTheresIsSuspect;
        }

        private bool OnSitePolTransReq()
        {
            if (this == null || atOnsite == null)
            {
                return false;
            }

            bool onSceneExitsPolice = atOnsite.squads.Count(s => s.squad.Type == ManagementObject.ObjectType.POLICE && s.squad.HasFreeSeats) <= 0;
            if (onSceneExitsPolice && OnsiteLogic.RequiresPolice(atOnsite))
            {
                return true;
            }

            return false;
        }

        private bool OnSiteFire()
        {
            if (this == null || atOnsite == null)
            {
                return false;
            }

            bool a, b, notExitsFireMenAtOnsite;
            atOnsite.PoliceFireMedicNeed(out a, out b, out notExitsFireMenAtOnsite);
            return notExitsFireMenAtOnsite;
        }
        private bool WaitingForBackup()
        {
            return this.CurrentTask is GoToTheSceneAndWaitTask;
        }
        #endregion Unit status checks for tellonradio

        /// <summary>
        /// Distance from dispatcherAssignedToPlace
        /// </summary>
        /// <returns></returns>
        public float DistanceFromDispatcherAssignedPosition()
        {
            // This is the squared distance. Compare it against squared thresholds.
            return Vector3.SqrMagnitude(Squad.DispatcherAssignedToPlace - this.transform.position);
        }

        #region Virtual Methods
        /// <summary>
        ///CanGoToLocation - this is main function... do not implement over override ... 
        ///this is hardcode for Police unit
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        public virtual bool CanGoToLocation(Location loc)
        {
            // The base rule rejects water locations. Subclasses may override it.
            return !loc.IsOnWater;
        }
        #endregion CanGoToLocation

        public virtual PoiType GetPoiType()
        {
            var result = PoiType.POLICE_STATION;
            switch (Squad.Type)
            {
                case ManagementObject.ObjectType.MEDICAL:
                    result = PoiType.HOSPITAL;
                    break;
                case ManagementObject.ObjectType.FIRE:
                    result = PoiType.FIRE_STATION;
                    break;
                default:
                    result = PoiType.POLICE_STATION;
                    break;
            }
            return result;
        }


        #region Object used to event dispatcher

        /// <summary>
        /// Object used to mediate between Unit.cs and OnsiteSheetmanager when the status of the unit is changed by e.g. setting the task
        /// </summary>
        public class StatusProxy
        {
            /// <summary>
            /// Called when the status of the unit changes
            /// </summary>
            public event Action<UnitStatusType> OnStatusChanged;
            /// <summary>
            /// Invoke change to a new status
            /// </summary>
            /// <param name="_currentState"></param>
            public void StatusChanged(UnitState _currentState)
            {
                currentState = _currentState;
                if (OnStatusChanged != null)
                {
                    // The stored state is dereferenced, so passing null throws when anything is
                    // subscribed.
                    OnStatusChanged(currentState.UnitStatus);
                }
            }

            public UnitState currentState;
        }

        #endregion Object used to event dispatcher
    }
}
