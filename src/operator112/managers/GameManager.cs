/*
 * Runs one city session of the emergency-dispatch game as a scene singleton. SetCityData loads the
 * city in stages: weather, incident types and generators, squads and facilities, then the fire and
 * flood grids. StartInManagementDeployment and StartDuty then switch GameMode between MANAGEMENT
 * and DUTY. While in DUTY, Update drives the unmapped calls and the overtime penalty, and ends the
 * duty once time is up and the map is quiet. EndDuty and EndDutyCtn settle money, objectives and
 * statistics, pick the summary screen and prepare the next duty. Selection, movement and task
 * orders for units all go through the shared unitList and selectedUnits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.animation;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.generator;
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.UI;
using Assets.Scripts.General;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.menu;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.metrics;
using com.drarezo.utilities.pathfinding;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.utilities.workshop.mods;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.traffic;
using com.drarezo.worldmaker.data.weather;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace com.drarezo.operator112.managers
{


    /// <summary>
    /// InGameUI is fetched with GetComponent in Awake, so the component must sit on the same
    /// GameObject; RequireComponent makes Unity add it.
    /// </summary>
    [RequireComponent(typeof(InGameUI))]
    public class GameManager : MonoBehaviourSingleton<GameManager> {
        public GameObject qwer;
        /// <summary>
        /// Raised with the duty number each time StartInManagementDeployment switches the game into
        /// management mode.
        /// </summary>
        public event Action<int> ManagementStarted;

        /// <summary>
        /// Choice for the editor-only road drawing setting stored in howDraRoadForEditor; nothing
        /// else in this class reads it.
        /// </summary>
        public enum HowDraRoad{
            noOffroad,haftOfroad,onlnyOfroad,ofroadOnGreen
        }
        public event Action DutyStarted;
        public event Action DutyEnded;
        /// <summary>
        /// Raised in EndDutyCtn just before DutyEnded, so its subscribers always run before the
        /// general DutyEnded ones.
        /// </summary>
        public event Action DutyEndedForSM;
        /// <summary>
        /// Raised at most once per duty, the first frame Update sees duty time used up; StartDuty
        /// clears the guard flag.
        /// </summary>
        public event Action DutyTimeElapsed;
        public event Action<LevelData> LevelDataChanged;
        /// <summary>
        /// Starts with an empty delegate, so RemoveScene can invoke it without a null check.
        /// </summary>
        public event Action ZeroScenes = delegate { };
        public event Action<Unit> OnUnitSelected;

        /// <summary>
        /// UNSET after Awake, MANAGEMENT between duties and DUTY while a duty runs; Update and the
        /// selection methods branch on it.
        /// </summary>
        public GameMode GameMode { get; private set; }
        public LevelData levelData { get; private set; }
        /// <summary>
        /// Every spawned unit of the session; SpawnSquad and SpawnReinforcement add to it, and
        /// RemoveSquad hands it to the squad creator for removal.
        /// </summary>
        public List<Unit> unitList = new List<Unit>();
        /// <summary>
        /// Active incident scenes; Update's end-of-duty test needs it empty, and RemoveScene raises
        /// ZeroScenes when it empties.
        /// </summary>
        public List<Scene> sceneList = new List<Scene>();
        public List<Incident> incidentList = new List<Incident>();
        /// <summary>
        /// Calls not yet tied to a scene; Update calls Iterate on each one every duty frame,
        /// walking backwards so null entries can be removed in place.
        /// </summary>
        public List<Conversation> unmappedCalls = new List<Conversation>();
        /// <summary>
        /// Units currently selected by the player; the order helpers (move, patrol, siren, go to
        /// scene) apply to every entry.
        /// </summary>
        public List<Unit> selectedUnits = new List<Unit>();
        public Conversation displayedConversation = null;

        /// <summary>
        /// Cleared at the end of each duty in EndDutyCtn.
        /// </summary>
        public Dictionary<string, Conversation> conversationsPlayedThisDuty = new NiceDictionary<string, Conversation>();

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private bool showInfrastructure = true;
        public float finalOpinion;

        //Managers
        public DispatchersManager DispatchersManager { get; private set; }

        public Incident activeSearch;
        public Scene activeSearchScene;

        public CityTileMap cityGameObject;

        public WeatherForecast Weather { get; private set; }
        public DutyConditions DutyConditions { get; private set; }
        public IncidentTypes IncidentTypes { get; private set; }
        public IIncidentGenerator IncidentsGenerator { get; private set; }
        public PerDistrictIncidentGenerator WaterIncidentsGenerator { get; private set; }
        public CityArea CityArea;
        public CityDataFuncLibrary CityDataFuncLibrary { get; private set; }
        public ScenarioConversations ScenarioConversations { get; private set; }
        public IncidentSpawner IncidentSpawner { get; private set; }
        /// <summary>
        /// Created with the manager itself, so it exists before Awake calls its own Awake and is
        /// never null in OnDestroy.
        /// </summary>
        public FacilitiesManager FacilitiesManager = new FacilitiesManager();
        public com.drarezo.operator112.gamelogic.incidents.TwitchIncidentGenerator TwitchIncidentGenerator;
        private SquadMarkerCreator squadCreator;
        public UserInput userInput;
        private bool clickTimerRunning = false;

        //UI
        public InGameUI InGameUI { get; private set; }
        /// <summary>
        /// squadsHolder is the parent for spawned unit objects; StartDuty expects incidentsHolder
        /// to have no children when a duty begins.
        /// </summary>
        public Transform squadsHolder, incidentsHolder, onsiteSceneHolder;
        public IncidentInfo incidentInfo;
        public RadioBar radioBar;

        public RoadblockJamController roadblockJamController;

        /// <summary>
        /// Created in Awake and exposed read-only.
        /// </summary>
        public EventQueue EventQueue { get; private set; }

        /// <summary>
        /// Built in SetCityData from the city map and current weather; Update reads its fire and
        /// flood grids for the end-of-duty test.
        /// </summary>
        public GridsParent GridsParent { get; private set; }

        public MapLayerList mapLayers;
        public BigFireCurvesConfig bigFireCurvesConfig;

        /// <summary>
        /// Handles from StartChangingWeather, kept so StopChangingWeather can stop them at duty
        /// end.
        /// </summary>
        private List<Coroutine> weatherChangeCoroutines = new List<Coroutine>();

        /// <summary>
        /// Call ids passed to ScenarioConversations.LoadAllCallLoadAll during SetCityData when the
        /// loadtextCallsInLoading option is on.
        /// </summary>
        [SerializeField]
        public List<string> idCallsToLoadWhenLoading = new List<string>();

        /// <summary>
        /// Level-relative start time of the current duty, used for the wall-time duration sent with
        /// end-of-duty analytics.
        /// </summary>
        private float dutyStartTime;
        private bool dutyTimeElapsedInvokedOnThisDuty;

        /// <summary>
        /// Parallel to campaneCityNameToCarrerPointOnStartInt: the entry at index i of one list
        /// pairs with index i of the other.
        /// </summary>
        [SerializeField]
        public List<string> campaneCityNameToCarrerPointOnStartString = new List<string>();
        [SerializeField]
        public List<int> campaneCityNameToCarrerPointOnStartInt = new List<int>();

        /// <summary>
        /// Editor-tuning values with no reads in this class.
        /// </summary>
        public HowDraRoad howDraRoadForEditor;
        public int countWaitFrameEditor = 500;
        public int roadClassEditor = 10000;
        public float roadClassEditorColor = 40f;

        /// <summary>
        /// Units deployed at points of interest during the duty; EndDuty removes each from its POI
        /// and returns the unit to normal state.
        /// </summary>
        public List<DeployedUnitInfo> deployedUnits = new List<DeployedUnitInfo>();
        public bool stopAddingCarrerPointsOnSumary;
        public VideoManager VideoManager;

        /// <summary>
        /// Handles for the two IncidentSpawner coroutines; StartDuty logs an error if either is
        /// still set, and the public ...SetNull methods clear them.
        /// </summary>
        private Coroutine removeTimeCorutine;
        private Coroutine generateIncidentsOverTime;
        private float timeStartGenerateIncidentsOverTime;

        /// <summary>
        /// Mono heap and used-memory snapshots taken at StartDuty; DebugLogStaticVariable stores
        /// the growth since then in the two difference fields.
        /// </summary>
        private long heapSizeOnStartDuty;
        private long heapSizeUseStartDuty;
        private long heapSizeDifrens;
        private long heapSizeUseDifrens;

    		/// <summary>
    		/// Looks up the city in the parallel name list and returns the paired number. With
    		/// names ["A","B"] and values [10,20], "B" gives 20. A size mismatch between the lists,
    		/// or an unknown city, logs an error and returns 0.
    		/// </summary>
    		public int CarrerPointOnStartForCampane(string cityName){
    			if(campaneCityNameToCarrerPointOnStartString.Count!=campaneCityNameToCarrerPointOnStartInt.Count){
    				Debug.LogError("shoud be equals fix this "+ 
    					"campaneCityNameToCarrerPointOnStartString.Count != "+
                        "campaneCityNameToCarrerPointOnStartInt.Count");
    				return 0;
    			}
    			for(int i=0;i<campaneCityNameToCarrerPointOnStartString.Count;i++){
    				if(campaneCityNameToCarrerPointOnStartString[i]==cityName){
    					return campaneCityNameToCarrerPointOnStartInt[i];
    				}
    			}
    			Debug.LogError("no name of cityName="+cityName);
    			return 0;
    		}

        /// <summary>
        /// Sets up the parts that do not depend on a city: duty length from config, the squad
        /// creator, input, the roadblock controller and the event queue. Awake also subscribes to
        /// the static weather events of LevelDataHelper, which OnDestroy must undo.
        /// </summary>
        protected override void Awake()
        {
            Debug.Log("AwakeGameManager");
            base.Awake();
            GameMode = GameMode.UNSET;
            TimeController.SetDutyTime(Config.instance.devConfig.game.dutyTime);
            squadCreator = new SquadMarkerCreator();
            userInput = new UserInput();

            // This device name turns on the static handheld input mode of UserInput.
            if (SystemInfo.deviceName == "STEAMDECK")
            {
                UserInput.steamDeckStatic = true;
            }

            FacilitiesManager.Awake();

            InGameUI = GetComponent<InGameUI>();
            roadblockJamController = new RoadblockJamController();
            // The roadblock controller is ticked by UpdateSystem instead of by this component's
            // Update.
            UpdateSystem.AddUpdateable(roadblockJamController);
            EventQueue = new EventQueue();

            // Needed by LogExitState and EndDutyCtn, which report the kind of exit and the summary
            // status.
            exitState = new LogExitState();

            // Static events keep a reference to this instance; without the matching removal in
            // OnDestroy, a destroyed manager would still receive weather updates.
            LevelDataHelper.WeatherTimeChanged += OnWeatherTimeChanged;
            LevelDataHelper.WeatherForecastChanged += NewWeather;
            DispatchersManager = new DispatchersManager();
        }

        /// <summary>
        /// Reverses Awake and SetCityData: it drops the static weather handlers, deinitialises the
        /// generators, the dispatchers and the exit logger, and removes the story-module handlers
        /// and the camera zoom handler added in StartDuty.
        /// </summary>
        protected override void OnDestroy()
        {
            LevelDataHelper.WeatherTimeChanged -= OnWeatherTimeChanged;
            LevelDataHelper.WeatherForecastChanged -= NewWeather;
            if (IncidentsGenerator != null)
            {
                IncidentsGenerator.Deinit();
            }
            if (WaterIncidentsGenerator != null)
            {
                WaterIncidentsGenerator.Deinit();
            }
            if (DispatchersManager != null)
            {
                DispatchersManager.Deinit();
            }
            if (exitState != null)
            {
                exitState.Deinit();
            }
            FacilitiesManager.OnDestroy();

            if (levelData != null)
            {
                foreach (StoryModule storyModule in levelData.storyModulesList)
                {
                    storyModule.UnsetHandlers();
                }
            }
            // The camera singleton may already be gone during teardown, so the zoom handler is
            // only removed when it still exists.
            if (MonoBehaviourSingleton<CameraManager>.instance != null) 
            {
                GameCamera gameCam = MonoBehaviourSingleton<CameraManager>.instance.GameCamera;
                gameCam.OnZoomChanged -= PathLineFactory.ChangeLineWidth;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Applies one of the forecast's time slots. The index is stored even when no forecast is
        /// loaded yet, so a later NewWeather can rely on it.
        /// </summary>
        private void OnWeatherTimeChanged(int time)
        {
            currentWeatherTime = time;
            if (Weather == null)
            {
                return;
            }
            UnitsWeatherPenalty.Evaluate(unitList, Weather, time);
            // windDir holds degrees. At 90 degrees, cos is 0 and sin is 1, so the shader gets (-1,
            // 0, 0) * 2 = (-2, 0, 0), a wind pointing opposite to the forecast direction.
            float angle = Mathf.Cos(Weather.windDir[time] * Mathf.PI / 180) ;
            float sin = Mathf.Sin(Weather.windDir[time] * Mathf.PI / 180) ;
            ShaderUtils.SetWindDirection(new Vector3(-sin, 0, -angle) * WIND_FORCE_TO_ANIM);
        }

        private const float WIND_FORCE_TO_ANIM = 2;
        /// <summary>
        /// Handler for a new forecast. The first forecast creates DutyConditions together with
        /// levelData, and later ones only update it. The time slot goes back to 0 and the weather
        /// penalties on units are evaluated again.
        /// </summary>
        private void NewWeather(WeatherForecast weather)
        {
            if(DutyConditions == null)
            {
                DutyConditions = new DutyConditions(weather, levelData);
            }
            else
            {
                DutyConditions.NewWeather(weather);
            }
            Weather = weather;
            currentWeatherTime = 0; 
            UnitsWeatherPenalty.Evaluate(unitList, Weather, 0);
        }
    			
    		public int currentWeatherTime;

        /// <summary>
        /// Per-frame driver. In DUTY it steps calls, applies overtime rules, may end the duty and
        /// advances the duty clock. User input is handled in every mode, inside the static flag
        /// window.
        /// </summary>
        private void Update()
        {
            if(GameMode == GameMode.DUTY)
            {
                for(int i = unmappedCalls.Count - 1; i >= 0; --i)
                {
                    if(unmappedCalls[i] == null)
                    {
                        Debug.LogError("Unmapped call is null");
                        unmappedCalls.RemoveAt(i);
                        continue;
                    }
                    //Iterate is a coroutine - no further calling here
                    unmappedCalls[i].Iterate();
                }

                // From here on the duty has run over its planned length.
                if (TimeController.DutyTime <= TimeController.TimeSinceDutyStart) 
                {
                    AddOvertimePenalty();
                    if (DutyTimeElapsed != null && !dutyTimeElapsedInvokedOnThisDuty)
                    {
                        DutyTimeElapsed();
                        dutyTimeElapsedInvokedOnThisDuty = true;
                    }

                    bool dutyEnded = false;
                    // The duty ends only when no scenes remain, no call is rolling in the call
                    // window, nothing is burning, and more than 10 real seconds have passed since
                    // the last spawn attempt. Null entries still count in sceneList here and are
                    // removed just below, so the test can pass on a later frame.
                    if (sceneList.Count == 0 && !MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.IsRollingConversation &&
                        GridsParent.FireGrid.BurningTiles.Count <= 0 && Time.realtimeSinceStartup - IncidentSpawner.TimeSinceLastSpawnSceneInvoke > 10)
                    {
                        if (GridsParent.FloodGrid == null || !GridsParent.FloodGrid.IsFloodOnMap)
                        {
                            // An opinion of 0 or below turns the forced end into a lost game.
                            bool lost = levelData.activeStatistics.GetOpinion <= 0;
                            EndDuty(lost);
                            dutyEnded = true;
                        }
                    }

                    // The clean-up is skipped on the frame the duty ended, because EndDuty has
                    // already changed the game's state.
                    for(int i = sceneList.Count - 1; !dutyEnded && i >= 0; --i)
                    {
                        if(sceneList[i] == null)
                        {
                            sceneList.RemoveAt(i);
                        }
                    }
                }
                DispatchersManager.CustomUpdate();
                // The duty clock advances by the game-time delta, so pausing or changing speed
                // scales it.
                TimeController.SetTimeSinceDutyStart(TimeController.TimeSinceDutyStart + TimeController.GameTimeDelta);
            }
            // The static flag is true only while HandleInput runs, so code called from input
            // handling can tell it apart from other callers.
            handlingUserInput = true;
            userInput.HandleInput();
            handlingUserInput = false;
        }

        /// <summary>
        /// Used only on HARD and EXPERT. At most once per configured interval of duty time, it
        /// overwrites the statistics' penalty with a value for all overtime so far, not an amount
        /// added to it.
        /// </summary>
        private void AddOvertimePenalty()
        {
            if (levelData == null || levelData.activeStatistics == null)
            {
                Debug.LogWarning("level data or level data statistics is null");
                return;
            }
            if ((levelData.dificulty != LevelData.Dificulty.HARD && levelData.dificulty != LevelData.Dificulty.EXPERT) ||
                TimeController.TimeSinceDutyStart - timeSinceLastOvertimePenaltySet <=
                Config.instance.devConfig.game.economy.OvertimePenaltyConfig.overtimePenaltyInterval)
            {
                return;
            }

            timeSinceLastOvertimePenaltySet = TimeController.TimeSinceDutyStart;
            levelData.activeStatistics.OvertimePenalty = GetOvertimePenalty();

            if (Config.instance.devConfig.game.economy.OvertimePenaltyConfig.showPenaltyLogs)
                Debug.LogFormat("Overtime Penalty: {0}", levelData.activeStatistics.OvertimePenalty);
        }

        /// <summary>
        /// The overtime fraction of the planned duty multiplied by the cost of squads in the field,
        /// rounded. With a duty of 600, 720 elapsed and costs of 1000: (720-600)/600*1000 = 200.
        /// </summary>
        private int GetOvertimePenalty()
        {
            return Mathf.RoundToInt((TimeController.TimeSinceDutyStart - TimeController.DutyTime) / TimeController.DutyTime * LevelDataHelper.GetCostsOfSquadsInField());
        }

        private static bool handlingUserInput;
        public static bool HandlingUserInput { get { return handlingUserInput; } }

        /// <summary>
        /// Duty time of the last penalty update; StartDuty resets it to 0.
        /// </summary>
        private float timeSinceLastOvertimePenaltySet;
        //Input
        internal void CreateUnitGroup(int pressedDigit)
        {
            if (selectedUnits.Count > 0 || levelData.unitGroups[pressedDigit] == null)
            {
                foreach (Unit unit in unitList)
                {
                    if(unit.Squad.groupIds.Contains(pressedDigit))
                    {
                        unit.Squad.groupIds.Remove(pressedDigit);
                        unit.UpdateGroups();
                    }
                }
                // A non-null list is needed here, because the loop below calls Contains and Add on
                // it.
                levelData.unitGroups[pressedDigit] = new List<Squad>();
            }

            for (int i = 0; i < selectedUnits.Count; ++i)
            {
                Squad squad = selectedUnits[i].Squad;
                if (!levelData.unitGroups[pressedDigit].Contains(squad))
                {
                    squad.groupIds.Add(pressedDigit);
                    selectedUnits[i].UpdateGroups();
                    levelData.unitGroups[pressedDigit].Add(squad);
                }
            }
        }

        /// <summary>
        /// Replaces the selection with every living unit whose squad is in the group. Destroyed
        /// squads are pruned first, and only the last unit selected gives the radio call-all
        /// message.
        /// </summary>
        public void SelectUnitGroup(int pressedDigit)
        {
            if (levelData.unitGroups[pressedDigit] != null)
            {
                levelData.unitGroups[pressedDigit].RemoveAll(s => s == null);

                DeselectAllUnits();
                Unit lastSelectedUnit = null;
                // Units with no group ids cannot belong to any group, so they are skipped before
                // the squad search.
                foreach (Unit unit in unitList.Where(u => u.Squad.groupIds.Count > 0))
                {
                    bool selected = levelData.unitGroups[pressedDigit].Any(squad => unit.Squad == squad);
                    if(selected)
                    {
                        SelectUnitWithoutDeselect(unit);
                        lastSelectedUnit = unit;
                    }
                }
                if(lastSelectedUnit != null)
                {
                    lastSelectedUnit.TellOnRadioCallAllUnits();
                }
            }
        }

        public void SelectedUnitsMove(Vector3 position)
        {
            foreach (Unit unit in selectedUnits)
            {
                MoveUnit(unit, position);
            }
        }

        /// <summary>
        /// Sends one unit to a point. A unit that is not at a scene moves right away. A unit at a
        /// scene must be allowed to interrupt it and then moves once its squad has left. Otherwise
        /// it reports on the radio whether weather or the scene is keeping it.
        /// </summary>
        public void MoveUnit(Unit unit, Vector3 position, bool takeFromDispatcher = true)
        {
            var os = unit.atOnsite;
            if (os == null)
            {
                // take out of menu + dispatcher
                unit.MoveToPosition(position, takeFromDispatcher);

                // remember
                if (takeFromDispatcher)
                {
                    // The target becomes the unit's normal-state position only when it is taken
                    // from its dispatcher.
                    unit.SetNormalStatePosition(position);
                }
            }
            else
            {
                if (os.CanInterruptScene(unit.Squad))
                {
                    os.SquadLeave(unit.Squad, () =>
                    {
                        unit.MoveToPosition(position, takeFromDispatcher);
                    }, position);
                }
                else if (unit.IsImmobilizedByWeather)
                {
                    unit.TellOnRadioImpossibleDoToWeather();
                }
                else
                {
                    unit.TellOnRadioUnable();
                }

            }
        }

        /// <summary>
        /// Adds a move to each selected unit's task queue without the scene-leave handling that
        /// MoveUnit does.
        /// </summary>
        public void SelectedUnitsQueuedMove(Vector3 position)
        {
            foreach (Unit unit in selectedUnits)
            {
                unit.EnqueueMoveTask(position, true);
            }
        }

        /// <summary>
        /// Units at a scene are skipped, so the siren only goes on for units already on the road.
        /// </summary>
        public void SelectedUnitsSirenMove()
        {
            foreach (Unit unit in selectedUnits)
            {
                if (unit.atOnsite == null)
                {
                    unit.TurnOnSiren();
                }
            }
        }

        public void SelectedUnitsPatrol()
        {
            foreach (Unit unit in selectedUnits)
            {
                unit.EnqueuePatrolTask();
            }
        }

        /// <summary>
        /// Adds a solve task to each selected unit's queue without aborting current tasks or
        /// leaving a scene.
        /// </summary>
        public void EnqueueScene(Scene scene)
        {
            Debug.Log("enqueuing " + scene.IncidentScene.id);
            if (selectedUnits.Any())
            {
                foreach (Unit unit in selectedUnits)
                {
                    unit.EnqueueSolveIncidentTask(scene, false);
                }
            }
        }

        /// <summary>
        /// Units already at this scene's onsite are left out, so pressing the order twice does not
        /// pull them away from the scene and back.
        /// </summary>
        public void GoToScene(Scene scene)
        {
            Debug.Log("going to " + scene.IncidentInstance.Type.id);
            if (selectedUnits.Any())
            {
                MoveUnitsToScene(selectedUnits.Where(u => u.atOnsite != scene.Onsite), scene, "aar_squad_order_solve", LEManager.Get("text.aar.aar_the_operator"));
            }
        }

        /// <summary>
        /// Orders units to solve a scene through EnqueueTask. An after-action entry is written for
        /// each unit only when both the report key and the dispatcher name are given.
        /// </summary>
        public void MoveUnitsToScene(IEnumerable<Unit> units, Scene scene, string aarKey = "aar_squad_order_solve", string dispatcher = null, bool takeFromDispatcher = true)
        {
            EnqueueTask(units, u =>
            {
                if (aarKey != null && dispatcher != null)
                {
                    scene.IncidentScene.AddAarFormat(aarKey, dispatcher, u.Squad.Name, scene.IncidentScene.Name);
                }
                return new SolveSceneTask(u, scene, u.Squad);
            }, aarKey, takeFromDispatcher);
        }

        public void GoToSceneAndWait(Scene scene)
        {
            if (selectedUnits.Any())
            {
                MoveUnitsToSceneAndWait(selectedUnits.Where(u => u.atOnsite != scene.Onsite), scene, "aar_squad_order_solve", LEManager.Get("text.aar.aar_the_operator"));
            }
        }

        /// <summary>
        /// Same flow as MoveUnitsToScene, but each unit gets a task to reach the scene and wait
        /// instead of solving it.
        /// </summary>
        public void MoveUnitsToSceneAndWait(IEnumerable<Unit> units, Scene scene, string aarKey = "aar_squad_order_solve",
            string dispatcher = null, bool takeFromDispatcher = true)
        {
            EnqueueTask(units, u => {
                if (aarKey != null && dispatcher != null)
                {
                    scene.IncidentScene.AddAarFormat(aarKey, dispatcher, u.Squad.Name, scene.IncidentScene.Name);
                }
                return new GoToTheSceneAndWaitTask(scene, u);
            }, aarKey, takeFromDispatcher);
        }

        /// <summary>
        /// Shared order path. For each unit it builds the task, then either applies it at once or
        /// first has the squad leave its current scene. By default, applying it aborts the unit's
        /// queued tasks and takes it from its dispatcher.
        /// </summary>
        public void EnqueueTask(IEnumerable<Unit> units, Func<Unit, ITask> taskGenerator, 
            string aarKey = null, bool takeFromDispatcher = true, bool abortAllTasks = true)
        {
            foreach (Unit unit in units)
            {
                OnsiteScene os = unit.atOnsite;
                // The generator runs for every unit before the onsite check, so its side effects,
                // such as the report entry in MoveUnitsToScene, happen even for a unit that then
                // reports it is unable.
                var task = taskGenerator(unit);

                Action<Unit> execSolve = u =>
                {
                    if (abortAllTasks)
                    {
                        u.AbortAllTasks();
                    }
                    u.TakeUnit(takeFromDispatcher);
                    u.TryEnqueueTask(task);
                };

                if (os == null)
                {
                    execSolve(unit);
                }
                else
                {
                    if (os.CanInterruptScene(unit.Squad))
                    {
                        // Only solve tasks pass a destination to SquadLeave; other task types
                        // leave with a null position.
                        Vector3? scenePos = null;
                        SolveSceneTask task1 = task as SolveSceneTask;
                        if (task1 != null)
                        {
                            scenePos = task1.scene.transform.position;
                        }
                        os.SquadLeave(unit.Squad, () => execSolve(unit), scenePos);
                    }
                    else
                    {
                        unit.TellOnRadioUnable();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selection to the next living unit after the selected unit at idx in unitList,
        /// wrapping past the end. With [A,B,C] and C selected, next is A, or B if A is dead.
        /// Nothing happens when nothing is selected or every unit is selected.
        /// </summary>
        public void SelectNextUnit(int idx = 0)
        {
            if (unitList.All(u => u.IsDead))
            {
                Debug.LogError("There is no unit to select, all units are dead");
                return;
            }

            if(selectedUnits.Count > 0 && selectedUnits.Count != unitList.Count)
            {
                for(int i = 0; i < unitList.Count; ++i)
                {
                    if(unitList[i] == selectedUnits[idx])
                    {
                        int next = i + 1;
                        if(next == unitList.Count)
                        {
                            next = 0;
                        }
                        while(unitList[next].IsDead) next = (next + 1) % unitList.Count;

                        if(selectedUnits.Contains(unitList[next]))
                        {
                            // The recursion stops at the end of selectedUnits, so nothing is
                            // cycled when every living unit is already selected.
                            if (idx + 1 < selectedUnits.Count)
                            {
                                SelectNextUnit(idx + 1);
                            }
                        }
                        else
                        {
                            SelectUnit(unitList[next]);
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Coroutine that loads a city in stages, updating the loading bar between them (92, 94,
        /// 96, 98, 99). After each yield it stops if CityTileMap.END_THREADS is set, so an aborted
        /// load leaves the later stages undone. levelData must already be set.
        /// </summary>
        public IEnumerator SetCityData(CityTileMap cityTileMap, CityData cityData, CityArea cityArea, GeoTile tile)
        {
            Debug.Log("SetCityData Part1");

            this.CityArea = cityArea;
            ScenarioEvent.RestartInitializedScenarioDictionary();
            CityDataFuncLibrary = new CityDataFuncLibrary();
            LoadingProgress.SetProgress(LEManager.Get("text.descriptions.generating_weather"), 92);
            yield return null;

            if(CityTileMap.END_THREADS) { yield break; }
            Debug.Log("SetCityData Part2");
            DateTime time = DutyDateUtil.GetDutyStartTime(levelData.dutyNumber, levelData);
            // Without saved weather, a new forecast is drawn for the duty's month, with the day
            // flag being the opposite of isNight.
            if (levelData.weatherData == null)
            {
                LevelDataHelper.UpdateWeatherForecast(cityArea.GetNewWeather(time.Month, !levelData.isNight));
            }
            else
            {
                LevelDataHelper.UpdateWeatherForecast(levelData.weatherData);
            }

            LoadingProgress.SetProgress(LEManager.Get("text.descriptions.loadingI_incident_types"), 94);
            yield return null;

            if (CityTileMap.END_THREADS) { yield break; }
            Debug.Log("SetCityData Part3");
            // IncidentTypes and the generators below read Weather and DutyConditions. Only
            // NewWeather assigns them, and it is the handler Awake attaches to
            // LevelDataHelper.WeatherForecastChanged.
            IncidentTypes = new IncidentTypes();
            yield return IncidentTypes.InitMetod(CityDataFuncLibrary, Weather, levelData);

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect)
            {
                GC.Collect();
            }

            PerDistrictIncidentGenerator incidentGenerator = new PerDistrictIncidentGenerator();
            incidentGenerator.Init(cityArea.Districts, IncidentTypes, cityArea.CountryIncidents, CityDataFuncLibrary, DutyConditions, null);

            // The previous generator is deinitialised before it is replaced, so a reload does not
            // leave two active generators.
            if (IncidentsGenerator != null)
            {
                IncidentsGenerator.Deinit();
            }
            IncidentsGenerator = incidentGenerator;

            if (WaterIncidentsGenerator != null)
            {
                WaterIncidentsGenerator.Deinit();
            }

            // Water districts get their own generator only when the city has water.
            if (cityArea.HasWater)
            {
                WaterIncidentsGenerator = new PerDistrictIncidentGenerator();
                WaterIncidentsGenerator.Init(cityArea.WaterDistricts.Cast<District>().ToList(), IncidentTypes, cityArea.CountryIncidents, CityDataFuncLibrary, DutyConditions, null);
            }

            ScenarioConversations = new ScenarioConversations(CityDataFuncLibrary);
            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect)
            {
                GC.Collect();
            }
            ScenarioConversations.CityArea = cityArea;


            LoadingProgress.SetProgress(LEManager.Get("text.descriptions.finishing_loading"), 96);
            yield return null;

            if (CityTileMap.END_THREADS) { yield break; }
            if (Config.instance.devConfig.optimizationConfig.loadtextCallsInLoading)
            {
                yield return ScenarioConversations.LoadAllCallLoadAll(idCallsToLoadWhenLoading);
            }

            yield return null;

            if (CityTileMap.END_THREADS) { yield break; }
            Debug.Log("SetCityData Part4");
            MonoBehaviourSingleton<ManagementController>.instance.FinishLoadingCityData(cityArea);
            LevelDataHelper.FinishLoadingCityData(cityArea);

            yield return null;

            if (CityTileMap.END_THREADS) { yield break; }
            Debug.Log("SetCityData Part5");
            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect)
            {
                GC.Collect();
            }

            yield return null;
            if (CityTileMap.END_THREADS) { yield break; }

            // Points of interest are refined one district at a time, with 0.1 s waits between
            // them, so the loading bar keeps updating.
            foreach (var district in cityArea.Districts)
            {
                district.POI.GenerateBeterPoi();
                yield return new WaitForSeconds(0.1f);
                
                if (CityTileMap.END_THREADS) { yield break; }
            }

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect)
            {
                GC.Collect();
            }
            yield return null;

            if (CityTileMap.END_THREADS) { yield break; }
            LoadingProgress.SetProgress(LEManager.Get("text.descriptions.spawning_squads"), 98);
            yield return null;

            if (CityTileMap.END_THREADS) { yield break; }
            Debug.Log("SetCityData Part6");
            // Squads are spawned from the save first. Fresh ones are generated only when
            // spawnNewSquads is set, which is cleared at once so a later load does not generate
            // them again. A custom start supplies its own vehicle list.
            MonoBehaviourSingleton<FacesDatabase>.instance.InitializeHatProvider();

            InitialSquadGenerator squadGen = new InitialSquadGenerator();

            LevelDataHelper.ValidateSavedSquads();

            SpawnSquads(levelData);

            if (levelData.spawnNewSquads)
            {
                levelData.spawnNewSquads = false;
                if (MonoBehaviourSingleton<GameStateManager>.instance.startOption != GameStateManager.StartOption.StartCustom)
                    squadGen.GenerateSquads(levelData);
                else
                    squadGen.GenerateSquads(levelData, MonoBehaviourSingleton<GameStateManager>.instance.customStartData.startingVehicles);
            }

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect)
            {
                GC.Collect();
            }

            // Runs after all squads exist, so newly generated squads also get their stored or
            // current positions.
            ResetSquadPositions();

            SpawnFacilityObjects(levelData);

            LoadingProgress.SetProgress(LEManager.Get("text.descriptions.spawning_grids"), 99);
            yield return null;

            if (CityTileMap.END_THREADS) { yield break; }
            Debug.Log("SetCityData Part7");
            // The grids and the incident spawner are built last, since the duty end test in Update
            // and the spawner coroutines of StartDuty use them.
            GridsParent = GridsParent.CreateGridsParent(cityGameObject, cityData, bigFireCurvesConfig, Weather);
            IncidentSpawner = new IncidentSpawner(incidentsHolder, levelData);

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect)
            {
                GC.Collect();
            }
            yield return null;

            if (CityTileMap.END_THREADS) { yield break; }
            mapLayers.Init();

            yield return null;

            if (CityTileMap.END_THREADS) { yield break; }
            Debug.Log("SetCityData Part8");
        }

        /// <summary>
        /// Enters management mode between duties. justLoaded keeps statistics restored from a save,
        /// and otherwise a fresh Statistics object and new mail are created. It ends with an
        /// autosave.
        /// </summary>
        public void StartInManagementDeployment(bool justLoaded = false)
        {
            levelData.progressData.UnlockBasedOnDutyNumber();
            LevelDataHelper.PopulateVehicleShop();
            LevelDataHelper.ClearShopStaticProperties();
            Debug.Log("StartInManagementDeployment before GameMode="+GameMode);
            GameMode = GameMode.MANAGEMENT;
            Debug.Log("StartInManagementDeployment after GameMode="+GameMode);
            TimeController.SetDeploymentTimeSpeed();
            BaseMoveTask.ImpulsesVisible = false;

            InGameUI.UpdateUnitsList(unitList);

            if (ManagementStarted != null)
            {
                ManagementStarted(levelData.dutyNumber);
            }

            if (MonoBehaviourSingleton<MenuAudio>.instance != null)
                MonoBehaviourSingleton<MenuAudio>.instance.SetMusicVolume(0);

            if (levelData.weatherData == null)
            {
                LevelDataHelper.NewWeather();
            }

            // Custom calls are added to the call generator only when the level has one.
            if(levelData.GetCallGenerator() != null)
            {
                foreach (var customCall in CustomCalls.calls.Keys)
                {
                    levelData.GetCallGenerator().AddCall(customCall);
                }
            }

            if (!justLoaded)
            {
                levelData.activeStatistics = new Statistics();
                LevelDataHelper.CheckNewMails();
            }
            else if (levelData.activeStatistics == null)
            {
                levelData.activeStatistics = new Statistics();
            }

            MonoBehaviourSingleton<ManagementUI>.instance.SetDateTimePanel(levelData.dutyNumber);

            GameSaves.Save(GameSaves.GetAutosaveFieldName(levelData), true);
        }

        /// <summary>
        /// Clears the stored handle so the next StartDuty does not log the coroutine as still
        /// running.
        /// </summary>
        public void RemoveTimeCorutineSetNull()
        {
            removeTimeCorutine = null;
        }

        public void GenerateIncidentsOverTimeSetNull()
        {
            generateIncidentsOverTime = null;
        }


        /// <summary>
        /// On the first duty after continuing from the menu, the last save is copied to the backup
        /// path. The flag is then cleared so later duties do not copy it again.
        /// </summary>
        private void MakeSaveCopyBacup()
        {
            if (PlayMenuPanelMain.FomContinue)
            {
                System.IO.File.Copy(GameSaves.GetLastSavePath(), GameSaves.GetBacupFilePath(), true);
                PlayMenuPanelMain.FomContinue=false;
            }
        }
        /// <summary>
        /// Game time when the last duty started.
        /// </summary>
        float helpTimeStartDuty;
        public float HelpTimeStartDuty
        {
            get
            {
                return helpTimeStartDuty;
            }
        }
        /// <summary>
        /// Moves from management into a duty. Order matters: it saves first, then sets up the UI
        /// and incident popularity, resets the duty clock, switches GameMode to DUTY, starts the
        /// incident and weather coroutines, resets units, raises DutyStarted, then sets up calls
        /// and clears static path and pathfinding state. firstTimeCampane changes the camera clamp.
        /// </summary>
        public void StartDuty(bool firstTimeCampane=false)
        {
            helpTimeStartDuty = Time.time;
            LevelDataHelper.CheckBeforeDutyMails();
            timeSinceLastOvertimePenaltySet = 0;
            dutyTimeElapsedInvokedOnThisDuty = false;
            ListViewAbstract.ClearUpdatingList();
            MakeSaveCopyBacup();
            // A failed autosave is logged but does not stop the duty from starting.
            try
            {
                GameSaves.Save(GameSaves.GetAutosaveFieldName(levelData), true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("StartDuty error on GameSaves.Save");
            }
            // Cleared here so a ForceFinishDuty during the new duty is not skipped by its reentry
            // guard.
            EndDutyFromCode = false;
            InGameUI.InitInGameUI(unitList);
            MonoBehaviourSingleton<ManagementController>.instance.ChangeViewOnlny(false);
            MonoBehaviourSingleton<ManagementController>.instance.HideManagementUI();
            MonoBehaviourSingleton<ManagementController>.instance.SelectDistrict(null);
            IncidentTypes.SetPopularities(levelData);
            IncidentsGenerator.UpdatePopularity();
            TimeController.SetTimeSinceDutyStart(0);
            TimeController.SetTimeSpeed2();
            BaseMoveTask.ImpulsesVisible = true;
            if(ReinforcementsLabel.SquadFactory != null)
            {
                ReinforcementsLabel.SquadFactory.ResetCounter();
            }
            GameMode = GameMode.DUTY;
            Debug.Log("Duty started");
            dutyStartTime = Time.timeSinceLevelLoad;
            int howMuchDuty = -1;
            if(levelData != null)
            {
                howMuchDuty = levelData .dutyNumber;
            }
            Debug.Log("levelData.dutyNumber="+howMuchDuty);

            	
            // Incident spawning and timed removal run as coroutines on this component; their
            // handles are kept to detect a start while an old one is still set.
            if (Config.instance.devConfig.incidents.generateIncidents)
            {
                if (generateIncidentsOverTime != null)
                {
                    Debug.Log("Time.time="+Time.time);
                    Debug.Log("timeStartGenerateIncidentsOverTime="+timeStartGenerateIncidentsOverTime);
                    Debug.LogError("Corutine was not stop ???? GenerateIncidentsOverTime");
                }
                timeStartGenerateIncidentsOverTime=Time.time;
                generateIncidentsOverTime =
                    StartCoroutine(IncidentSpawner.GenerateIncidentsOverTime());

                if (removeTimeCorutine != null)
                {
                    Debug.LogError("Corutine was not stop ???? RemoveTimeCorutine");
                }

                removeTimeCorutine =
                    StartCoroutine(IncidentSpawner.RemoveTimeCorutine());
            }

				if (Config.instance.devConfig.weatherConfig.changeWeather)
            {
                StartChangingWeather();
            }

            // Fires the zoom event at the current height, so zoom-dependent visuals match the
            // camera before any zoom input.
            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.TriggerOnZoomChanged(
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.transform.position.y);


            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.SetDutyClamp(firstTimeCampane);

            foreach (Unit unit in unitList)
            {
                unit.AbortAllTasks();
            }

            InGameUI.UpdateUnitsList(unitList); // maybe not necessary, but was not updated on management

            if (DutyStarted != null)
            {
                DutyStarted();
            }

            InputManager.UnlockKeyInput();
            // The generator event's call count is added to the level's calls when the call window
            // is set up for the duty.
            ScenarioEvent anyCallsGeneratorEvent = StartAnyCallsGenerator();
            incidentInfo.CallWindow.SetUpNextDuty(levelData, anyCallsGeneratorEvent.GetCallCount());
            // The stream-driven generator runs only outside the campaign, with a channel
            // configured. The wait is at least 15 s, so a setting of 10 gives 15, and a limit of 0
            // or less means no limit (int.MaxValue).
            if(!levelData.campaignData.isCampaignPlay && Config.instance.playerConfig.twitch != null && !string.IsNullOrEmpty(Config.instance.playerConfig.twitch.channelId))
            {
                TwitchIncidentGenerator.ChannelId = Config.instance.playerConfig.twitch.channelId;
                TwitchIncidentGenerator.PIN = Config.instance.playerConfig.twitch.PIN;
                TwitchIncidentGenerator.WaitGameTimeSeconds = Math.Max(15f, Config.instance.playerConfig.twitch.incidentsInterval);
                TwitchIncidentGenerator.IncidentsCount = Config.instance.playerConfig.twitch.incidentsLimit > 0 ? Config.instance.playerConfig.twitch.incidentsLimit : int.MaxValue;
                TwitchIncidentGenerator.StartTwitchFlow();
            }
            deployedUnits = new List<DeployedUnitInfo>();

            MonoBehaviourSingleton<MenuAudio>.instance.SetBackgroundVolume(0); // mute mainmenu music
            if (incidentsHolder != null)
            {
                int howManyIncident = incidentsHolder.childCount;
                if (howManyIncident != 0)
                {
                    Debug.LogErrorFormat("Incident present on duty start - first {0}, total {1}",
                    incidentsHolder.GetChild(0).gameObject.name, incidentsHolder.childCount);
                }
            }

            // Shown once per level: the flag is cleared, the game pauses, and confirming the popup
            // sets the time speed again.
            if (levelData.showPublicOrderTooltip)
            {
                levelData.showPublicOrderTooltip = false;
                PopUpWindow.CreatePopUpWindow(InGameUI.gameUICanvas, LEManager.Get("text.descriptions.PublicOrderPopup"),
                    () => 
                    {
                        TimeController.SetTimeSpeed2();
                    },
                    cancelEvent: null,
                    optionalEvent: null,
                    confirmationText: LEManager.Get("text.descriptions.OkPopUp"),
                    cancelText: null,
                    optionalButtonText: string.Empty,
                    showVersion: false);
                TimeController.PauseGame();
            }

            AstarPath.ClearListAllPath();
            ChaseTask.ResetCountAdvanced();
            BaseMoveTask.ClearList();
            PathLineFactory.listVectorLineClear();

            MonoBehaviourSingleton<PathLineHolder>.instance.CleanOldLine();
            // Heap snapshots used by DebugLogStaticVariable to log memory growth over the duty.
            heapSizeOnStartDuty = Profiler.GetMonoHeapSizeLong();
            heapSizeUseStartDuty = Profiler.GetMonoUsedSizeLong();

            // Removing before adding keeps a single subscription even if StartDuty runs several
            // times.
            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= PathLineFactory.ChangeLineWidth;
            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged += PathLineFactory.ChangeLineWidth;
            DistrictDispatcher.CleanStatic();
            DebugLogsOnStartDuty();
        }

        /// <summary>
        /// Starts the scenario event that adds extra calls, logging the call count before and
        /// after. The event is removed from InitializedScenarioEvents between StartEvent and
        /// RunScenarioEvent, and the caller gets it back to read its call count.
        /// </summary>
        private ScenarioEvent StartAnyCallsGenerator()
        {
            Debug.LogFormat("Calls count without additional any calls {0}", levelData.GetCallCount());
            ScenarioEvent result = ScenarioEvent.GetEventById("event_any_calls_generator");
            result.StartEvent();
            ScenarioEvent.InitializedScenarioEvents.Remove("event_any_calls_generator");
            result.RunScenarioEvent();
            Debug.LogFormat("Calls count with additional any calls {0}", levelData.GetCallCount() + result.GetCallCount());
            return result;
        }

        private void DebugLogsOnStartDuty()
        {
            Debug.Log("Config.instance.playerConfig.options.gameplay.hidePath="+Config.instance.playerConfig.options.gameplay.hidePath);
            Debug.Log("LEManager.CurrentLocSet="+LEManager.CurrentLocSet);
            Debug.Log("LEManager.HowMuchCharInLastReadLaungageFile="+LEManager.HowMuchCharInLastReadLaungageFile);
            Debug.Log("SceneLoader.CleanStaticCount="+SceneLoader.CleanStaticCount);
            Debug.Log("(DateTime.Now-SceneLoader.DateTimeFirstTimeGameplay)="+(DateTime.Now-SceneLoader.DateTimeFirstTimeGameplay));
            Debug.Log("Config.instance.playerConfig.options.gameplay.removeMinorRoadsToggle="+Config.instance.playerConfig.options.gameplay.removeMinorRoadsToggle);
            if (CityTileMaterial.countReadAgainFromDiskOptymlaization > 0)
            {
                Debug.Log("Config.instance.playerConfig.options.gameplay.removeMinorRoadsToggle="+Config.instance.playerConfig.options.gameplay.removeMinorRoadsToggle);
            }
        }

        /// <summary>
        /// Reentry guard for ForceFinishDuty: true only while a forced finish is running.
        /// </summary>
        public bool EndDutyFromCode { get; set; }

        /// <summary>
        /// Writes the pathfinding, frame-rate and list counters and the heap growth since StartDuty
        /// to the log. EndDuty calls it before SetDefaultValueToStaticVariable, so it sees the
        /// duty's totals.
        /// </summary>
        private void DebugLogStaticVariable()
        {
            Debug.Log ("frameCountMin =" + com.drarezo.operator112.utils.FpsDisplay.frameCountMin);
            Debug.Log ("frameAvarage =" + com.drarezo.operator112.utils.FpsDisplay.frameAvarage);
            Debug.Log ("frameAvarageInMidDuty =" + com.drarezo.operator112.utils.FpsDisplay.frameAvarageInMidDuty);
            Debug.Log ("SeekPathTask.debugeAstartSearchMaxTime =" + SeekPathTask.debugeAstartSearchMaxTime);
            Debug.Log ("SeekPathTask.debugAvarageAstarSearchTime =" + SeekPathTask.debugAvarageAstarSearchTime);
            Debug.Log ("SeekPathTask.debugAvarageAstarSearchInMidDuty =" + SeekPathTask.debugAvarageAstarSearchInMidDuty);
            Debug.Log ("SeekPathTask.debugCountHowManyTimeStartSearchAstar =" + SeekPathTask.debugCountHowManyTimeStartSearchAstar);
            Debug.Log ("SeekPathTask.debugCountHowManyTimeEndSearcgAstar =" + SeekPathTask.debugCountHowManyTimeEndSearcgAstar);
            Debug.Log ("SeekPathTask.debugCountNodeInFindPathAstar =" + SeekPathTask.debugCountNodeInFindPathAstar);
            Debug.Log ("SeekPathTask.totalDistanceAtoBInAllAstarSearch =" + SeekPathTask.totalDistanceAtoBInAllAstarSearch);
            Debug.Log ("BaseMoveTask.redrawRemoveBeforeDraw =" + BaseMoveTask.redrawRemoveBeforeDraw);
            Debug.Log ("BaseMoveTask.redrawRemoveBeforeDraw2 =" + BaseMoveTask.redrawRemoveBeforeDraw2);
            Debug.Log ("POI.countGetNearestAddress1=" + POI.countGetNearestAddress1);
            ListViewAbstract.DebugLogVariable();
            // Differences from the snapshots taken in StartDuty, also read by SendAnalytics.
            heapSizeDifrens=Profiler.GetMonoHeapSizeLong()-heapSizeOnStartDuty;
            heapSizeUseDifrens=Profiler.GetMonoUsedSizeLong()-heapSizeUseStartDuty;
            Debug.Log ("Change in duty heapSizeDifrens =" + heapSizeDifrens);
            Debug.Log ("Change in duty heapSizeUseDifrens =" + heapSizeUseDifrens);
            Debug.Log ("AstarPath.countalredySearchOptymalization =" + AstarPath.countAlredySearchOptymalization);
            Debug.Log ("AstarPath.countalredySearchOptymalization =" + AstarPath.distanceAlredySearchOptymalization);
            if (Config.instance != null && Config.instance.playerConfig != null &&
                Config.instance.playerConfig.options != null &&
                Config.instance.playerConfig.options.graphics != null)
            {
                Debug.Log("Config.instance.playerConfig.options.graphics.qualityLevel=" +
                    Config.instance.playerConfig.options.graphics.qualityLevel);
            }
            Debug.Log("Config.instance.playerConfig.options.gameplay.hidePath="+Config.instance.playerConfig.options.gameplay.hidePath);
            CityTileMap.ShowMemoryLogs();
            Debug.Log("LEManager.CurrentLocSet="+LEManager.CurrentLocSet);
            Debug.Log("LEManager.HowMuchCharInLastReadLaungageFile="+LEManager.HowMuchCharInLastReadLaungageFile);
            Debug.Log("SceneLoader.CleanStaticCount="+SceneLoader.CleanStaticCount);
            Debug.Log("(DateTime.Now-SceneLoader.DateTimeFirstTimeGameplay)="+(DateTime.Now-SceneLoader.DateTimeFirstTimeGameplay));
            Debug.Log("Config.instance.playerConfig.options.gameplay.removeMinorRoadsToggle="+Config.instance.playerConfig.options.gameplay.removeMinorRoadsToggle);
        }

        /// <summary>
        /// Sends the duty's performance counters to analytics. The whole body is inside a try, so
        /// an analytics failure is only logged.
        /// </summary>
        private void SendAnalytics()
        {
            try
            {
                int dutyNumber = LevelDataHelper.DutyNumber;
                int count = LevelDataHelper.Districts.Count;
                string cityName = LevelDataHelper.GetLevelData().districtsData.name;
                int howManyConnect = 0;
                if (CityArea != null && (CityArea.Districts) != null)
                {
                    foreach (var item in CityArea.Districts)
                    {
                        if (item != null && item.DistrictDispatcher != null)
                        {
                            howManyConnect++;
                        }
                    }
                }
                // Category text packing city name, duty number, district count and the number of
                // districts with a dispatcher, e.g. "cityName" + name + "dn3 dc5cd2".
                string categoryCityName = "cityName" + cityName + "dn" + dutyNumber + " dc" + count + "cd" + howManyConnect;
                List<string> categoryVariablesOnCityName = new List<string>() { categoryCityName, cityName, "dc" + count, "dn" + dutyNumber };

                List<string> labelnameList = new List<string>() { "frameAvarageInMidDuty", "debugAvarageAstarSearchInMidDuty1000", "heapSizeDifrens", "heapSizeUseDifrens" , "totalDistanceAtoBInAllAstarSearch",
                    "debugCountHowManyTimeStartSearchAstar" , "debugCountHowManyTimeEndSearcgAstar" , "AstarPath.countalredySearchOptymalization" , "AstarPath.distanceAlredySearchOptymalization"};
                // The mid-duty average search time is multiplied by 1000 before being cast to a
                // long, so fractions of the unit are not lost to truncation.
                long time = (long)(SeekPathTask.debugAvarageAstarSearchInMidDuty * 1000);
                List<long> valueList = new List<long>() { (long)com.drarezo.operator112.utils.FpsDisplay.frameAvarageInMidDuty, time, heapSizeDifrens, heapSizeUseDifrens,
                    (long)SeekPathTask.totalDistanceAtoBInAllAstarSearch , (long)SeekPathTask.debugCountHowManyTimeStartSearchAstar ,
                    (long)SeekPathTask.debugCountHowManyTimeEndSearcgAstar, (long)AstarPath.countAlredySearchOptymalization, (long)AstarPath.distanceAlredySearchOptymalization};
                // Labels and values pair by index; each metric is sent four times, once under each
                // entry of categoryVariablesOnCityName.
                if (labelnameList.Count == valueList.Count)
                {
                    for (int qwe = 0; qwe < labelnameList.Count; qwe++)
                    {
                        GameStateManager.instance.GaV4.LogEvent(labelnameList[qwe], "eventLabel", categoryVariablesOnCityName[0], valueList[qwe]);
                        GameStateManager.instance.GaV4.LogEvent(labelnameList[qwe], "cityName", categoryVariablesOnCityName[1], valueList[qwe]);
                        GameStateManager.instance.GaV4.LogEvent(labelnameList[qwe], "DistrictsCount", categoryVariablesOnCityName[2], valueList[qwe]);
                        GameStateManager.instance.GaV4.LogEvent(labelnameList[qwe], "DutyNumber", categoryVariablesOnCityName[3], valueList[qwe]);
                    }
                }
                else
                {
                    Debug.LogError("!!!!!!!!!!!!!!!!!!!!!!!!!Analitks can not send eventActions.Count != values.Count");
                }
                if (Cutscenes.sendtoAnnalitiks)
                {
                   GameStateManager.instance.GaV4.LogEvent("fps Cutscene", "Cutscene Name", Cutscenes.RunningCutsceneName, (long)Cutscenes.frameAvarage);
                   Cutscenes.sendtoAnnalitiks = false;
                }
                if (CityTileMaterial.countReadAgainFromDiskOptymlaization>0)
                {
                    float som = 1000 * CityTileMaterial.countDeleteFromDiskOptymlaization / CityTileMaterial.countReadAgainFromDiskOptymlaization;
                    GameStateManager.instance.GaV4.LogEvent("optymalization", "optymalizationRamTexture1000", "optymalizationRamTexture1000", (long)som);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("error durning GameManager SendAnalytics");
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Resets the static debug counters to zero so the next duty's totals start fresh;
        /// ListViewAbstract clears its own.
        /// </summary>
        private void SetDefaultValueToStaticVariable()
        {
            com.drarezo.operator112.utils.FpsDisplay.frameCountMin = 0;
            com.drarezo.operator112.utils.FpsDisplay.frameAvarage = 0;
            SeekPathTask.debugeAstartSearchMaxTime = 0;
            SeekPathTask.debugAvarageAstarSearchTime = 0;
            SeekPathTask.debugAvarageAstarSearchInMidDuty = 0;
            SeekPathTask.debugCountHowManyTimeStartSearchAstar = 0;
            SeekPathTask.debugCountHowManyTimeEndSearcgAstar = 0;
            SeekPathTask.debugCountNodeInFindPathAstar = 0;
            SeekPathTask.totalDistanceAtoBInAllAstarSearch = 0;
            BaseMoveTask.redrawRemoveBeforeDraw = 0;
            BaseMoveTask.redrawRemoveBeforeDraw2 = 0;
            POI.countGetNearestAddress1 = 0;
            ListViewAbstract.DebugVariableClear();
            AstarPath.countAlredySearchOptymalization = 0;
            AstarPath.distanceAlredySearchOptymalization = 0;
        }

        /// <summary>
        /// Ignores the pending call of every incident left on the map. Walking backwards keeps the
        /// index valid if ignoring a call takes its incident out of incidentList, and one failing
        /// call is logged without stopping the rest.
        /// </summary>
        private void EndCalls()
        {	
           
            for (int i = incidentList.Count-1; i >= 0; --i)
            {
                if (incidentList[i].incidentInstance != null && incidentList[i].incidentInstance.conversation != null)
                {
                    try
                    {
                        incidentInfo.CallWindow.IgnoreCallIncident(incidentList[i].incidentInstance.conversation);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Error when trying to ignore call after duty: " + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Ends the current duty. It closes calls and logs counters, moves LevelDataHelper to the
        /// next duty and sets MANAGEMENT mode. It then resets units, reinforcements and
        /// deployments, settles the results in EndDutyCtn and clears static path, audio and
        /// resource state. isGameOver and gameOverReasonKey go on to EndDutyCtn.
        /// </summary>
        public void EndDuty(bool isGameOver = false, string gameOverReasonKey = "")
        {
            MonoBehaviourSingleton<ManagementController>.instance.ChangeViewOnlny(false);
            MonoBehaviourSingleton<ManagementController>.instance.HideManagementUI();
            EndCalls();
            DebugLogStaticVariable ();
            SetDefaultValueToStaticVariable ();
            LevelDataHelper.NextDuty();

            MonoBehaviourSingleton<MenuAudio>.instance.SetBackgroundVolume(1);
            GameMode = GameMode.MANAGEMENT;

            TimeController.SetDeploymentTimeSpeed();
            roadblockJamController.ClearAllCongestionImmediately();

            BaseMoveTask.ImpulsesVisible = false;

            Debug.Log("DUTY ENDED");
            int howMuch=-1;
            if(levelData!=null){
                howMuch=levelData .dutyNumber;
            }
            Debug.Log("levelData.dutyNumber="+howMuch);

            TwitchIncidentGenerator.DutyEnded();
            // if unit was in task, finish it, so he does not have any "old" context
            foreach (Unit unit in unitList)
            {
                unit.AbortAllTasks();
            }
            // Reinforcement squads exist only for one duty. Stepping i back relies on RemoveSquad
            // taking the unit out of unitList, which it hands to the squad creator.
            for (int i = 0; i < unitList.Count; ++i)
            {
                if (unitList[i].Squad.reinforcements)
                {
                    unitList[i].Squad.DropOffTransported();
                    RemoveSquad(unitList[i].Squad);
                    --i;
                }
            }
            StopChangingWeather();

            DeselectAllUnits();

            // Units start the next duty without passengers, injured or dead, or flood and incident
            // immobilisation. A faded icon gets its alpha back unless weather still immobilises
            // the unit.
            foreach (Unit unit in unitList)
            {
                unit.Squad.DropOffTransported();
                unit.Squad.ClearInjuredDead();
                unit.MakeMobile(ImmobilizedBy.FLOOD);
                unit.MakeMobile(ImmobilizedBy.INCIDENT); // unit from duty may be immobilized by incidents as well.
                if(unit.tag != null && unit.tag.vehicleIconHolder != null && unit.tag.vehicleIconHolder.color.a < 1)
                {
                    if(unit.IsImmobilizedByWeather)
                    {
                        Debug.Log("IsImmobilizedByWeather not restore alpha");
                    }
                    else
                    {
                        unit.tag.RestoreAlpha();
                    }
                }
            }
            foreach(DeployedUnitInfo info in deployedUnits)
            {
                info.poiParent.RemoveDeployedPOI(info);
                info.unit.SetNormalState();
            }
            deployedUnits.Clear();
            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.TriggerOnZoomChanged(
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.transform.position.y);
            // The settlement runs after units are reset, and before the static path and audio
            // caches below are cleared.
            EndDutyCtn(isGameOver, gameOverReasonKey);

            MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.audioLibrary.ClearLaiseAudio();

            AstarPath.ClearListAllPath();
            ChaseTask.ResetCountAdvanced();
            BaseMoveTask.ClearList();
            PathLineFactory.listVectorLineClear();

            MonoBehaviourSingleton<PathLineHolder>.instance.CleanOldLine();

            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= PathLineFactory.ChangeLineWidth;

            CleanRadioToolTip();

            ResourcesLoader.CleanStatic();
            // The static flag should be false between duties; it is logged and cleared here so it
            // cannot carry into the next one.
            if (IncidentInstance.SkipSearchSceneId)
            {
                Debug.LogError("error IncidentInstance.SkipSearchSceneId is true on end duty");
                IncidentInstance.SkipSearchSceneId = false;
            }
            // Pandemic handling is wrapped so an exception there does not stop the gear update
            // after it.
            if (DLCInfo.PANDEMIC)
{
                try
                {
                    DoStafForDlcPandemicOnEndDuty();
                }
                catch (Exception e)
                {
                    Debug.LogError("try catch DoStafForDlcPandemicOnEndDuty");
                    Debug.LogException(e);
                }
            }

            LevelDataHelper.UpdateGearTypes();
        }

        /// <summary>
        /// Moves sick members who are not injured into the pandemic list, takes them out of their
        /// squads and strips their gear. It then removes the units of squads with no member who is
        /// both healthy and uninjured. A squad with no members at all is also removed, since the
        /// flag starts true.
        /// </summary>
        private void DoStafForDlcPandemicOnEndDuty()
        {
            TeamMember[] memberArray = new TeamMember[levelData.members.Count];//create copy to iter
            levelData.members.CopyTo(memberArray);//create copy to iter
            
            foreach (TeamMember member in memberArray)
            {
                if (member.sickness && !levelData.pandemicIllMembers.Contains(member))
                {
                if(!levelData.injuredMembers.Contains(member))
                    {
                        levelData.pandemicIllMembers.Add(member);
                        LevelDataHelper.TeamMemberSikness(member);
                        Squad sqad=member.assignedSquad;
                        member.AssignSquad(null);
                        member.SetEmtyGear();
                        if(sqad!=null)
                        {   
                            sqad.RemoveTeamMember(member);
                        }
                    }
                    else
                    {
                        Debug.Log("ill member was injurd thaw why not go Sikness");
                    }
                }
            }
            // Collected first and removed after the loop, since removing a unit during the foreach
            // over levelData.squads could change that list.
            List<Squad> emptySquadList=new List<Squad>();
            foreach (Squad squad in levelData.squads) // remove squad without members
            {
                bool removeSquad = true;
                foreach (TeamMember members in squad.members)
                {
                    if(members.sickness == false
                        &&members.injured==false)
                    {
                        removeSquad = false;
                    }
                }
                if (removeSquad)
                {
                    emptySquadList.Add(squad);
                }
            }
            foreach (var item in emptySquadList)
            {
                    item.unit.RemoveUnit(IncidentScene.SolveType.NO_REACTION, true);
            }
            LevelDataHelper.InvokeUpdateTeamMemberpandemic();
        }

        /// <summary>
        /// Lets each unit's radio tooltip clean up after the duty.
        /// </summary>
        private void CleanRadioToolTip()
        {
            foreach (Unit item in unitList)
            {
                if(item != null && item.radioTooltip != null)
                {
                    item.radioTooltip.CleanOnEndDuty();
                }
            }
        }

        /// <summary>
        /// Second half of ending a duty. It clears incidents and calls, books incomes and costs,
        /// stores statistics, checks objectives and story modules, picks the summary type and text,
        /// shows the summary, then heals members and prepares the next duty's data.
        /// </summary>
        private void EndDutyCtn(bool isGameOver, string gameOverReasonKey = "")
        {
            selectedUnits.Clear();

            // Fire squads get their starting water back for the next duty.
            List<Unit> fireUnits = unitList.Where(u => SquadInfo.IsFire(u.Squad)).ToList();
            fireUnits.ForEach(u => u.Squad.SetStartingWater());
            GridsParent.ResetFloodGrid(true);

            InGameUI.CloseInGameUI();
            incidentList.Clear();
            unmappedCalls.Clear();
            IncidentSpawner.Reset();

            OrderCalls();

            levelData.activeStatistics.SaveActiveReputationState();

            AnalyticsAlphaEvents.LogDutyEfficiency(levelData.activeStatistics.OverallEfficiency() * 100, LevelDataHelper.DutyNumber, levelData.neighboursData.name);

            // Income is added before costs are subtracted, and the finished statistics are stored
            // in dutiesStatistics before objectives are checked.
            LevelDataHelper.AddMoney(LevelDataHelper.GetIncomes());

            LevelDataHelper.SubtractMoney(LevelDataHelper.GetCosts());

            levelData.dutiesStatistics.Add(levelData.activeStatistics);

            if (levelData.allObjectives != null)
            {
                // Only objectives still in progress, or about to succeed, are checked again at
                // duty end.
                for (int i = levelData.allObjectives.Count - 1; i >= 0; i--)
                {
                    if (levelData.allObjectives[i].CompletionState == ObjectiveCompletionState.IN_PROGRESS ||
                        levelData.allObjectives[i].CompletionState == ObjectiveCompletionState.WILL_FINISH_WITH_SUCCESS)
                    {
                        levelData.allObjectives[i].CheckSuccess();
                    }
                }
            }

            LevelDataHelper.UpdateObjectives();

            conversationsPlayedThisDuty.Clear();
            ViewData.ChangeFilter(true , ManagementObject.ObjectType.NONE);

            if (DutyEndedForSM != null)
                DutyEndedForSM();

            if (DutyEnded != null)
            {
                DutyEnded();
            }

            levelData.progressData.UnlockBasedOnDutyNumber();

            if (!levelData.campaignData.isCampaignPlay && !levelData.isScenario)
            {
                Debug.Log("FreegameActivateStoryModules invoked");
                Freegame.FreegameActivateStoryModules(levelData);
            }
            LevelDataHelper.PopulateShops();

            // The checks below run in order, and each later one can override the type chosen
            // before it. For example, a game over in a campaign with dutyNumber 34 and no pandemic
            // DLC first becomes GAMEOVER, then CONGRATS in the duty-number block.
            DutySummaryState summaryType = DutySummaryState.REGULAR;
            string explanation = string.Empty;

            foreach (var sm in levelData.storyModulesList)
            {
                // A failed main story module means game over. The text comes from the first failed
                // objective, and only the first such module sets it.
                if (sm.priority == Priority.MAIN && sm.CompletionState == CompletionState.FAILED)
                {
                    summaryType = DutySummaryState.GAMEOVER;
                    if (string.IsNullOrEmpty(explanation))
                    {
                        string missionId = sm.objectives.First(o => o.CompletionState == ObjectiveCompletionState.FAILED).id;
                        explanation = LEManager.Get(String.Format("text.descriptions.{0}_fail", missionId));
                        explanation = ChangeReasonForFinalMission(missionId, explanation);
                    }
                }
                else if (sm.terminal && sm.CompletionState == CompletionState.COMPLETED)
                {
                    // Completing a terminal module in the campaign unlocks the PRINCIPAL career
                    // stage in the global save.
                    if (levelData.campaignData != null && levelData.campaignData.isCampaignPlay)
                    {
                        ProgressData progressData = GameSaves.LoadGlobalProgress();
                        progressData.Unlock(LevelData.CareerStage.PRINCIPAL);
                        GameSaves.SaveGlobalProgress(progressData);
                    }
                    summaryType = DutySummaryState.CONGRATS;
                }
            }

            if (isGameOver)
            {
                // A reason key given by the caller wins. Otherwise the text states the opinion,
                // worded for public order when the level uses it.
                if (!string.IsNullOrEmpty(gameOverReasonKey))
                    explanation = LEManager.Get(string.Format("text.descriptions.{0}", gameOverReasonKey));

                if (string.IsNullOrEmpty(explanation))
                    explanation = levelData.publicOrder ? LEManager.GetFormat("text.descriptions.GameOver Reason_publicorder", levelData.activeStatistics.GetOpinion) :
                      LEManager.GetFormat("text.descriptions.GameOver Reason", levelData.activeStatistics.GetOpinion)
                ;
                summaryType = DutySummaryState.GAMEOVER;
            }

            // The dev option turns any game over into a regular summary.
            if (Config.instance.devConfig.game.noGameOver && summaryType == DutySummaryState.GAMEOVER)
            {
                summaryType = DutySummaryState.REGULAR;
            }

            // The campaign counts as finished from duty 33, or from duty 37 with the pandemic DLC.
            // Both paths unlock PRINCIPAL and show the congratulations screen.
            if(levelData.campaignData.isCampaignPlay && levelData.dutyNumber >= 33)
            {
                Debug.Log("levelData.dutyNumber >= 33");
                if (levelData.dlcPandemic)
                {
                    if (levelData.dutyNumber >= 37)
                    {
                        Debug.Log("dlcPandemic prevent go to duty 37");

                        ProgressData progressData = GameSaves.LoadGlobalProgress();
                        progressData.Unlock(LevelData.CareerStage.PRINCIPAL);
                        GameSaves.SaveGlobalProgress(progressData);
                        summaryType = DutySummaryState.CONGRATS;
                    }
                    else
                    {
                        Debug.Log("it is pk duty betwean 33 37 on dlcPandemic");
                    }
                }
                else
                {
                    ProgressData progressData = GameSaves.LoadGlobalProgress();
                    progressData.Unlock(LevelData.CareerStage.PRINCIPAL);
                    GameSaves.SaveGlobalProgress(progressData);
                    summaryType = DutySummaryState.CONGRATS;
                }
            }

            if (Config.instance.devConfig.game.finishGameAfterDuty)
            {
                summaryType = DutySummaryState.CONGRATS;
            }

            MonoBehaviourSingleton<ManagementController>.instance.ChangeViewOnlny(false);
            exitState.SetSummaryStatus("Summary_" + summaryType); //analytics
            MonoBehaviourSingleton<DutySummary>.instance.ActivateOverlay(summaryType);
            MonoBehaviourSingleton<DutySummary>.instance.FillIncidentList();
            MonoBehaviourSingleton<DutySummary>.instance.FillMemberEvents();
            SendEndDutyStatsToGA(levelData, summaryType);

            // Congratulations replace any earlier text with the campaign ending, or the scenario's
            // title for scenarios.
            if (summaryType == DutySummaryState.CONGRATS)
            {
                if(levelData.campaignData != null && levelData.campaignData.isCampaignPlay)
                {
                    explanation = LEManager.Get("text.descriptions.reason_Canvas");
                }
                else if(levelData.isScenario)
                {
                    explanation = LEManager.GetFormat("text.descriptions.ScenarioCongrats", LEManager.Get(string.Format("text.descriptions.{0}.title", levelData.scenarioId)));
                }
            }

            // A completed campaign grants the achievement and shows the summary only after the
            // ending cutscene finishes.
            if (summaryType == DutySummaryState.CONGRATS && levelData.campaignData != null && levelData.campaignData.isCampaignPlay)
            {
                AchievementsGranter.GrantAchivHonor();

                Cutscenes.RunCutscene("cutscene_endgame", () =>
                {
                    MonoBehaviourSingleton<DutySummary>.instance.Show(summaryType, explanation);
                });
            }
            else
            {
                MonoBehaviourSingleton<DutySummary>.instance.Show(summaryType, explanation);
            }


            LevelDataHelper.HealMembers();
            LevelDataHelper.HealPandemic();
            LevelDataHelper.UpdateStatistics();
            LevelDataHelper.UpdateSquadList();
            // Fresh statistics and cleared weather mean the next SetCityData or management start
            // draws a new forecast. isNight flips, so duties alternate between day and night.
            levelData.activeStatistics = new Statistics();
            levelData.weatherData = null;
            LevelDataHelper.GetLevelData().isNight = !LevelDataHelper.GetLevelData().isNight;

            MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.RemoveSetLocationEvent();
        }

        /// <summary>
        /// Clears started calls, then returns unused calls from this duty to the generator and
        /// reorders them. Without levelData, only the clear happens.
        /// </summary>
        private void OrderCalls()
        {
            ScenarioConversations.ClearStartedCallsList();

            if (levelData == null)
            {
                return;
            }
            levelData.GetCallGenerator().AddNotUsedCallsFromLastDuty();

            levelData.GetCallGenerator().OrderCalls();
        }

        /// <summary>
        /// When the final chase fails because the president died, the failure text of the rescue
        /// mission is used instead.
        /// </summary>
        private string ChangeReasonForFinalMission(string missionId, string failReason)
        {
            if (missionId.Equals("mission_finalchase") && FinalChaseEvent.isPresidentDead)
            {
                return LEManager.Get(String.Format("text.descriptions.{0}_fail", "mission_final_rescue"));
            }
            return failReason;
        }

        /// <summary>
        /// Sends end-of-duty economy and roster figures when the analytics instance exists. The
        /// event name encodes mode and cheats, e.g. "DutyEndStat-campaign-nocheats", and every
        /// value is tagged with "dn" plus the duty number.
        /// </summary>
        private void SendEndDutyStatsToGA(LevelData levelData, DutySummaryState summaryType)
        {
            if (GoogleAnalyticsV4.instance != null)
            {
                string cityName = levelData.neighboursData.name;
                AnalyticsAlphaEvents.LogDutyResult(summaryType, LevelDataHelper.DutyNumber, cityName);
                AnalyticsAlphaEvents.LogDutyWallTimeDuration(Time.timeSinceLevelLoad - dutyStartTime, 
                    LevelDataHelper.DutyNumber, cityName);
                if (levelData.isScenario)
                {
                    AnalyticsAlphaEvents.LogScenarioResult(summaryType, LevelDataHelper.DutyNumber, levelData.scenarioId + "_" + levelData.scenarioDifficulty);
                }

                string dutyNumberLabel = "dn" + levelData.dutyNumber;
                string rekordNameWithCampaingAndCheck = "DutyEndStat" + (!levelData.campaignData.isCampaignPlay ? "-freegame" : "-campaign") + (!levelData.cheatsUsed ? "-nocheats" : "-cheating");
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck, "squads", dutyNumberLabel, levelData.squads.Count);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "teamembers", dutyNumberLabel, levelData.members.Count);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "inhospital", dutyNumberLabel, levelData.injuredMembers.Count);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "dispatchers", dutyNumberLabel, levelData.dispatchers.Count);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "money", dutyNumberLabel, levelData.money);
                
                Statistics currents = levelData.activeStatistics;

                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "base income", dutyNumberLabel,
                    LevelDataHelper.GetLevelData().baseIncome);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "awards", dutyNumberLabel,
                    currents.GetFinancialAwards);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "mission rewards", dutyNumberLabel,
                    currents.GetMissionRewards);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "fines", dutyNumberLabel,
                    currents.GetTicketsGivenValue);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "upkeep", dutyNumberLabel,
                    LevelDataHelper.GetMembersSalaries(false));
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "vehicle maintenance", dutyNumberLabel,
                    LevelDataHelper.GetVehiclesMaintenance(false));
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "overtime penalty", dutyNumberLabel,
                    currents.OvertimePenalty);

                if (levelData != null)
                {
                    // The overtime value is sent again under its own name only on the difficulties
                    // where AddOvertimePenalty applies it.
                    if (levelData.dificulty == LevelData.Dificulty.HARD || levelData.dificulty == LevelData.Dificulty.EXPERT)
                    {
                        GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck, "avg overtime penalty", dutyNumberLabel,
                                                            currents.OvertimePenalty);
                    }
                }

                    // Costs are salaries, vehicle maintenance and overtime penalty; profits are
                    // base income, awards, mission rewards and fines.
                    GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck, "costs", dutyNumberLabel,
                    LevelDataHelper.GetMembersSalaries(false) + LevelDataHelper.GetVehiclesMaintenance(false) + currents.OvertimePenalty);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "profits", dutyNumberLabel,
                    LevelDataHelper.GetLevelData().baseIncome + currents.GetFinancialAwards + currents.GetMissionRewards + currents.GetTicketsGivenValue);
                GoogleAnalyticsV4.instance.LogEvent(rekordNameWithCampaingAndCheck,  "total profit", dutyNumberLabel,
                    LevelDataHelper.GetTotalProfit());
            }
        }

        /// <summary>
        /// Solves all incidents and ends the duty. The guard returns early when a forced finish is
        /// already running, and exceptions are logged instead of thrown. The finally block always
        /// clears the guard again.
        /// </summary>
        public void ForceFinishDuty(ForceFinishType finishType, bool gameOver = false, string gameOverReasonKey = "")
        {
            try
            {
                if (EndDutyFromCode)
                {
                    return;
                }

                EndDutyFromCode = true;
                FinishAllIncidents(finishType);
                EndDuty(gameOver, gameOverReasonKey);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("Exception in FinishDuty");
            }
            finally
            {
                EndDutyFromCode = false;
            }
        }

        /// <summary>
        /// Keeps the coroutine handle so StopChangingWeather can stop the wind changes at duty end.
        /// </summary>
        private void StartChangingWeather()
        {
            weatherChangeCoroutines.Add(StartCoroutine(ChangeWindCtn()));
        }

        private void StopChangingWeather()
        {
            foreach (Coroutine coroutine in weatherChangeCoroutines)
            {
                StopCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Steps through the 12 forecast slots over the duty. The first change is immediate, and
        /// each wait is the duty length / 12 with ±10% randomness. For a duty of 1200 the waits are
        /// between 90 and 110 gameplay seconds.
        /// </summary>
        private IEnumerator ChangeWindCtn()
        {
            float changeIntervalTime = TimeController.DutyTime / 12f;

            float variance = 0.1f;

            for (int wt = 0; wt < 12; ++wt) 
            {
                LevelDataHelper.UpdateWeatherTime(wt);

                yield return Utils.WaitByGameplayTime(UnityEngine.Random.Range(changeIntervalTime * (1 - variance), 
                            changeIntervalTime * (1 + variance)));
            }
        }

        /// <summary>
        /// Creates the scene object of each saved facility through FacilitiesManager.
        /// </summary>
        private void SpawnFacilityObjects(LevelData lD)
        {
            foreach (FacilityInstance facility in lD.FacilityInstances)
            {
                facility.SpawnFacilityObj(FacilitiesManager);
            }
        }

        /// <summary>
        /// A squad's stored place of Vector3.zero counts as unset. The unit then keeps its spawn
        /// position and records it; otherwise the unit is moved to the stored place and road.
        /// Either way, the dispatcher's place and the unit's normal-state position match it.
        /// </summary>
        public void ResetSquadPositions()
        {
            foreach (Unit unit in unitList)
            {
                if (unit.Squad.AssignedToPlace != Vector3.zero)
                {
                    unit.transform.position = unit.Squad.AssignedToPlace;
                    unit.AttachedToNode = unit.Squad.AssignedToPlace;
                    if (unit.Squad.AssignedToRoad != null)
                    {
                        unit.currentRoad = unit.Squad.AssignedToRoad;
                        unit.CheckIfAreaChanged();
                    }
                }
                else
                {
                    unit.Squad.AssignedToPlace = unit.transform.position;
                }
                unit.Squad.DispatcherAssignedToPlace = unit.Squad.AssignedToPlace;
                unit.ReseyNormalStatePosition();
            }
        }

        /// <summary>
        /// Spawns every saved squad, giving names to those without one. Each squad goes into the
        /// district whose bounds id matches its districtId, or spawns without a district if none
        /// matches.
        /// </summary>
        private void SpawnSquads(LevelData ld)
        {
            foreach (Squad squad in ld.squads)
            {
                if (string.IsNullOrEmpty(squad.Name))
                {
                    squad.SetName();
                }
                // A member's squad is not saved ([NonSerialized]): a loaded save sets it again
                // from the squad's list.
                foreach (TeamMember member in squad.members)
                    member.assignedSquad = squad;
                var districts=CityArea.GetAllDistricts().Where(d => d.DistrictBounds.id == squad.districtId);

                if (districts==null||districts.Count()==0){
                    SpawnSquad(squad);
                }else{
                    SpawnSquad(squad, districts.First());
                }
            }
        }

        /// <summary>
        /// Creates the unit for a valid squad and hooks it to the selected-unit panel. Without
        /// CityDataFuncLibrary, which SetCityData creates, no unit is made; a water squad only
        /// records its district. Auto patrolling is tried in both cases.
        /// </summary>
        public void SpawnSquad(Squad squad, District district = null)
        {
            if (squad == null || squad.VehicleType == null)
            {
                Debug.LogWarning("Can't spawn invalid squad " + (squad == null ? "null" : "id=" + squad.squadId));
                return;
            }
            if (CityDataFuncLibrary != null)
            {
                Unit unit = squadCreator.SpawnSquad(squadsHolder, squad, CityArea, district);

                unit.unitSelected += InGameUI.selectedUnitPanel.SetData;
                unit.unitDeselected += InGameUI.selectedUnitPanel.Deselect;

                unitList.Add(unit);
            }
            else if(squad.IsWaterUnit() && district != null)
            {
                squad.districtId = district.DistrictBounds.id;
            }
            VehicleInstance.TryActivatingAutoPatrolling(squad);
        }

        /// <summary>
        /// Reverses SpawnSquad. It unhooks the panel handlers, has the squad creator remove the
        /// unit from the unit and selection lists, and refreshes the list UI.
        /// </summary>
        public void RemoveSquad(Squad squad)
        {
            var squadUnit = squad.unit;
            if(squadUnit == null)
            {
                Debug.LogWarningFormat("Squad {0} has no unit", squad.Name);
                return;
            }
            squadUnit.unitSelected -= InGameUI.selectedUnitPanel.SetData;
            squadUnit.unitDeselected -= InGameUI.selectedUnitPanel.Deselect;
            squadCreator.RemoveUnit(squad, unitList, selectedUnits);
            InGameUI.UpdateUnitsList(unitList);
        }

        /// <summary>
        /// Adds a reinforcement unit mid-duty. It is sent to solve targetScene and writes a report
        /// entry, or simply moves to target when there is no scene. Either way it announces itself
        /// on the radio and joins the list UI.
        /// </summary>
        public void SpawnReinforcement(Squad squad, Vector3 target, Scene targetScene, string reinforcementName)
        {
            Unit unit = squadCreator.SpawnSquad(squadsHolder, squad, CityArea);
            unitList.Add(unit);
            unit.Squad.DispatcherAssignedToPlace = target;
            unit.AbortAllTasks();
            if (targetScene != null)
            {
                unit.EnqueueSolveIncidentTask(targetScene, false);
                targetScene.IncidentScene.AddAarFormat("aar_order_reinforcements", 
                    LEManager.Get("text.aar.aar_the_operator"), reinforcementName, targetScene.IncidentScene.Name);
            }
            else
            {
                unit.EnqueueMoveTask(target, false);
            }
            unit.TellOnRadioReinforcement();
            unit.unitSelected += InGameUI.selectedUnitPanel.SetData;
            unit.unitDeselected += InGameUI.selectedUnitPanel.Deselect;
            InGameUI.unitsList.SetData(unitList);
        }

        /// <summary>
        /// Selects the squad's unit if it has one. Otherwise the selection is cleared and, in
        /// management, the squad's label is selected instead.
        /// </summary>
        public void SelectUnit(Squad squad, MapCamera followCamera = null)
        {
            Unit unit = unitList.FirstOrDefault(u => u.Squad == squad);
            if (unit != null)
            {
                SelectUnit(unit, followCamera, false);
            }
            else
            {
                DeselectAllUnits();
                if (GameMode == GameMode.MANAGEMENT)
                {
                    MonoBehaviourSingleton<ManagementController>.instance.SelectSquadLabel(squad, MonoBehaviourSingleton<SelectionManager>.instance.IsSelecting());
                }
            }
        }

        /// <summary>
        /// Adds a living unit to the selection without clearing it, and highlights its path while
        /// dimming the others. In management, forceMultiSelect makes the label selection additive.
        /// </summary>
        public void SelectUnitWithoutDeselect(Unit unit, bool forceMultiSelect = false)
        {
            if (unit.IsDead)
            {
                return;
            }

            selectedUnits.Add(unit);
            unit.Select();

            if (GameMode == GameMode.MANAGEMENT)
            {
                MonoBehaviourSingleton<ManagementController>.instance.SelectSquadLabel(unit.Squad, forceMultiSelect || MonoBehaviourSingleton<SelectionManager>.instance.IsSelecting());
            }
            MonoBehaviourSingleton<PathLineHolder>.instance.ChangeAllPathColor(false);
            MonoBehaviourSingleton<PathLineHolder>.instance.ChangePathColor(unit.transform, true, false);
        }
        public void SelectUnitWithoutDeselect(Squad squad, bool forceMultiSelect = false)
        {
            Unit unit = unitList.FirstOrDefault(u => u.Squad == squad);
            if(unit != null)
            {
                SelectUnitWithoutDeselect(unit, forceMultiSelect);
            }
        }

        /// <summary>
        /// Removes a unit from the selection; in management its squad label is deselected too.
        /// </summary>
        public void DeselectUnit(Unit unit)
        {
            selectedUnits.Remove(unit);
            unit.Deselect();

            if (GameMode == GameMode.MANAGEMENT)
            {
                MonoBehaviourSingleton<ManagementController>.instance.DeselectSelected(unit.Squad);
            }
        }
        public void DeselectUnit(Squad squad)
        {
            var unit = unitList.FirstOrDefault(u => u.Squad == squad);
            if(unit != null)
            {
                DeselectUnit(unit);
            }
        }

        /// <summary>
        /// Replaces the selection with one living unit. In a duty the unit answers on the radio, or
        /// reports weather immobilisation. The camera follows it when given, and OnUnitSelected is
        /// raised last.
        /// </summary>
        public void SelectUnit(Unit unit, MapCamera followCamera = null, bool wasClicked = false)
        {
            if (unit.IsDead)
            {
                return;
            }

            DeselectAllUnits();
			
            selectedUnits.Add(unit);
            unit.Select();

            if (GameMode == GameMode.DUTY)
            {
                if (unit.IsImmobilizedByWeather)
                {
                    unit.TellOnRadioImpossibleDoToWeather();
                }
                else
                {
                    unit.TellOnRadioChoose();
                }
            }

            if (followCamera != null)
            {
                followCamera.Follow(unit.transform, 5);
            }

            if (GameMode == GameMode.MANAGEMENT)
            {
                MonoBehaviourSingleton<ManagementController>.instance.SelectSquadLabel(unit.Squad, MonoBehaviourSingleton<SelectionManager>.instance.IsSelecting(), wasClicked);
            }

            MonoBehaviourSingleton<PathLineHolder>.instance.ChangeAllPathColor(false);
            MonoBehaviourSingleton<PathLineHolder>.instance.ChangePathColor(unit.transform, true, false);

            if (OnUnitSelected != null)
            {
                OnUnitSelected(unit);
            }
        }

        public void SelectUnit(Unit unit)
        {
            SelectUnit(unit, MonoBehaviourSingleton<CameraManager>.instance.GameCamera, false);
        }

        /// <summary>
        /// Walks backwards because DeselectUnit removes entries from selectedUnits during the loop.
        /// </summary>
        public void DeselectAllUnits()
        {
            for (int i = selectedUnits.Count - 1; i >= 0; --i)
            {
                Unit unit = selectedUnits[i];
                if (unit != null)
                {
                    DeselectUnit(unit);
                }
            }
        }

        public bool IsSelected(Squad squad)
        {
            Unit unit = unitList.FirstOrDefault(u => u.Squad == squad);
            return unit != null && IsSelected(unit);
        }

        public bool IsSelected(Unit unit)
        {
            return selectedUnits.Contains(unit);
        }

        /// <summary>
        /// Records the incident among those removed from the map for the duty statistics.
        /// </summary>
        public void FailIncident(IncidentInstance incidentInstance)
        {
            Debug.Log("Failed to respond to " + incidentInstance.Type.id);

            levelData.activeStatistics.incidentsRemovedFromMap.Add(incidentInstance);
        }

        /// <summary>
        /// Auto-solves the first incident until the list is empty. Each pass that does not shrink
        /// incidentList counts as a failure, and the loop stops on the 11th so an incident that
        /// never leaves cannot hang it.
        /// </summary>
        public void FinishAllIncidents(ForceFinishType finishType)
        {
            int countToBreak = 0;
            while (incidentList.Count > 0)
            {
    						Incident incident=incidentList[0];
    						int somBefor=incidentList.Count;
                incident.AutoSolve(finishType);
    						int somAfter=incidentList.Count;
    						if(somBefor==somAfter){
    							countToBreak++;
    							Debug.LogError("GameManager Incident is not solving");
    						}
    						if(countToBreak>10){
    							Debug.LogError("GameManager countToBreak > 10 ");
    							break;
    						}
            }
        }

        /// <summary>
        /// Raises ZeroScenes when the last scene is removed.
        /// </summary>
        public void RemoveScene(Scene scene)
        {
            sceneList.Remove(scene);

            if (sceneList.Count == 0)
            {
                ZeroScenes();
            }
        }

        public void UpdateIncidentList(bool force)
        {	
            InGameUI.incidentsList.UpdateListIfOpened(incidentList, force);
        }

        /// <summary>
        /// Clears view data and logs a menu exit before switching to the main menu state.
        /// </summary>
        internal void ExitToMainMenu()
        {
            ViewData.Clear();
            LogExitState(true);
            MonoBehaviourSingleton<GameStateManager>.instance.SetState(new MainMenuState());
        }
        /// <summary>
        /// Created in Awake; records how the session ended and the summary status shown at duty
        /// end.
        /// </summary>
        LogExitState exitState;
        public void LogExitState(bool exitToMenu)
        {
            if (exitState != null)
            {
                exitState.LogExit(exitToMenu);
            }
        }

        public Unit GetFirstUnitOfType(ManagementObject.ObjectType unitType)
        {
            foreach (Unit unit in unitList)
            {
                if (unit.Squad.Type == unitType)
                {
                    return unit;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first living, non-water unit of a type. ARMY is looked up as POLICE, and
        /// POLICE also matches army units, so both types share one entry.
        /// </summary>
        public Unit GetFirstNonWaterUnitOfType(ManagementObject.ObjectType unitType)
        {
            if (unitType == ManagementObject.ObjectType.ARMY) unitType = ManagementObject.ObjectType.POLICE; //navigation bar only handle police and pgr, army is grabbed as police

            foreach (Unit unit in unitList)
            {
                if (unit.Squad.Type == unitType || (unit.Squad.Type == ManagementObject.ObjectType.ARMY && unitType == ManagementObject.ObjectType.POLICE))
                {
                    if (unit.Squad.VehicleType.Terrain != "water" && !(unit.CurrentState is UnitDeadState))
                    {
                        return unit;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Switches the active level. Handlers of the old level's story modules are removed, and
        /// handlers are set up for the new level's modules that are in progress and not turned off
        /// by the user. data must not be null, because its first area sets the currency symbol
        /// before anything else.
        /// </summary>
        public void SetLevelData(LevelData data)
        {
            if(levelData != null)
            {
                foreach (StoryModule storyModule in levelData.storyModulesList)
                {
                    storyModule.UnsetHandlers();
                }
            }
            CurrencyCharacters.SetCurrentSymbol(data.districtsData.areas[0].isoCode, data.districtsData.areas[0].region);
            levelData = data;
            if(levelData != null)
            {
                foreach (StoryModule storyModule in levelData.storyModulesList)
                {
                    if(storyModule.CompletionState == CompletionState.IN_PROGRESS)
                    {
                        if(storyModule.freegameSpecification != null && storyModule.freegameSpecification.userHasDeactivated)
                        {
                            Debug.LogError("story module not active because user userHasDeactivated sm.id="+storyModule.id);
                        }
                        else
                        {
                            storyModule.SetupHandlers();
                        }
                    }
                }
            }
            if (LevelDataChanged != null)
            {
                LevelDataChanged(levelData);
            }
        }

        public string log;
        public List<int> tmp = new List<int>();
        public void SetPsedoLog(string _log)
        {
            log = _log;
        }

        /// <summary>
        /// Keeps each value at most once in tmp.
        /// </summary>
        public void SetPsedoLog2(int i)
        {
            if (!tmp.Contains(i))
            {
                tmp.Add(i);
            }
        }

        /// <summary>
        /// Logs onsite items, squads and members of every remaining scene, but only once duty time
        /// is up. Each scene is logged inside its own try, so one bad scene does not stop the rest.
        /// </summary>
        public void LogScenesState()
        {
            if (TimeController.DutyTime <= TimeController.TimeSinceDutyStart)
            {
                for (int i = 0; i < sceneList.Count; ++i)
                {
                    try
                    {
                        Scene scene = sceneList[i];
                        Debug.Log("Waiting for scene: " + scene.IncidentScene.id + " incident: " + scene.IncidentInstance.Type.id);

                        Debug.Log("Onsite items: ");
                        foreach (OnsiteItemObject onsiteItem in scene.Onsite.onsiteItems)
                        {
                            Debug.Log(" - " + onsiteItem.onsiteItem.id + " - type - " + onsiteItem.OnsiteType + " - task: " + onsiteItem.CurrentTask);
                        }

                        Debug.Log("Onsite squads: ");
                        foreach (SquadObject sqadObject in scene.Onsite.squads)
                        {
                            Debug.Log(" - squad: " + sqadObject.squad.Name);
                            Debug.Log("    - members: ");
                            foreach (TeamMember member in sqadObject.squad.members)
                            {
                                Debug.Log("           " + member.appearance.FullName);
                            }

                            Debug.Log("    - vehicle members: ");
                            foreach (TeamMember member in sqadObject.listTeamMember)
                            {
                                Debug.Log("           " + member.appearance.FullName);
                            }

                            Debug.Log("    - spawned members: ");
                            foreach (TeamMemberObject member in sqadObject.spawnedTeamMembers)
                            {
                                Debug.Log("           " + member.member.appearance.FullName);
                            }
                        }

                        Debug.Log("Onsite members: ");
                        foreach (TeamMemberObject teamMember in scene.Onsite.teamMembers)
                        {
                            Debug.Log(" - " + teamMember.member.appearance.FullName + " - currentTask: " + teamMember.CurrentTask);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("com.drarezo exception when logging scenes: " + e);
                    }
                }
            }
        }
    }
}
