/*
 * Runs the game's tutorials: Start subscribes handlers to many game, UI and audio events, and each
 * handler asks StartTutorial for one tutorial id. StartTutorial checks the level flag, the player
 * option and the list of ids already played, then finds the matching GenericTutorial in the
 * serialized list. ActivateTutorial enqueues that tutorial on the TaskExecuter, and the id is
 * recorded in the player config. While tutorials run, the highlight methods set TargetDotState,
 * and Update blends CurrentDotState toward it along DotBlendAnimation and sends the result to the
 * overlay shader. Tutorial steps show their text and voice through SetTutorialOption and advance
 * through SkipCurrentTutorialState. When the executer goes idle or the player aborts,
 * TutorialsEnded restores time control, audio and incident generation.
 */
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine.EventSystems;
using com.drarezo.operator112.units;
using com.drarezo.operator112.gamelogic;
using System;
using System.Collections;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.gamelogic.audio;
using System.Collections.Generic;
using com.drarezo.operator112.cameras;
using com.drarezo.worldmaker.builder;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.city;
using TMPro;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.menu.options;


namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Class responsible for handling in-game tutorials
    /// 
    /// Tutorials are local tasks that can fork other tutorial to do complex flow
    /// 
    /// Adding new tutorials: 
    ///     1. Create a new const on top of the file with tutorial id
    ///     2. Create a new method with launching conditions and StartTutorial method
    ///     3. Add methods with blockades if needed
    ///     4. Subscribe and unsubscribe to events in appopriate methods ( see OnDestroy )
    ///     5. Configure and create tutorial prefab
    /// </summary>
    public class TutorialManager : MonoBehaviourSingleton<TutorialManager>, IPointerClickHandler
    {
        /// <summary>
        /// Shown on game start
        /// </summary>
        public const string TUTORIAL_V2_NEW_INCIDENT = "tutorial_v2_new_incident";

        /// <summary>
        /// Shown when a new incident is spawned after first
        /// </summary>
        public const string TUTORIAL_V2_INCIDENT_PANEL = "tutorial_v2_incident_panel";

        /// <summary>
        /// Show after clicking the car button for the first time
        /// </summary>
        public const string TUTORIAL_V2_UNIT_SELECTED = "tutorial_v2_unit_selected";

        /// <summary>
        /// Shown after finding the on-scene button for the first time
        /// </summary>
        public const string TUTORIAL_V2_ONSITE = "tutorial_v2_onsite";
        /// <summary>
        /// Shown before the first call to emergency number is received
        /// </summary>
        public const string TUTORIAL_V2_NEW_CALL = "tutorial_v2_new_call";
        /// <summary>
        /// Shown after ending the call
        /// </summary>
        public const string TUTORIAL_V2_END_CALL = "tutorial_v2_end_call";
        /// <summary>
        /// Show on the game end for the first
        /// </summary>
        public const string TUTORIAL_V2_END_DUTY = "tutorial_v2_end_duty";
        /// <summary>
        /// Show after first hq management screen opening
        /// </summary>
        public const string TUTORIAL_V2_MANAGEMENT = "tutorial_v2_management";

        /// <summary>
        /// Show after creating new units for the first time
        /// </summary>
        public const string TUTORIAL_V2_CREATE_UNIT = "tutorial_v2_create_unit";

        /// <summary>
        /// Show before the first try of deployment.
        /// </summary>
        public const string TUTORIAL_V2_DEPLOY_TIP = "tutorial_v2_deploy_tip";

        /// <summary>
        /// Explain oddities an station
        /// </summary>
        public const string TUTORIAL_V2_STATIONS = "tutotial_v2_stations";

        /// <summary>
        /// Shown after the first incident resolution
        /// </summary>
        public const string TUTORIAL_V2_DUTY_REPUTATION = "tutorial_v2_duty_reputation";

        /// <summary>
        /// Shown after first house catching fire
        /// </summary>
        public const string TUTORIAL_V2_FIRE_START = "tutorial_v2_fire_start";

        /// <summary>
        /// Show before first reinforcements panel oppened
        /// </summary>
        public const string TUTORIAL_V2_REINFORCEMENTS = "tutorial_v2_reinforcements";

        /// <summary>
        /// Show before first search incident race shown in the panel
        /// </summary>
        public const string TUTORIAL_V2_SELECT_SEARCH = "tutorial_v2_select_search";

        /// <summary>
        /// Show before first shootout incident arrives at the team
        /// </summary>
        public const string TUTORIAL_V2_SHOOTOUT_START = "tutorial_v2_shootout_start";

        /// <summary>
        /// Explain weather element in management screen
        /// </summary>
        public const string TUTORIAL_V2_MGMT_WEATHER = "tutorial_v2_mgmt_weather";
        /// <summary>
        /// Explain facilities element in management screen
        /// </summary>
        public const string TUTORIAL_V2_MGMT_FACILITIES = "tutorial_v2_mgmt_facilities";
        /// <summary>
        /// Explain districts element in management screen
        /// </summary>
        public const string TUTORIAL_V2_MGMT_DISTRICTS = "tutorial_v2_mgmt_districts";
        /// <summary>
        /// Explain missions element in management screen
        /// </summary>
        public const string TUTORIAL_V2_MGMT_MISSIONS = "tutorial_v2_mgmt_missions";
        /// <summary>
        /// Explain mails element in management screen
        /// </summary>
        public const string TUTORIAL_V2_MGMT_MAILS = "tutorial_v2_mgmt_mails";
        /// <summary>
        /// Explain stats element in management screen
        /// </summary>
        public const string TUTORIAL_V2_MGMT_STATS = "tutorial_v2_mgmt_stats";

        /// <summary>
        /// Started from ManagementStarted, and only when the level's progress data has dispatchers
        /// unlocked, right after the management tutorial has been requested.
        /// </summary>
        public const string TUTORIAL_V2_DISPATCHER_ASSIGN = "tutorial_v2_dispatcher_assign";
        /// <summary>
        /// Show on end of the first shift - add disctricts panel
        /// </summary>
        public const string TUTORIAL_V2_ADD_DISTRICT_CAMPAIGN = "tutorial_v2_add_district_campaign";

        /// <summary>
        /// Show on end of the first shift - add disctricts panel
        /// </summary>
        public const string TUTORIAL_V2_ADD_DISTRICT_FREEGAME = "tutorial_v2_add_district_freegame";
        /// <summary>
        /// Show after entering the incident on-site first time
        /// </summary>
        public const string TUTORIAL_V2_RADIO = "tutorial_v2_radio";
        /// <summary>
        /// Show after starting first duty
        /// </summary>
        public const string TUTORIAL_V2_FIRST_DUTY = "tutorial_duty";
        /// <summary>
        /// explain VIP concept
        /// </summary>
        public const string TUTORIAL_V2_VIP = "tutorial_v2_vip";

        /// <summary>
        /// Started by RunShootoutHelpTutorial whenever FightTask reports a shootout; the one-time
        /// check makes only the first call show it.
        /// </summary>
        public const string TUTORIAL_V2_SHOOTOUT_HELP = "tutorial_v2_shootout_help";


        //tutorial parameters 
        //time to finish moving the dot
        public AnimationCurve DotBlendAnimation;
        //mask slide speed in pixels per sec
        private const float MOVE_SPEED = 300.0f;
        //radius shrink/widen speed in pixel per sec
        private const float RADIUS_SPEED = 300.0f;
        //metric aspect staying
        private const float METRIC_SPEED = 1.0f;
        //interior size change - normalized float
        private const float INTERIOR_SPEED = 400.0f;
        /// <summary>
        /// Seconds since the spotlight last got a new animated target. HighlightRectRound,
        /// HighlightRectRect and ZoomOff reset it to zero. Update adds scaled frame time to it and
        /// divides by totalAnimTimeSec, clamped to 0..1. UpdateRect does not reset it, so once the
        /// blend has run its full second, tracking targets are followed at the curve's end value.
        /// </summary>
        private float animTimeSec = 0;

        /// <summary>
        /// Update ORs this with AlwaysShowPulse and passes the result as the shader's pulse flag on
        /// every recalculated frame.
        /// </summary>
        public bool ShowPulse;
        /// <summary>
        /// Set in Start from the dev config's onlyFocus flag, so that mode keeps the pulse on
        /// regardless of ShowPulse.
        /// </summary>
        public bool AlwaysShowPulse;

        /// <summary>
        /// Returns the serialized list itself, not a copy, so changes made through it affect
        /// StartTutorial's lookup.
        /// </summary>
        public List<GenericTutorial> GetTutorials { get { return tutorials; } }
        public TaskExecuter TaskExecuter { get { return exec; } }
        
        /// <summary>
        /// StartTutorial searches this list by Id in order and uses the first match, skipping null
        /// entries. Ids that match no entry are logged as errors.
        /// </summary>
        [SerializeField] private List<GenericTutorial> tutorials;
        /// <summary>
        /// Darkening image of the overlay. Start makes it fully transparent in onlyFocus mode, and
        /// SetOverlayRaycastState toggles whether it catches pointer raycasts.
        /// </summary>
        [SerializeField] private Image overlayImage;
        /// <summary>
        /// Parent of the temporary highlight objects. Its RectTransform size is the space that
        /// viewport coordinates are scaled into when a map element is followed.
        /// </summary>
        public GameObject Overlay;
        /// <summary>
        /// Switched on by ActivateTutorial and off by TutorialsEnded.
        /// </summary>
        public GameObject tutorialObj;
        /// <summary>
        /// Cached RectTransform of Overlay. UpdateRect fills it lazily, ManagementStarted clears it
        /// so it is fetched again, and SetRectHighlightPosition refetches it on every call.
        /// </summary>
        private RectTransform canvasRect;

        public Button SkipTutorialButton;
        public TutorialPanel Panel;

        /// <summary>
        /// TaskExecuter on the same GameObject, fetched in Start. Tutorials are queued on it, and
        /// its idle event ends the tutorial session.
        /// </summary>
        private TaskExecuter exec;

        /// <summary>
        /// Where the spotlight is heading. All three dot states start with the same values, so
        /// Update has nothing to blend until a highlight method or ZoomOff sets a new target.
        /// </summary>
        public DotState TargetDotState = new DotState
        {
            Position = Vector2.zero,
            Radius = 2000.0f,
            Shape = 2.0f,
            InteriorX = 1.0f,
            InteriorY = 1.0f,
        };
        /// <summary>
        /// The values actually written to the shader. Update recomputes them every running frame by
        /// lerping from BaseDotState to TargetDotState.
        /// </summary>
        public DotState CurrentDotState = new DotState
        {
            Position = Vector2.zero,
            Radius = 2000.0f,
            Shape = 2.0f,
            InteriorX = 1.0f,
            InteriorY = 1.0f,
        };

        /// <summary>
        /// Snapshot of CurrentDotState taken whenever an animated target is set. The blend
        /// therefore starts from where the dot currently is instead of jumping from an older start
        /// point.
        /// </summary>
        public DotState BaseDotState = new DotState
        {
            Position = Vector2.zero,
            Radius = 2000.0f,
            Shape = 2.0f,
            InteriorX = 1.0f,
            InteriorY = 1.0f,
        };

        /// <summary>
        /// Length of one blend in seconds; animTimeSec / totalAnimTimeSec reaches 1 after this time
        /// and is clamped there.
        /// </summary>
        private float totalAnimTimeSec = 1.0f;

        public TextMeshProUGUI tutorialTitleText;
        public Button confirmButton;

        /// <summary>
        /// While true, Update skips blending and shader updates entirely; SetupBackground(true)
        /// sets it after writing a fixed dot.
        /// </summary>
        private bool stopShaderRecalculation = false;
        /// <summary>
        /// Frames Update should still skip after SetupBackground(false). It is decremented on every
        /// skipped frame, including frames skipped because of stopShaderRecalculation.
        /// </summary>
        private int frameCounter = 0;

        [SerializeField] private AudioSource audioSource;
        /// <summary>
        /// Voice clip currently loaded. It is unloaded before a new clip replaces it and again in
        /// TutorialsEnded.
        /// </summary>
        private AudioClip lastAudioClip;

        /// <summary>
        /// Toggled by SetTutorialBlockingLayerState.
        /// </summary>
        [SerializeField]
        private GameObject blockingLayer;

        public delegate void OnClick(PointerEventData eventData);

        /// <summary>
        /// Raised by OnPointerClick with the click data, so tutorial steps can react to clicks on
        /// this component.
        /// </summary>
        public event OnClick PointerClickHandler;

        /// <summary>
        /// Sets the voice volume to the product of the main and background levels, for example 0.8
        /// * 0.5 = 0.4. It runs on either mixer event and once at the end of Start.
        /// </summary>
        public void AudioVolumeChanged()
        {
            audioSource.volume = AudioMixer.Main * AudioMixer.Background;
        }

        public Scene lastShootoutScene;

        /// <summary>
        /// Needs the GameManager, DutySummary and ManagementController singletons to exist, since
        /// their instances are dereferenced here. The executer is fetched first because handlers
        /// subscribed below reach it through StartTutorial.
        /// </summary>
        private void Start()
        {
            exec = GetComponent<TaskExecuter>();
            // When the executer runs out of queued tasks, TutorialsEnded performs the shared
            // cleanup.
            exec.OnTaskIdle += TutorialsEnded;
            // The skip button drops every queued and nested tutorial at once through
            // AbortTutorial.
            ButtonAssignment.Assign(SkipTutorialButton, AbortTutorial, ClickType.NORMAL, null);
            // The confirm button only advances the current step, through the parameterless
            // wrapper.
            ButtonAssignment.Assign(confirmButton, SkipCurrentTutorialStateWithoutParameters, ClickType.NORMAL, null);

            //subscribe to events
            GameManager.instance.DutyStarted += DutyStarted;
            GameManager.instance.DutyEnded += DutyEnded;
            GameManager.instance.ManagementStarted += ManagementStarted;
            // End-of-duty and add-district tutorials hang off the duty summary screen's events.
            DutySummary.instance.DutySummaryShown += EndDutyTutorial;
            DutySummary.instance.AddDistrictPanelShown += AddDistrictsTutorial;
            CallWindow.CallStarted += OnCallStart;
            CallWindow.CallEnded += OnCallEnd;
            BigFireGrid.StartBurning += OnFireStart;
            BigFireGrid.EvacuationIncidentSpawned += OnEvacuationIncidentSpawned;
            UnitsReinforcementsPanel.OnReinforcementsPanelOpen += RunReinforcementsTutorial;
            IncidentSpawner.OnSearchSpawned += OnSearchSpawned;
            // Two handlers share the spawn event. Only RunNewIncidentTutorial currently starts
            // anything.
            IncidentSpawner.OnSceneSpawned += RunNewIncidentTutorial;
            IncidentSpawner.OnSceneSpawned += RunFirstShootoutTutorial;
            // RunIncidentInfoTutorial and RunSearchTutorial both listen to this event, so opening
            // a search incident's info can enqueue two tutorials one after the other.
            GameManager.instance.incidentInfo.OnIncidentSceneInfoShown += RunIncidentInfoTutorial;
            GameManager.instance.incidentInfo.OnPanelClosed += RunReputationTutorial;
            GameManager.instance.incidentInfo.OnToggleOnsite += RunOnsiteTutorial;
            GameManager.instance.incidentInfo.OnIncidentSceneInfoShown += RunSearchTutorial;
            GameManager.instance.radioBar.OnListShown += RunRadioTutorial;
            GameManager.instance.OnUnitSelected += RunUnitSelectedTutorial;
            // Map layer visibility changes feed the stations tutorial.
            UI.ViewData.LayerVisibilityChanged += RunStationsTutorial;
            LevelDataHelper.NewUnitCreated += RunNewUnitTutorial;
            ManagementController.instance.DutyStarting += RunShowDeploymentTip;
            ManagementController.InfoToggled += RunManagementInfoTutorial;
            FightTask.OnShootoutStarted += RunShootoutHelpTutorial;
            AudioMixer.MainVolumeChanged += AudioVolumeChanged;
            AudioMixer.BackgroundVolumeChanged += AudioVolumeChanged;
            // Applies the current mixer levels once, since the volume events only fire on later
            // changes.
            AudioVolumeChanged();

            // In onlyFocus mode the dark overlay is hidden and the pulse is forced on, so only the
            // highlight marks the focus.
            if (Config.instance.devConfig.tutorialConfig.onlyFocus)
            {
                overlayImage.color = new Color(0, 0, 0, 0);
            }
            AlwaysShowPulse = Config.instance.devConfig.tutorialConfig.onlyFocus;
        }

        /// <summary>
        /// Chooses one id by priority: an incident whose type id equals the VIP call id gets the
        /// VIP tutorial; otherwise one with at least one dangerous suspect gets the shootout
        /// tutorial; otherwise the generic one. Each id is shown once, so if the first spawn is a
        /// VIP incident, a later ordinary incident still gets the generic tutorial.
        /// </summary>
        private void RunNewIncidentTutorial(IncidentScene newScene)
        {
            // Incidents without an incident or type are ignored, since the type id is needed for
            // the VIP comparison.
            if(newScene == null || newScene.incident == null || newScene.incident.Type == null)
            {
                return;
            }


            //VIP type check
            if(newScene.incident.Type.id == Config.instance.devConfig.eventConfig.vipEventConfig.callId)
            {
                StartTutorial(TUTORIAL_V2_VIP, true);
            }
            //shootout check
            else if (newScene.DangerousSuspects >= 1)
            {
                StartTutorial(TUTORIAL_V2_SHOOTOUT_START, true);
            }
            else StartTutorial(TUTORIAL_V2_NEW_INCIDENT, true);
        }

        private void RunShootoutHelpTutorial(Scene scene)
        {
            // The scene is stored even when the tutorial does not start, for example after it has
            // already been played.
            lastShootoutScene = scene;
            StartTutorial(TUTORIAL_V2_SHOOTOUT_HELP, true);
        }

        private void RunIncidentInfoTutorial(Scene scene)
        {
            // A null scene is ignored. Caller scenes are also skipped and only other incident
            // scenes trigger the panel tutorial.
            if (scene != null)
            {
                //skip on tutorial calls
                if (scene.IncidentScene != null && !scene.IncidentScene.isCallerScene)
                {
                    StartTutorial(TUTORIAL_V2_INCIDENT_PANEL, true);
                }
            }
        }

        private void RunReputationTutorial()
        {
            StartTutorial(TUTORIAL_V2_DUTY_REPUTATION, true);
        }

        private void RunOnsiteTutorial(Scene scene)
        {
            // The scene is recentred only when the tutorial really started, so later on-site
            // toggles leave the camera alone.
            if (StartTutorial(TUTORIAL_V2_ONSITE, true))
            {
                scene.OnClick(); // move scene to the center of screen
            }
        }

        private void RunUnitSelectedTutorial(Unit unit)
        {
            // Selecting units outside duty mode, such as in management, never triggers this
            // tutorial.
            if (GameManager.instance.GameMode == GameMode.DUTY)
            {
                StartTutorial(TUTORIAL_V2_UNIT_SELECTED, true);
            }
        }

        private void RunReinforcementsTutorial()
        {
            StartTutorial(TUTORIAL_V2_REINFORCEMENTS, true);
        }

        private void RunSearchTutorial(Scene scene)
        {
            // Only SEARCH scene views qualify; the scene is dereferenced without a null check.
            if (scene.SceneTypeView == Scene.SceneType.SEARCH)
            {
                StartTutorial(TUTORIAL_V2_SELECT_SEARCH, true);
            }
        }
        //radio button clicked
        private IEnumerator radioTutorialCoroutine;
        /// <summary>
        /// The stored coroutine works as a lock: openings of the radio list during the one-second
        /// wait are ignored instead of starting more waits.
        /// </summary>
        private void RunRadioTutorial(GameObject radioListObj)
        {
            if (radioTutorialCoroutine != null)
                return;

            radioTutorialCoroutine = WaitAndRunRadioTutorial(radioListObj);
            StartCoroutine(radioTutorialCoroutine);
        }

        /// <summary>
        /// Waits in real time, so a paused time scale does not hold it back. It starts the tutorial
        /// only if the list is still open and no tutorial task is running, then releases the lock
        /// in either case.
        /// </summary>
        private IEnumerator WaitAndRunRadioTutorial(GameObject radioListObj)
        {
            //delay after zoom is done - also anim delay
            yield return new WaitForSecondsRealtime(1.0f);

            if (radioListObj.activeInHierarchy && !exec.IsExecutingTask)
            {
                StartTutorial(TUTORIAL_V2_RADIO, true);
            }
            radioTutorialCoroutine = null;
        }

        private void RunFirstShootoutTutorial(IncidentScene newScene)
        {
        }

        private void OnSearchSpawned()
        {
        }

        /// <summary>
        /// Triggered when a building in the fire grid starts burning; the one-time check means only
        /// the first fire shows it.
        /// </summary>
        private void OnFireStart()
        {
            StartTutorial(TUTORIAL_V2_FIRE_START, true);
        }

        private void OnEvacuationIncidentSpawned()
        {
        }

        private void OnCallStart()
        {
            // Call start and end each have their own tutorial, both started with the one-time
            // check.
            StartTutorial(TUTORIAL_V2_NEW_CALL, true);
        }

        private void OnCallEnd()
        {
            StartTutorial(TUTORIAL_V2_END_CALL, true);
        }


        /// <summary>
        /// Instance-based events are removed only when their owner still exists, since the owners
        /// can be destroyed first. Static events are removed unconditionally. Removing a handler
        /// that AddTutorialToSkip already removed is a no-op for C# events.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (GameManager.instance != null)
            {
                GameManager.instance.DutyStarted -= DutyStarted;
                GameManager.instance.DutyEnded -= DutyEnded;
                GameManager.instance.ManagementStarted -= ManagementStarted;
                GameManager.instance.incidentInfo.OnIncidentSceneInfoShown -= RunIncidentInfoTutorial;
                GameManager.instance.incidentInfo.OnPanelClosed -= RunReputationTutorial;
                GameManager.instance.incidentInfo.OnToggleOnsite -= RunOnsiteTutorial;
                GameManager.instance.incidentInfo.OnIncidentSceneInfoShown -= RunSearchTutorial;
                GameManager.instance.radioBar.OnListShown -= RunRadioTutorial;
                GameManager.instance.OnUnitSelected -= RunUnitSelectedTutorial;
            }
            if (ManagementController.instance != null)
            {
                ManagementController.instance.DutyStarting -= RunShowDeploymentTip;
            }
            if (DutySummary.instance != null)
            {
                DutySummary.instance.DutySummaryShown -= EndDutyTutorial;
                DutySummary.instance.AddDistrictPanelShown -= AddDistrictsTutorial;
            }

            ManagementController.InfoToggled -= RunManagementInfoTutorial;

            CallWindow.CallStarted -= OnCallStart;
            CallWindow.CallEnded -= OnCallEnd;

            BigFireGrid.StartBurning -= OnFireStart;
            BigFireGrid.EvacuationIncidentSpawned -= OnEvacuationIncidentSpawned;

            UnitsReinforcementsPanel.OnReinforcementsPanelOpen -= RunReinforcementsTutorial;
            IncidentSpawner.OnSearchSpawned -= OnSearchSpawned;
            IncidentSpawner.OnSceneSpawned -= RunFirstShootoutTutorial;
            IncidentSpawner.OnSceneSpawned -= RunNewIncidentTutorial;

            AudioMixer.MainVolumeChanged -= AudioVolumeChanged;
            AudioMixer.BackgroundVolumeChanged -= AudioVolumeChanged;

            LevelDataHelper.NewUnitCreated -= RunNewUnitTutorial;
            UI.ViewData.LayerVisibilityChanged -= RunStationsTutorial;
            FightTask.OnShootoutStarted -= RunShootoutHelpTutorial;
        }

        /// <summary>
        /// Fires for the POIS layer in duty mode. Because isEnabled is not checked, hiding the
        /// layer triggers it as well as showing it.
        /// </summary>
        private void RunStationsTutorial(MapLayer layer, bool isEnabled)
        {
            if (layer == MapLayer.POIS
                && GameManager.instance.GameMode == GameMode.DUTY)
            {
                StartTutorial(TUTORIAL_V2_STATIONS, true);
            }
        }

        /// <summary>
        /// Scenario levels never show the tip. When the tip does start, args.canStart is cleared,
        /// so the duty does not begin on this attempt. On the next attempt the tip has been
        /// recorded as played, StartTutorial returns false and the duty starts.
        /// </summary>
        private void RunShowDeploymentTip(ManagementController.StartDutyEventArgs args)
        {
            if (LevelDataHelper.GetLevelData().isScenario)
            {
                return;
            }

            if (StartTutorial(TUTORIAL_V2_DEPLOY_TIP))
            {
                args.canStart = false;
            }
        }

        /// <summary>
        /// Maps each management info panel to its explanatory tutorial; every mapped call uses the
        /// default one-time check.
        /// </summary>
        private void RunManagementInfoTutorial(gamelogic.InfoType infoType)
        {
            if (infoType == gamelogic.InfoType.DISTRICTS)
            {
                StartTutorial(TUTORIAL_V2_MGMT_DISTRICTS);
            }
            else if (infoType == gamelogic.InfoType.MAIL)
            {
                StartTutorial(TUTORIAL_V2_MGMT_MAILS);
            }
            else if (infoType == gamelogic.InfoType.OBJECTIVES)
            {
                StartTutorial(TUTORIAL_V2_MGMT_MISSIONS);
            }
            else if (infoType == gamelogic.InfoType.GENERAL_STATS)
            {
                StartTutorial(TUTORIAL_V2_MGMT_STATS);
            }
            else if (infoType == gamelogic.InfoType.WEATHER)
            {
                StartTutorial(TUTORIAL_V2_MGMT_WEATHER);
            }
            else if (infoType == gamelogic.InfoType.FACILITIES)
            {
            }
        }

        /// <summary>
        /// Public entry point, also used by DutyStarted.
        /// </summary>
        public void StartDutyTutorial()
        {
            StartTutorial(TUTORIAL_V2_FIRST_DUTY);
        }


        //new unit created in staff
        private void RunNewUnitTutorial(Squad data)
        {
            // The created squad is not inspected; any unit creation can trigger this, but the
            // one-time check limits it to the first.
            StartTutorial(TUTORIAL_V2_CREATE_UNIT);
        }

        /// <summary>
        /// In campaign play the first management phase (duty number 0) shows nothing here.
        /// Otherwise the management tutorial is queued first and the dispatcher tutorial after it,
        /// both on the same executer.
        /// </summary>
        private void ManagementStarted(int dutyNumber)
        {
            if(dutyNumber == 0)
            {
                if(LevelDataHelper.GetLevelData().campaignData.isCampaignPlay)
                {
                    return; //show first duty tutorial after mission tutorial end - in mission manager
                }
            }

            //when comming back from duty, the size is 0.
            //this makes sure to connect with the new one
            canvasRect = null;

            StartTutorial(TUTORIAL_V2_MANAGEMENT, true);

            // Dispatcher assignment is only explained once the level's progress data marks
            // dispatchers as unlocked.
            if(LevelDataHelper.GetLevelData().progressData.dispatchersUnlocked)
            {
                StartTutorial(TUTORIAL_V2_DISPATCHER_ASSIGN,true);
            }
        }

        private void DutyEnded()
        {

        }

        private void DutyStarted()
        {
            // Every duty start requests the first-duty tutorial; the one-time check makes it
            // appear only once.
            StartDutyTutorial();
        }

        private void EndDutyTutorial()
        {
            StartTutorial(TUTORIAL_V2_END_DUTY, true);
        }

        /// <summary>
        /// Picks the campaign or free-game variant of the add-district tutorial from the level's
        /// campaign flag.
        /// </summary>
        private void AddDistrictsTutorial()
        {
            if (LevelDataHelper.GetLevelData().campaignData.isCampaignPlay)
            {
                StartTutorial(TUTORIAL_V2_ADD_DISTRICT_CAMPAIGN, true);
            }
            else
            {
                StartTutorial(TUTORIAL_V2_ADD_DISTRICT_FREEGAME, true);
            }
        }

        /// <summary>
        /// Parameterless form bound to the confirm button in Start; it advances with no callback
        /// and ends the task.
        /// </summary>
        public void SkipCurrentTutorialStateWithoutParameters()
        {
            SkipCurrentTutorialState();
        }

        /// <summary>
        /// Runs through a coroutine. With endTask false there is no yield before the callback, so
        /// the action runs before StartCoroutine returns.
        /// </summary>
        public void SkipCurrentTutorialState(Action action = null, bool endTask = true)
        {
            StartCoroutine(CloseTutorialPanel(action, endTask));
        }

        /// <summary>
        /// With endTask set, it hides the panel and waits frame by frame until the panel's scale
        /// equals Vector3.zero before ending the current task, so the task ends only after the hide
        /// has fully shrunk the panel. The callback runs last, after the task has ended.
        /// </summary>
        IEnumerator CloseTutorialPanel(Action action, bool endTask)
        {
            if (endTask)
            {
                Panel.HidePanel();
                while (Panel.transform.localScale != Vector3.zero)
                {
                    yield return null;
                }

                // Unity's bool conversion of exec treats a missing or destroyed executer as false.
                if (exec && exec.CurrentTask != null)
                {
                    exec.CurrentTask.TaskEnded();
                }
            }

            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// Nested tasks are aborted before the queue itself, then the shared cleanup runs directly.
        /// </summary>
        public void AbortTutorial()
        {
            exec.AbortNestedTasks();
            exec.AbortAllTasks();

            TutorialsEnded();
        }

        /// <summary>
        /// Undoes what ActivateTutorial set up (time-change block, tutorial object, voice mute). It
        /// also zooms the spotlight out, stops and unloads the voice clip and unlocks incident
        /// generation. It runs both on executer idle and on abort.
        /// </summary>
        public void TutorialsEnded()
        {
            TimeController.SetBlockChangeTime(false);
            Panel.HidePanel();
            tutorialObj.SetActive(false);
            ZoomOff();
            audioSource.Stop();
            if (lastAudioClip != null)
            {
                lastAudioClip.UnloadAudioData();
            }
            lastAudioClip = null;
            IncidentSpawner.UnlockGenerationAllIncidents();

            if(Config.instance.devConfig.game.useTutorialVO)
            {
                AudioManager.instance.UnMute(AudioManager.MuteReason.TUTORIAL);
            }
        }

        /// <summary>
        /// Centres a round spotlight on the rect. The centre is the mean of the four world corners,
        /// shifted so the screen centre is the origin: on a 1920x1080 screen a centre at (960,540)
        /// becomes (0,0). The radius is half the larger side of the corners' bounding box. Shape is
        /// 2 with zero interior. Snapshotting the current state and resetting the timer starts a
        /// fresh one-second blend.
        /// </summary>
        public void HighlightRectRound(RectTransform rect, float radiusMod = 1.0f)
        {
            rect.GetWorldCorners(worldCorners);
            Vector3 center = (worldCorners[0] + worldCorners[1] + worldCorners[2] + worldCorners[3]) / 4.0f;

            Rect aabb = Utils.GetAABB(worldCorners);
            animTimeSec = 0.0f;

            BaseDotState.SetValuesFrom(CurrentDotState);
            TargetDotState.SetValues(
                new Vector2(center.x - Screen.width / 2, center.y - Screen.height / 2),
                GetRadiusForFocus(aabb, FocusOnRect.FocusType.CIRCLE),
                2.0f,
                0,
                0);

        }

        /// <summary>
        /// Rectangular variant with shape 4, interior half-extents equal to half the bounding box,
        /// and a radius of 5% of its larger side. A 200x100 rect gives interior (100,50) and radius
        /// 10.
        /// </summary>
        public void HighlightRectRect(RectTransform rect, float radiusMod = 1.0f)
        {
            rect.GetWorldCorners(worldCorners);
            Vector3 center = (worldCorners[0] + worldCorners[1] + worldCorners[2] + worldCorners[3]) / 4.0f;

            Rect aabb = Utils.GetAABB(worldCorners);
            animTimeSec = 0.0f;

            BaseDotState.SetValuesFrom(CurrentDotState);
            TargetDotState.SetValues(
                new Vector2(center.x - Screen.width / 2, center.y - Screen.height / 2),
                GetRadiusForFocus(aabb, FocusOnRect.FocusType.RECT),
                4.0f,
                aabb.width/2,
                aabb.height/2);
        }

        /// <summary>
        /// Retargets the spotlight without resetting the blend timer or the base state, so it can
        /// be called repeatedly to track a moving rect. A centre outside the screen parks the
        /// target at twice the screen size with radius 0. With a follow object, its world position
        /// is projected through the game camera and scaled to the overlay: viewport (0.25,0.5) on a
        /// 1600x900 overlay gives (-400,0). Otherwise screen-centred coordinates are used as in the
        /// highlight methods.
        /// </summary>
        public void UpdateRect(RectTransform rect, FocusOnRect.FocusType focusType, Transform followObj)
        {
            rect.GetWorldCorners(worldCorners);
            Vector3 center = (worldCorners[0] + worldCorners[1] + worldCorners[2] + worldCorners[3]) / 4.0f;
            Rect aabb = Utils.GetAABB(worldCorners);

            if (center.x > Screen.width || center.x < 0 ||
                center.y > Screen.height || center.y < 0)
            {
                TargetDotState.SetValues(
                    new Vector2(Screen.width * 2, Screen.height * 2), 0);
            }

            //check if initial circle is not visible
            //NOTE: this is the bugfix for the dot state not updated and no mouse
            else if (followObj != null){

                if (canvasRect == null)
                {
                    canvasRect = Overlay.GetComponent<RectTransform>();
                }           
                
                Vector3 viewportPoint = CameraManager.instance.GameCamera.Cam.WorldToViewportPoint(followObj.position);

                Vector2 position = new Vector2(viewportPoint.x * canvasRect.sizeDelta.x - (canvasRect.sizeDelta.x) * 0.5f,
                                               viewportPoint.y * canvasRect.sizeDelta.y - (canvasRect.sizeDelta.y) * 0.5f);
                TargetDotState.SetValues(
                    position,
                    GetRadiusForFocus(aabb, focusType)
                    );
            }
            else
            {
                TargetDotState.SetValues(
                    new Vector2(center.x - Screen.width / 2, center.y - Screen.height / 2),
                    GetRadiusForFocus(aabb, focusType)
                    );
            }
        }

        /// <summary>
        /// Circles use half the larger bounding-box side and rects use 5% of it; a 300x120 box
        /// gives 150 or 15. Any other focus type logs an error and returns 1.
        /// </summary>
        public float GetRadiusForFocus(Rect aabb, FocusOnRect.FocusType focusType)
        {
            switch (focusType)
            {
                case FocusOnRect.FocusType.CIRCLE:
                    return Math.Max(aabb.height, aabb.width) / 2;
                case FocusOnRect.FocusType.RECT:
                    return Math.Max(aabb.height, aabb.width) * 0.05f;
                default:
                    Debug.LogErrorFormat("Unsupported focus type: {0}", focusType);
                    return 1f;
            }
        }

        /// <summary>
        /// Sends the spotlight back to the screen centre with a radius of 60% of the larger screen
        /// side, 1152 on a 1920x1080 screen, which is more than the half-diagonal of about 1101.
        /// </summary>
        public void ZoomOff()
        {
            animTimeSec = 0.0f;

            BaseDotState.SetValuesFrom(CurrentDotState);
            TargetDotState.SetValues(
                new Vector2(0, 0),
                Math.Max(Screen.width, Screen.height) * 0.6f,
                2.0f,
                0,
                0);
        }

        /// <summary>
        /// Skips work while recalculation is stopped or frames remain to skip. After
        /// SetupBackground(false) the counter is 2, so two frames are skipped (2 to 1, 1 to 0) and
        /// the third resumes. The timer uses scaled deltaTime, so the blend does not advance while
        /// the time scale is 0.
        /// </summary>
        void Update()
        {
            if (stopShaderRecalculation || frameCounter > 0)
            {
                frameCounter--;
                return;
            }

            animTimeSec += Time.deltaTime;
            var blendValue = DotBlendAnimation.Evaluate(Mathf.Clamp01(animTimeSec / totalAnimTimeSec));
            CurrentDotState.LerpValues(BaseDotState, TargetDotState, blendValue);
            
            ShaderUtils.SetTutorialDot(
                CurrentDotState.Position, 
                CurrentDotState.Radius, 
                CurrentDotState.Shape,
                CurrentDotState.InteriorX,
                CurrentDotState.InteriorY,
                AlwaysShowPulse || ShowPulse);
        }

        /// <summary>
        /// Turning the background on writes one fixed dot with zero radius and pulse on, then
        /// freezes updates. Turning it off resumes updates after two skipped frames.
        /// </summary>
        public void SetupBackground(bool on)
        {
            if (on)
            {
                stopShaderRecalculation = true;
                ShaderUtils.SetTutorialDot(Vector2.zero, 0, 0, 0, 0, true);
            }
            else
            {
                frameCounter = 2;
                stopShaderRecalculation = false;
            }

        }


        /// <summary>
        /// Shared four-corner buffer used by the highlight and UpdateRect methods; every
        /// GetWorldCorners call overwrites it completely. GetHighlightSize uses its own local array
        /// with the same name.
        /// </summary>
        private static Vector3[] worldCorners = new Vector3[4];

        /// <summary>
        /// Will start tutorial specified by id
        /// Checks against tutorialsToSkip if the tutorial has been already played
        /// </summary>
        /// <param name="id">tutorial id</param>
        /// <param name="checkIfHasBeenStarted">check configuration for playing this tutorial once</param>
        /// <returns>returns whether it was possible to run the tutorial</returns>

        private bool StartTutorial(string id, bool checkIfHasBeenStarted = true)
        {
            // Checks run in this order: the level's tutorial flag, the player's global option,
            // then the played list (only when requested), and finally the lookup by id.
            var levelData = GameManager.instance.levelData;
            if (!levelData.showTutorial)
            {
                return false;
            }
            if (!Config.instance.playerConfig.options.gameplay.runTutorials)
            {
                Debug.LogFormat("Tutorial '{0}' skipped - all tutorials", id);
                return false;
            }
            if (checkIfHasBeenStarted && IsTutorialHasBeenStarted(id))
            {
                if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
                {
                    Debug.LogFormat("Tutorial '{0}' skipped - this tutorial", id);
                }
                return false;
            }

            // Only the first entry with the id is tried. ActivateTutorial returns false only when
            // the tutorial's execution conditions fail. The id is then not recorded, so a later
            // trigger tries again.
            for (int i = 0; i < tutorials.Count; i++)
            {
                if (tutorials[i] != null && tutorials[i].Id == id)
                {
                    if (ActivateTutorial(tutorials[i]))
                    {
                        // Recorded as played only after a successful activation; AddTutorialToSkip
                        // may still decline to record it, depending on the dev config.
                        AddTutorialToSkip(id);
                        return true;
                    }
                    else
                    {
                        return false; // tutorial is running
                    }
                }
            }
            Debug.LogErrorFormat("Incorrect tutorial id: {0}", id);
            return false;
        }

        /// <summary>
        /// Appends the id to the skip list and saves the player config unless it is already listed.
        /// Unlike AddTutorialToSkip, it ignores the skipFinishedTutorials setting and does not
        /// unsubscribe any handler.
        /// </summary>
        public void SetTutorialAsPlayed(string id)
        {
            if (Array.Exists(Config.instance.playerConfig.tutorialsToSkip, x => (x == id)) == false)
            {
                int newlen = Config.instance.playerConfig.tutorialsToSkip.Length + 1;
                Array.Resize<string>(ref Config.instance.playerConfig.tutorialsToSkip, newlen);
                Config.instance.playerConfig.tutorialsToSkip[newlen - 1] = id;
                Config.instance.SavePlayerConfig();
            }
        }

        public bool IsTutorialHasBeenStarted(string id)
        {
            // A null skip list counts as nothing played.
            return (Config.instance.playerConfig.tutorialsToSkip != null &&
                    Array.IndexOf(Config.instance.playerConfig.tutorialsToSkip, id) >= 0);
        }

        /// <summary>
        /// Skips the level flag, the player option and the played list, and does not record the id,
        /// so the tutorial can be replayed any number of times. Unity's bool conversion treats a
        /// null result as not found.
        /// </summary>
        public void StartTutorialFromConsole(string id)
        {
            var tutorial = tutorials.Find(x => x.Id == id);
            if (tutorial)
            {
                ActivateTutorial(tutorial);
            }
            else
            {
                Debug.LogErrorFormat("Incorrect tutorial id: {0}", id);
            }
        }

        private bool ActivateTutorial(GenericTutorial tutorial)
        {
            // The time-change block is cleared before the condition check, so it is lifted even
            // when activation fails.
            TimeController.SetBlockChangeTime(false);
            if (!tutorial.CheckExecutionConditions())
            {
                Debug.LogWarningFormat("Tutorial {0} execution conditions wasn't met at start", tutorial.Id);
                return false;
            }

            // PreStart runs before the tutorial is queued. The tutorial object is shown and, with
            // voice-over enabled, other audio is muted for the TUTORIAL reason until
            // TutorialsEnded.
            tutorial.PreStart();
            exec.EnqueueTask(tutorial);
            tutorialObj.SetActive(true);

            if(Config.instance.devConfig.game.useTutorialVO)
            {
                AudioManager.instance.Mute(AudioManager.MuteReason.TUTORIAL);
            }
            return true;
        }

        /// <summary>
        /// Only records ids when the dev config enables skipping finished tutorials, creating an
        /// empty list first if needed. Each new id grows the array by one and saves the player
        /// config. After the unit-selected tutorial is recorded, its handler is unsubscribed so
        /// later unit selections no longer reach StartTutorial.
        /// </summary>
        private void AddTutorialToSkip(string id)
        {
            if (Config.instance.devConfig.tutorialConfig.skipFinishedTutorials)
            {
                if (Config.instance.playerConfig.tutorialsToSkip == null)
                {
                    Config.instance.playerConfig.tutorialsToSkip = new string[0];
                }
                if (!Array.Exists(Config.instance.playerConfig.tutorialsToSkip, x => (x == id)))
                {
                    int newlen = Config.instance.playerConfig.tutorialsToSkip.Length + 1;
                    Array.Resize<string>(ref Config.instance.playerConfig.tutorialsToSkip, newlen);
                    Config.instance.playerConfig.tutorialsToSkip[newlen - 1] = id;
                    Config.instance.SavePlayerConfig();

                    //remove subscription for unit selected event if tutorial was played already
                    if(id.Equals(TUTORIAL_V2_UNIT_SELECTED))
                    {
                        GameManager.instance.OnUnitSelected -= RunUnitSelectedTutorial;
                    }
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Forwards the click only when something is subscribed, which avoids invoking a null
            // event.
            if (PointerClickHandler != null)
                PointerClickHandler(eventData);
        }

        /// <summary>
        /// Builds the localization key from the tutorial id and the optional option suffix: id
        /// "tutorial_v2_radio" with option "b" gives "text.descriptions.tutorial_v2_radio_b". If
        /// the lookup returns an empty string, the key itself is shown. With voice-over enabled,
        /// the same name without the prefix is loaded from the Tutorial folder under streaming
        /// assets. The previous clip is stopped and unloaded even when the new one is missing.
        /// </summary>
        public void SetTutorialOption(string tutorialOption, GenericTutorial tutorial, TutorialPanelScreenPositions tutorialPanelScreenPositions)
        {
            string localizatedDescription = string.Empty;
            if (string.IsNullOrEmpty(tutorialOption))
            {
                localizatedDescription = string.Format("text.descriptions.{0}", tutorial.Id);
            }
            else
            {
                localizatedDescription = string.Format("text.descriptions.{0}_{1}", tutorial.Id, tutorialOption);
            }

            var descriptionText = LocalizationEditor.LEManager.Get(localizatedDescription);
            if (descriptionText == string.Empty)
            {
                descriptionText = localizatedDescription;
            }
            Panel.ShowPanel(tutorialPanelScreenPositions, descriptionText);

            if (Config.instance.devConfig.game.useTutorialVO)
            {
                string srcName = string.IsNullOrEmpty(tutorialOption) ? tutorial.Id : string.Format("{0}_{1}", tutorial.Id, tutorialOption);

                AudioClip newClip = utilities.ResourcesLoader.GetAudioClip(
                    srcName,
                    Application.streamingAssetsPath + "/Tutorial/",
                    false,
                    false);

                audioSource.Stop();
                if(lastAudioClip != null)
                {
                    lastAudioClip.UnloadAudioData();
                }
                if (newClip != null)
                {
                    lastAudioClip = newClip;
                    audioSource.clip = newClip;
                    audioSource.Play();
                }
                else
                {
                    Debug.LogWarningFormat("Missing audio file for tutorial with id = {0}", srcName);
                }
            }
        }

        /// <summary>
        /// Projects the object to screen space and puts the panel on the opposite side: an object
        /// left of the screen's middle gets the panel on the right, and one at or right of it gets
        /// the panel on the left.
        /// </summary>
        internal TutorialPanelScreenPositions GetPositionForTutorialWindow(TutorialPanelScreenPositions defaultPosition, Transform collidingTransform)
        {
            //transform screen poin to check if the object is on the left or on the right side of the screen
            var placeToOpen = CameraManager.instance.GameCamera.Cam.WorldToScreenPoint(collidingTransform.position);
            bool screenMiddle = placeToOpen.x < Screen.width / 2 && placeToOpen.x > Screen.width / 2;
            if (screenMiddle)
            {
                return defaultPosition;
            }
            if (placeToOpen.x < Screen.width / 2)
            {
                return TutorialPanelScreenPositions.RIGHT;
            }
            else
            {
                return TutorialPanelScreenPositions.LEFT;
            }
        }

        internal void SetTutorialTitle(string title)
        {
            // An empty or null title hides the title text object instead of showing blank text.
            if (string.IsNullOrEmpty(title))
            {
                tutorialTitleText.gameObject.SetActive(false);
                return;
            }
            tutorialTitleText.gameObject.SetActive(true);
            tutorialTitleText.text = title;
        }

        internal void SetStateConfirmButton(bool state)
        {
            // Shows or hides the confirm button that advances the current step.
            confirmButton.gameObject.SetActive(state);
        }

        internal void SetTutorialBlockingLayerState(bool state)
        {
            // Shows or hides the blocking layer object.
            blockingLayer.SetActive(state);
        }

        /// <summary>
        /// Moves the camera over the element while keeping its current height, then creates a
        /// transparent UI proxy at the element's screen position. After one end-of-frame wait, it
        /// yields a FocusOnRect that follows the element, and destroys the proxy once that
        /// finishes. This variant does not store the proxy in focusOnMapElementLastCreat.
        /// </summary>
        public IEnumerator FocusOnMapElement(UnityEngine.Transform element, FocusOnRect.FocusType focusType = FocusOnRect.FocusType.CIRCLE)
        {
            GameCamera gc = CameraManager.instance.GameCamera;
            yield return gc.MoveTo(new Vector3(element.position.x, CameraManager.instance.GameCamera.transform.position.y, element.position.z), false);
            GameObject objToHighlight = CreateEmptyObjToHighlight(ref element);
            yield return new WaitForEndOfFrame();
            yield return new FocusOnRect(objToHighlight.GetComponent<RectTransform>(), focusType, true, null, element);
            GameObject.Destroy(objToHighlight);
        }

        /// <summary>
        /// Last proxy created by the clickable FocusOnMapElement, kept so it can be destroyed from
        /// outside that coroutine.
        /// </summary>
        private GameObject focusOnMapElementLastCreat;

        public void DestroyFocusOnMapElementLastCreat()
        {
            if(focusOnMapElementLastCreat != null)
            {
                GameObject.Destroy(focusOnMapElementLastCreat);
            }
        }

        /// <summary>
        /// Clickable variant: the camera move is optional, and the proxy gets a pointer-down
        /// trigger. A press of the given button advances the tutorial and runs the action. The
        /// proxy is stored for DestroyFocusOnMapElementLastCreat and destroyed after the
        /// FocusOnRect completes.
        /// </summary>
        public IEnumerator FocusOnMapElement(UnityEngine.Transform element, PointerEventData.InputButton clickedButton, System.Action action, bool cameraFollow = true)
        {
            if(cameraFollow)
            {
                GameCamera gc = CameraManager.instance.GameCamera;
                yield return gc.MoveTo(new Vector3(element.position.x, CameraManager.instance.GameCamera.transform.position.y, element.position.z), false);
            }
            GameObject objToHighlight = CreateEmptyObjToHighlight(ref element);
            focusOnMapElementLastCreat = objToHighlight;
            AddEventTriggerToMapElement(objToHighlight, clickedButton, action);
            yield return new WaitForEndOfFrame();
            yield return new FocusOnRect(objToHighlight.GetComponent<RectTransform>(), FocusOnRect.FocusType.CIRCLE, false, null, element);
            GameObject.Destroy(objToHighlight);
        }

        /// <summary>
        /// Moves object calculating camera size
        /// </summary>
        /// <param name="obj">object to hightlight</param>
        /// <param name="element"></param>
        private void SetHighlightPosition(GameObject obj, Transform element)
        {
            SetRectHighlightPosition(obj.GetComponent<RectTransform>(), element);
        }
        /// <summary>
        /// Clamps the camera first so the projection uses its final position. It then converts the
        /// element's viewport position to anchored coordinates centred on the overlay: viewport
        /// (0.75,0.25) on a 1600x900 overlay gives (400,-225).
        /// </summary>
        public void SetRectHighlightPosition(RectTransform rect, Transform element)
        {
            canvasRect = Overlay.GetComponent<RectTransform>();
            
            CameraManager.instance.GameCamera.ClampCamera();
            Vector3 viewportPoint = CameraManager.instance.GameCamera.Cam.WorldToViewportPoint(element.position);
            Vector2 position = new Vector2(viewportPoint.x * canvasRect.sizeDelta.x - (canvasRect.sizeDelta.x) * 0.5f,
                                           viewportPoint.y * canvasRect.sizeDelta.y - (canvasRect.sizeDelta.y) * 0.5f);

            rect.anchoredPosition = position;
        }

        /// <summary>
        /// Adds event trigger to the tutorial map highlight element
        /// </summary>
        /// <param name="obj"></param>
        public void AddEventTriggerToMapElement(GameObject obj, PointerEventData.InputButton clickedButton, System.Action action, bool endTask = true)
        {
            // Each call adds a new EventTrigger with one PointerDown entry. The closure captures
            // the button, action and endTask, and presses of any other button are ignored.
            var trigger = obj.AddComponent<EventTrigger>();

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data, clickedButton, action, endTask); });
            trigger.triggers.Add(entry);
        }


        /// <summary>
        /// Calculates highlight size
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private Vector2 GetHighlightSize(ref Transform element)
        {
            // An element without a RectTransform gets one with size 1x1. Adding it replaces the
            // object's Transform, so the ref parameter is reassigned to the new transform.
            RectTransform rect = element.GetComponent<RectTransform>();
            if (rect == null)
            {
                rect = element.gameObject.AddComponent<RectTransform>();
                element = rect.gameObject.transform;
                rect.sizeDelta = new Vector2(1,1);
            }
            
            Vector3[] worldCorners = new Vector3[4];
            rect.GetWorldCorners(worldCorners);

            Camera cam = CameraManager.instance.GameCamera.Cam;
            // Corners are bottom-left, top-left, top-right, bottom-right, so the height comes from
            // corners 1 and 0 and the width from corners 2 and 1, both in screen pixels. The
            // smaller side makes a square: 80x50 gives 50x50.
            float height = cam.WorldToScreenPoint(worldCorners[1]).y - cam.WorldToScreenPoint(worldCorners[0]).y;
            float width = cam.WorldToScreenPoint(worldCorners[2]).x - cam.WorldToScreenPoint(worldCorners[1]).x;
            var lowestDimension = Math.Min(width, height);
            return new Vector2(lowestDimension, lowestDimension);
        }

        /// <summary>
        /// Creates an empty game object with an image component - it is used to highlight ui buttons.
        /// </summary>
        public GameObject CreateEmptyObjToHighlight(ref Transform element)
        {
            // The proxy is parented to the overlay and made the last sibling, so it draws above
            // its siblings. Its image is fully transparent but is still a raycast target by
            // default, which lets the pointer-down trigger receive clicks. It is positioned before
            // sizing, and sizing may replace the element's transform.
            var obj = new GameObject("Object_To_Highlight", typeof(RectTransform));
            obj.transform.SetParent(Overlay.transform);
            obj.transform.SetAsLastSibling();

            var img = obj.AddComponent<UnityEngine.UI.Image>();
            img.color = new UnityEngine.Color(img.color.r, img.color.g, img.color.b, 0);
            SetHighlightPosition(obj, element);
            obj.GetComponent<RectTransform>().sizeDelta = GetHighlightSize(ref element);
            return obj;
        }

        private void OnPointerDownDelegate(PointerEventData data, PointerEventData.InputButton clickedButton, System.Action action, bool endTask = true)
        {
            // Only the configured mouse button advances the step; other buttons do nothing.
            if (data.button == clickedButton)
            {
                SkipCurrentTutorialState(action, endTask);
            }
        }

        /// <summary>
        /// Returns the first child's RectTransform, which is null if that child has none. A parent
        /// with no children logs an error and returns null.
        /// </summary>
        public static RectTransform GetFirstClickableElement(UnityEngine.Transform parent)
        {
            if (parent.childCount > 0)
            {
                return parent.GetChild(0).GetComponent<RectTransform>();
            }
            Debug.LogError("TutorialManager GetFirstClickableElement");
            return null;
        }

        internal void SetOverlayRaycastState(bool v)
        {
            // Controls whether the dark overlay image blocks pointer raycasts to the UI beneath
            // it.
            overlayImage.raycastTarget = v;
        }
    }
}
