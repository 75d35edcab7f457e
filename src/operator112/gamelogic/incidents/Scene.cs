/*
 * Map marker for one incident scene. It ties an IncidentScene (the scene's logic) to an
 * OnsiteScene (its onsite view), counts down the player's time to react, drives the marker's
 * animator warnings, keeps the scene registered with a district and runs the end sequence. Init
 * wires movement, horde, roadblock, search and the onSceneEnd subscription. CustomStart then fills
 * title, type and icon and arms CustomUpdate, which runs every update until the scene resolves.
 * IncidentScene ending calls SceneEndStart, which runs SceneEnd either as a coroutine or
 * synchronously, and FinishScene despawns the object. Icons are built from SceneType flags plus
 * the scene's hints by GetSceneTypeIconStatic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.scenarios.Events.ZombieEvents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.pathfinding;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.weather;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.incidents
{

public class Scene : Updatable, IDispatcherReport
{
	/// <summary>
	/// Bit flags, so a scene can need several services at once, for example POLICE|MEDICAL = 3.
	/// UpdateSceneType builds such combinations with OR, while the scenario, search-area and
	/// big-fire cases assign a single value.
	/// </summary>
	[Flags]
	public enum SceneType
	{
		UNKNOWN = 0,
		POLICE = 1,
		MEDICAL = 2,
		FIRE = 4,
		SCENARIO_EVENT = 8,
		SEARCH = 0x10,
		BIGFIRE = 0x20,
		CHECK_REPORTED_SITUATION = 0x40
	}

	/// <summary>
	/// Icon set produced by GetSceneTypeIconStatic: two background sprites, the slot layout and the
	/// symbol sprites in slot order.
	/// </summary>
	public struct ResponseSceneTypeIcons
	{
		public Sprite backGround;

		public Sprite backGroundInGame;

		public EBackgroundType backgroundType;

		public List<Sprite> symbolIcons;

		/// <summary>
		/// Two sets are equal when the backgrounds and layout match and the symbol lists are either
		/// both null or have the same count with the same sprite at each index. One null list
		/// against a non-null one compares unequal, and two empty lists compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is ResponseSceneTypeIcons)
			{
				ResponseSceneTypeIcons responseSceneTypeIcons = (ResponseSceneTypeIcons)obj;
				bool symbolsEqual = false;
				if (symbolIcons != null && responseSceneTypeIcons.symbolIcons != null && symbolIcons.Count == responseSceneTypeIcons.symbolIcons.Count)
				{
					symbolsEqual = true;
					for (int i = 0; i < symbolIcons.Count; i++)
					{
						if (symbolIcons[i] != responseSceneTypeIcons.symbolIcons[i])
						{
							symbolsEqual = false;
							break;
						}
					}
				}
				if (symbolIcons == null && responseSceneTypeIcons.symbolIcons == null)
				{
					symbolsEqual = true;
				}
				if (backGround == responseSceneTypeIcons.backGround && backGroundInGame == responseSceneTypeIcons.backGroundInGame && backgroundType == responseSceneTypeIcons.backgroundType && symbolsEqual)
				{
					return true;
				}
				return false;
			}
			return false;
		}
	}

	/// <summary>
	/// One shared instance; every scene starts with it in SceneInteraction until Init swaps in a
	/// specific interaction.
	/// </summary>
	public static ISceneInteraction DEFAULT_INTERACTION = new SolveSceneInteraction();

	/// <summary>
	/// Animator parameter hashes computed once so the per-frame SetBool and GetBool calls avoid
	/// string lookups.
	/// </summary>
	private static int CLICKED = Animator.StringToHash("clicked");

	private static int HIDE = Animator.StringToHash("hide");

	private static int TIME_OUT_SPEED_PULSE = Animator.StringToHash("TimeOutSpeedPulse");

	private static int TIME_OUT_PULSE = Animator.StringToHash("TimeOutPulse");

	private static int START_TIME_OUT = Animator.StringToHash("StartTimeOut");

	public SceneType sceneType;

	/// <summary>
	/// sceneType, possibly with MEDICAL removed while medical help is required but not yet visible;
	/// recomputed by UpdateSceneTypeView.
	/// </summary>
	private SceneType sceneTypeView;

	public Incident incident;

	public HashSet<Unit> unitsSendByDispatcher = new HashSet<Unit>();

	public List<Unit> unitsOnWay = new List<Unit>();

	public bool onMove;

	public SceneMovement sceneMovement;

	public Search search;

	public IncidentZombieSpawner zombieSpawner;

	/// <summary>
	/// Set while at least one camera facility watches the scene (AddCamera) and cleared when the
	/// last one is removed. While true, CustomUpdate freezes the countdown.
	/// </summary>
	public bool stopDecreasingTimeToReact;

	/// <summary>
	/// Remaining reaction time in game time. CustomUpdate subtracts TimeController.GameTimeDelta
	/// and calls IncidentScene.TimeOut once it is at or below zero.
	/// </summary>
	public float timeToReact;

	public float whenSceneStarted;

	public bool playerReacted;

	private bool inCameraRange;

	private readonly List<FacilityObject> watchedBy = new List<FacilityObject>();

	public bool customSceneTypeSet;

	/// <summary>
	/// Both callbacks default to no-op handlers so they can be invoked without a null check; Init
	/// resets them to these defaults.
	/// </summary>
	public Action<Scene> OnPlayerReacted = DoNothing;

	public Action<IncidentScene.SolveType> OnSceneFinished = DoNothing;

	public SceneTag tag;

	public Transform tagScaler;

	public GameObject arrowPin;

	public GameObject activityGlow;

	public GameObject dot;

	public TextMeshPro PointsText;

	public UnitColors Colors;

	public AnimationCurve tagMoveCurve;

	private Coroutine tagMoveCoroutine;

	private bool showSprites = true;

	/// <summary>
	/// Fire-grid cell under the scene. Init sets it only when burnIncidents is enabled, and
	/// CustomUpdate and StartAreaFire read it.
	/// </summary>
	private Vector2Int fireGridCell;

	/// <summary>
	/// burnedGridsCount and amountOfGridsThatCanBeBurn feed the big-fire opinion formula in
	/// GetOpinionEffectForScene, where a zero in either is raised to 1.
	/// </summary>
	public int burnedGridsCount;

	public int amountOfGridsThatCanBeBurn;

	public bool hordeFightSceneFromUnit;

	public string title;

	private string description;

	public ISceneInteraction SceneInteraction = DEFAULT_INTERACTION;

	private Collider[] colliders;

	private SpriteRenderer[] sprites;

	private UpdateCategory updateCategory = UpdateCategory.MAP_UNITS;

	private Animator SceneAnimator;

	/// <summary>
	/// Stays IN_PROGRESS until SceneEnd stores the outcome; CustomUpdate does nothing once it
	/// changes, and GetOpinionEffectForScene switches on it.
	/// </summary>
	private IncidentScene.SolveType SceneResolveResult = IncidentScene.SolveType.IN_PROGRESS;

	private bool isSelected;

	private bool activated;

	private bool ended;

	private bool initialized;

	/// <summary>
	/// Cleared by FindNewDistrict so the per-frame district check stops overriding a district taken
	/// from a road.
	/// </summary>
	private bool validateMyDistrictVariable = true;

	private District myDistrict;

	private bool spoted;

	public bool scenrioEnableToSolveFromUpdateOnsiteItems;

	/// <summary>
	/// Wait before the next time-out pulse, set by SetTimeOutPulseOnFalse. It counts down in real
	/// Time.deltaTime, not game time.
	/// </summary>
	private float timeToNotPulse;

	/// <summary>
	/// Makes sure START_TIME_OUT is sent as true only once instead of on every frame below the
	/// warning threshold.
	/// </summary>
	private bool startTimeOutTrueSend;

	public bool shoudShowPoint = true;

	/// <summary>
	/// Static scratch list shared by all scenes: hint indices already placed in a slot during one
	/// GetSceneTypeIconStatic call, cleared at the start of each call.
	/// </summary>
	private static List<int> listIndex = new List<int>();

	/// <summary>
	/// list1 to list4 give the preferred service for each icon slot when a type combines two or
	/// three services; slot i first looks for a hint of service source[i].
	/// </summary>
	private static List<SceneType> list1 = new List<SceneType>
	{
		SceneType.POLICE,
		SceneType.MEDICAL,
		SceneType.FIRE
	};

	private static List<SceneType> list2 = new List<SceneType>
	{
		SceneType.FIRE,
		SceneType.MEDICAL
	};

	private static List<SceneType> list3 = new List<SceneType>
	{
		SceneType.POLICE,
		SceneType.FIRE
	};

	private static List<SceneType> list4 = new List<SceneType>
	{
		SceneType.POLICE,
		SceneType.MEDICAL
	};

	public EventZone eventZone;

	public EventZone eventZone2;

	/// <summary>
	/// Recomputed on every read, so reading it can also send a radio message and refresh the icon
	/// when the visible type changes.
	/// </summary>
	public SceneType SceneTypeView
	{
		get
		{
			UpdateSceneTypeView();
			return sceneTypeView;
		}
	}

	public IncidentScene IncidentScene { get; private set; }

	public OnsiteScene Onsite { get; private set; }

	public bool IsWatched => watchedBy.Count > 0;

	public event Action<Scene> sceneUpdateSceneIcon;

	public event Action<OnsiteScene, ManagementObject.ObjectType> unitsOnWayChanged;

	public event Action<Scene> OnInCameraRangeChange;

	private static void DoNothing(Scene s)
	{
	}

	private static void DoNothing(IncidentScene.SolveType s)
	{
	}

	/// <summary>
	/// A caller scene with no title shows a localized placeholder instead of an empty name.
	/// </summary>
	public string ShowedTitle
	{
		get
		{
			if (IncidentScene.isCallerScene && string.IsNullOrEmpty(title))
			{
				return LEManager.Get("text.descriptions.UnnamedCall");
			}
			return title;
		}
	}

	public SceneDispatcherInfo DispatcherInfo { get; private set; }

	public bool IsSelected
	{
		get
		{
			return isSelected;
		}
		private set
		{
			isSelected = value;
		}
	}

	/// <summary>
	/// Returns null and logs when the incident or its instance is missing.
	/// </summary>
	public IncidentInstance IncidentInstance
	{
		get
		{
			if (this != null && incident != null && incident.incidentInstance != null)
			{
				return incident.incidentInstance;
			}
			Debug.Log("sptoed case incydent spoted near unit?");
			return null;
		}
	}

	public bool Ended => ended;

	public bool Initialized => initialized;

	/// <summary>
	/// Acts only on an actual change. Activating registers with the location's district through
	/// MyDistrict, and deactivating unregisters from the location's district directly.
	/// </summary>
	public bool Activated
	{
		get
		{
			return activated;
		}
		set
		{
			if (value != activated)
			{
				activated = value;
				if (activated)
				{
					MyDistrict = IncidentScene.Location.district;
				}
				else
				{
					IncidentScene.Location.district.UnregisterScene(this);
				}
			}
		}
	}

	/// <summary>
	/// Moves the registration: unregisters from the old district, then registers with the new one.
	/// Assigning the same district unregisters and re-registers it.
	/// </summary>
	public District MyDistrict
	{
		get
		{
			return myDistrict;
		}
		set
		{
			if (myDistrict != null)
			{
				myDistrict.UnregisterScene(this);
			}
			myDistrict = value;
			if (myDistrict != null)
			{
				myDistrict.RegisterScene(this);
			}
		}
	}

	SceneType IDispatcherReport.SceneType
	{
		get
		{
			return sceneType;
		}
		set
		{
			sceneType = value;
		}
	}

	public string Title
	{
		get
		{
			return title;
		}
		set
		{
			title = value;
		}
	}

	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			description = value;
		}
	}

	public bool Spoted
	{
		get
		{
			return spoted;
		}
		set
		{
			spoted = value;
		}
	}

	/// <summary>
	/// watchedBy is a List, so adding the same facility twice needs two RemoveCamera calls before
	/// the countdown resumes.
	/// </summary>
	public void AddCamera(FacilityObject facilityObject)
	{
		watchedBy.Add(facilityObject);
		stopDecreasingTimeToReact = true;
		if (OnInCameraRangeChange != null)
		{
			OnInCameraRangeChange(this);
		}
	}

	/// <summary>
	/// The change event fires even when the facility was not in the list.
	/// </summary>
	public void RemoveCamera(FacilityObject facilityObject)
	{
		watchedBy.Remove(facilityObject);
		if (watchedBy.Count == 0)
		{
			stopDecreasingTimeToReact = false;
		}
		if (OnInCameraRangeChange != null)
		{
			OnInCameraRangeChange(this);
		}
	}

	/// <summary>
	/// Must run before CustomStart. It clears handlers and events left from any earlier use of this
	/// object, then reads everything it needs from the logic scene.
	/// </summary>
	public void Init(IncidentScene scene, OnsiteScene onsite)
	{
		OnPlayerReacted = DoNothing;
		OnSceneFinished = DoNothing;
		sceneUpdateSceneIcon = null;
		unitsOnWayChanged = null;
		if (Config.instance.devConfig.bigFire.burnIncidents)
		{
			Vector2Int cell = GameManager.instance.GridsParent.FireGrid.FireGridCell(this.transform.position);
			fireGridCell = cell;
			if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
			{
				Debug.LogFormat("Scene {0} spawned at {1} of fire grid", new object[2] { scene.Name, cell });
				Debug.LogFormat("Id Scene {0} spawned at {1} of fire grid", new object[2] { scene.id, cell });
			}
		}
		IncidentScene = scene;
		Onsite = onsite;
		if (scene.onMove)
		{
			sceneMovement = this.gameObject.AddComponent<SceneMovement>();
			bool avoidPolice;
			// avoidPolice is a probability: 0 or below never avoids, 1 or above always does, and
			// 0.3 avoids on roughly 30% of spawns.
			if (scene.avoidPolice <= 0f)
			{
				avoidPolice = false;
			}
			else if (scene.avoidPolice >= 1f)
			{
				avoidPolice = true;
			}
			else
			{
				avoidPolice = Random.Range(0f, 1f) < scene.avoidPolice;
			}
			sceneMovement.Init(this, shouldUseRunAwayTask: true, avoidPolice);
		}
		if (scene.horde)
		{
			// The integer Random.Range excludes the maximum, so min 30 and max 90 gives 30 to 89.
			// With a size of 60, the dot scale is 0.7 + 60/150 = 1.1.
			int hordeSize = Random.Range(LevelDataHelper.GetLevelData().minHorde, LevelDataHelper.GetLevelData().maxHorde);
			HordeConfig hordeConfig = new HordeConfig();
			hordeConfig.baseHordeHP = hordeSize;
			hordeConfig.mainDotScale = 0.7f + (float)hordeSize / 150f;
			HordeConfig data = hordeConfig;
			MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("HordeScene").GetComponent<SceneHorde>().Init(this, null, data);
		}
		if (!scene.isSolvable)
		{
			SceneInteraction = new NoSolvableSceneInteraction();
		}
		// Checked after the solvable test, so this incident type gets EventZoneInteraction even
		// when it is marked unsolvable.
		if (scene.incident.Type.id == "c_op_last_defend")
		{
			SceneInteraction = new EventZoneInteraction();
		}
		if (Config.instance.devConfig.incidents.showIncidentTooltip)
		{
			tag.tooltipTrigger = tag.gameObject.AddComponent<TooltipTrigger>();
		}
		if (IncidentScene.roadBlock > 0f && IncidentScene.Location != null && IncidentScene.Location.road != null)
		{
			NavConnection road = IncidentScene.Location.road;
			if (road != null)
			{
				// roadBlock is scaled by 1000 and truncated, so 0.5 passes 500 to StartCongestion.
				IncidentScene.jamTree = GameManager.instance.roadblockJamController.StartCongestion(road, IncidentScene.flood, (int)(IncidentScene.roadBlock * 1000f));
			}
			else
			{
				Debug.LogWarningFormat("Incident {0} attempts to apply roadblock but was not spawned on road (poi: {1})", new object[2]
				{
					incident.name,
					IncidentScene.Location.poiType
				});
			}
		}
		// A Search helper exists only for scenes with a positive search area; OnClick and SceneEnd
		// test it for null.
		if (scene.searchArea > 0.0)
		{
			search = new Search(this);
		}
		DispatcherInfo = new SceneDispatcherInfo(this);
		onMove = scene.onMove;
		// The logic scene drives the ending: when it ends, SceneEndStart runs on this marker.
		IncidentScene.onSceneEnd += SceneEndStart;
		tag.ToggleCollider(state: true);
	}

	public void SetActivitySelection(bool isActive)
	{
		IsSelected = isActive;
		activityGlow.SetActive(isActive);
	}

	/// <summary>
	/// Caches the child colliders, sprite renderers and the animator. ToggleSceneSprites and every
	/// animator call depend on these caches, so they are valid only after the object has been
	/// enabled.
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		colliders = this.GetComponentsInChildren<Collider>();
		sprites = this.GetComponentsInChildren<SpriteRenderer>();
		SceneAnimator = this.GetComponent<Animator>();
	}

	/// <summary>
	/// Copies the title, description and type from the logic scene. A missing description falls
	/// back to the localized key incident.&lt;id&gt;.description. It stamps the start time and sets
	/// initialized, which gates CustomUpdate.
	/// </summary>
	public void CustomStart()
	{
		string id = incident.incidentInstance.Type.id;
		title = IncidentScene.Name;
		description = IncidentScene.Description;
		if (string.IsNullOrEmpty(description))
		{
			description = LEManager.Get($"incident.{id}.description");
		}
		sceneType = IncidentScene.SceneType;
		if (tag.tooltipTrigger != null)
		{
			tag.tooltipTrigger.SetTooltipName(ShowedTitle.ToUpper());
			tag.tooltipTrigger.blockMouseInput = true;
		}
		UpdateSceneIcon();
		// Big fires show no dot or arrow pin on the map.
		if (sceneType == SceneType.BIGFIRE)
		{
			DisableDot();
		}
		if (timeToReact <= 0f)
		{
			Debug.LogErrorFormat("Incident {0} spawned with no time to react", new object[1] { incident.incidentInstance.Type.id });
		}
		whenSceneStarted = TimeController.TimeSinceDutyStart;
		initialized = true;
	}

	/// <summary>
	/// Per-frame logic runs only after CustomStart, for non-scripted scenes, and only while the
	/// result is still IN_PROGRESS.
	/// </summary>
	public override void CustomUpdate()
	{
		if (initialized && !IncidentScene.scripted && IncidentScene != null && SceneResolveResult == IncidentScene.SolveType.IN_PROGRESS)
		{
			// The first update in which the logic scene is active turns on every child object and
			// registers the scene with its district.
			if (IncidentScene.isActive && !Activated)
			{
				for (int i = 0; i < this.transform.childCount; i++)
				{
					this.transform.GetChild(i).gameObject.SetActive(true);
				}
				Activated = true;
			}
			ValidateMyDistrictVariable();
			// Fire reaching the scene's grid cell burns the incident.
			if (Config.instance.devConfig.bigFire.burnIncidents && GameManager.instance.GridsParent.FireGrid.GetFire(fireGridCell) > 0f)
			{
				IncidentScene.Burn();
			}
			if (Config.instance.devConfig.incidents.showIncidentTooltip && Config.instance.devConfig.incidents.showAARInIncidentTooltip)
			{
				tag.tooltipTrigger.SetTooltip(new TooltipText(IncidentScene.GenerateAAR(), "#FFFFFF", 12f, TextAlignmentOptions.Left), "hide");
			}
			// Once the player has reacted, the countdown stops and the time-out warning is
			// switched off.
			if (playerReacted)
			{
				SceneAnimator.SetBool(START_TIME_OUT, false);
				return;
			}
			// With timeToReact 30 and a GameTimeDelta of 0.5 per update, TimeOut is reached after
			// 60 updates. TimeOut is called on every update while the value stays at or below zero
			// and the scene is still in progress.
			if (timeToReact > 0f)
			{
				if (!stopDecreasingTimeToReact)
				{
					timeToReact -= TimeController.GameTimeDelta;
				}
			}
			else
			{
				IncidentScene.TimeOut();
				SceneAnimator.SetBool(START_TIME_OUT, false);
			}
			// Below the warning threshold, the first update starts the warning animation. On later
			// updates, whenever the pulse flag is off, timeToNotPulse runs down and the pulse is
			// raised again; SetTimeOutPulseOnFalse lowers the flag and sets the next wait.
			if (timeToReact < Config.instance.devConfig.incidents.timeStartWarningTimeOut)
			{
				if (!startTimeOutTrueSend)
				{
					SceneAnimator.SetBool(START_TIME_OUT, true);
					startTimeOutTrueSend = true;
				}
				else if (!SceneAnimator.GetBool(TIME_OUT_PULSE))
				{
					if (timeToNotPulse <= 0f)
					{
						SceneAnimator.SetBool(TIME_OUT_PULSE, true);
					}
					else
					{
						timeToNotPulse -= Time.deltaTime;
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets the countdown to the logic scene's full reaction time, clears both warning flags and
	/// plays the click animation.
	/// </summary>
	public void RestoreTimeToReact()
	{
		if (IncidentScene != null)
		{
			timeToReact = IncidentScene.timeToReact;
			SceneAnimator.SetBool(START_TIME_OUT, false);
			SceneAnimator.SetBool(TIME_OUT_PULSE, false);
			TriggerInteraction();
		}
	}

	/// <summary>
	/// Keeps the registration following the location's district while a scene moves, until
	/// FindNewDistrict turns the check off.
	/// </summary>
	private void ValidateMyDistrictVariable()
	{
		if (validateMyDistrictVariable && MyDistrict != IncidentScene.Location.district)
		{
			MyDistrict = IncidentScene.Location.district;
		}
	}

	public void SetTimeOutPulseOnFalse()
	{
		// The ratio of remaining time to the warning threshold picks points on two curves; for
		// example, 5 of 10 seconds evaluates both curves at 0.5, giving the wait before the next
		// pulse and the pulse speed.
		timeToNotPulse = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.incidentTimeOut.Evaluate(timeToReact / Config.instance.devConfig.incidents.timeStartWarningTimeOut);
		float @float = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.incidentTimeOutSpeedAnimationPulse.Evaluate(timeToReact / Config.instance.devConfig.incidents.timeStartWarningTimeOut);
		SceneAnimator.SetFloat(TIME_OUT_SPEED_PULSE, @float);
		SceneAnimator.SetBool(TIME_OUT_PULSE, false);
	}

	/// <summary>
	/// Focuses the camera and the info panel on this scene. The panel flag is true only when this
	/// incident's conversation is the one open in the call window and it is rolling or the game is
	/// stopped.
	/// </summary>
	public void OnClick()
	{
		GameManager.instance.IncidentSpawner.CenterCameraOnIncidentScene(this);
		Conversation conversation = incident.incidentInstance.conversation;
		GameManager.instance.incidentInfo.ShowSceneInfo(conversation != null && conversation == GameManager.instance.incidentInfo.CallWindow.currentConv && (conversation.rolling || MonoBehaviourSingleton<utilities.SceneLoader.SceneLoader>.instance.GameStopped), this);
		Onsite.CenterOnsiteOverview();
		// Marks this scene's search cells, or clears the global active search when the scene has
		// none.
		if (search != null)
		{
			search.MarkActiveSearchCells();
		}
		else
		{
			GameManager.instance.activeSearch = null;
			GameManager.instance.activeSearchScene = null;
		}
		GameManager.instance.InGameUI.newIncidentsButtonsPanel.RemoveScene(this);
		MonoBehaviourSingleton<PathLineHolder>.instance.FocusOnIncident();
		// All path lines are dimmed first, then only the paths of units heading here are
		// highlighted.
		MonoBehaviourSingleton<PathLineHolder>.instance.ChangeAllPathColor(isSelected: false);
		foreach (Unit item in unitsOnWay)
		{
			MonoBehaviourSingleton<PathLineHolder>.instance.ChangePathColor(item.transform, isSelected: true);
		}
	}

	/// <summary>
	/// Entry point from IncidentScene.onSceneEnd. An immediate end flattens the SceneEnd enumerator
	/// and drains it inside this call, nested yields such as ResolveSearch included; otherwise it
	/// runs as a coroutine on this object. The this != null test is Unity's destroyed-object check.
	/// </summary>
	public void SceneEndStart(IncidentScene.SolveType solveType, bool immediate)
	{
		if (Onsite != null && Onsite.sceneMarker.eventZone != null && Onsite.zombieSpawnerTaskEventZone != null)
		{
			Onsite.zombieSpawnerTaskEventZone.SceneEnd();
		}
		if (this != null)
		{
			IEnumerator enumerator = SceneEnd(solveType, immediate);
			if (immediate)
			{
				enumerator = enumerator.Flatten();
				while (enumerator.MoveNext())
				{
				}
			}
			else
			{
				this.StartCoroutine(enumerator);
			}
		}
		else
		{
			if (GameManager.instance != null && !GameManager.instance.EndDutyFromCode)
			{
				Debug.LogError("SceneEndStart this is null");
			}
			Debug.LogWarning("SceneEndStart this is null");
		}
	}

	/// <summary>
	/// Runs at most once per scene because of the ended flag. The order matters: onsite cleanup,
	/// result, opinion and reputation, unregistering, movement, congestion, then the callbacks and
	/// the hide or finish step.
	/// </summary>
	public IEnumerator SceneEnd(IncidentScene.SolveType solveType, bool immediate = false)
	{
		if (ended)
		{
			yield break;
		}
		ended = true;
		tag.tooltipTrigger.HideToolTip();
		if (search != null)
		{
			// A running search is resolved only on SOLVED; any other outcome clears it.
			if (search.active && solveType == IncidentScene.SolveType.SOLVED)
			{
				yield return search.ResolveSearch(new CoroutineResponse<Scene>(), immediate);
			}
			else
			{
				search.ClearActiveSearch();
				search.active = false;
			}
		}
		// For ignored or unfinished scenes, each still-active and unfinished onsite item is
		// handled, walking the list backwards. The first fire item that passes its chance starts
		// an area fire and stops the loop, and injured people whose HP is changing die.
		if (solveType == IncidentScene.SolveType.IGNORED || solveType == IncidentScene.SolveType.IN_PROGRESS)
		{
			List<OnsiteItemObject> onsiteItems = Onsite.GetOnsiteItems();
			for (int i = onsiteItems.Count - 1; i >= 0; i--)
			{
				OnsiteItemObject onsiteItemObject = onsiteItems[i];
				if (onsiteItemObject.onsiteItem == null || !onsiteItemObject.onsiteItem.isActive || onsiteItemObject.onsiteItem.done)
				{
					continue;
				}
				if (onsiteItemObject.work is IncidentFireWork)
				{
					// workAmount 60 against a threshold of 200 gives firePercent 30. With min and
					// max shares of 10 and 80 percent, the bounds are 20 and 160 work units.
					float firePercent = (int)Math.Round((double)(100f * onsiteItemObject.work.workAmount) / (double)Config.instance.devConfig.bigFire.startAreaFireThreshold);
					float minFireWork = Config.instance.devConfig.bigFire.minPercentageValueOfFireThreshold / 100f * Config.instance.devConfig.bigFire.startAreaFireThreshold;
					float maxFireWork = Config.instance.devConfig.bigFire.maxPercentageValueOfFireThreshold / 100f * Config.instance.devConfig.bigFire.startAreaFireThreshold;
					// At or below the min share, no area fire starts. At or above the max share,
					// it always starts. In between, the chance equals firePercent percent, because
					// Random.Range(0, 100) yields 0..99.
					if (GameManager.instance.GridsParent.FireGrid.BigFireUnlocked && !(onsiteItemObject.work.workAmount <= minFireWork) && (onsiteItemObject.work.workAmount >= maxFireWork || (float)firePercent >= (float)Random.Range(0, 100)))
					{
						if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
						{
							Debug.Log("TRYING TO START AREA FIRE");
						}
						Onsite.StartAreaFire();
						break;
					}
				}
				if (onsiteItemObject.onsiteItem is IncidentInjured)
				{
					if (onsiteItemObject is InjuredObject injuredObject && Mathf.Abs(injuredObject.injured.hpchange) > 0f && injuredObject.onsiteInjured != null)
					{
						injuredObject.onsiteInjured.Die();
					}
				}
			}
		}
		// A burned scene burns its onsite; any other outcome destroys it.
		if (solveType == IncidentScene.SolveType.BURNED)
		{
			Onsite.Burn();
		}
		else
		{
			Onsite.DestroyOnsite();
		}
		// Stored before GetOpinionEffectForScene, which switches on this value.
		SceneResolveResult = solveType;
		if (this != null)
		{
			incident.SceneFinished(this, solveType);
		}
		float points = GetOpinionEffectForScene();
		if (sceneType == SceneType.BIGFIRE)
		{
			float lat = GameManager.instance.levelData.districtsData.lat;
			// Burned area is the size of one fire-grid tile at the map's latitude times the burned
			// tile count; the after-action report shows it floored to whole square metres.
			float burnedSqMeters = MetricUnits.SqMetersTileSize(lat, BigFireGrid.ZOOM) * (float)burnedGridsCount;
			IncidentScene.burnedMeters += burnedSqMeters;
			IncidentScene.AddAarFormat("aar_big_fire_damage_meters", new object[1] { Mathf.FloorToInt(burnedSqMeters) });
		}
		if (shoudShowPoint)
		{
			ShowPoints(points);
		}
		string titleForReputation = title;
		if (string.IsNullOrEmpty(titleForReputation))
		{
			// Reputation label fallback: title, then the caller scene's title, then the localized
			// key incident.<id>.<id>.
			titleForReputation = ((!string.IsNullOrEmpty(IncidentScene.CallerSceneTitle)) ? IncidentScene.CallerSceneTitle : LEManager.Get($"incident.{IncidentInstance.Type.id}.{IncidentInstance.Type.id}"));
		}
		if (!IncidentScene.dontNotify)
		{
			LevelDataHelper.AddReputation(points, ReputationInfo.Reason.finishScene, titleForReputation);
		}
		GameManager.instance.InGameUI.newIncidentsButtonsPanel.RemoveScene(this);
		IncidentScene.MailsTrigger(Onsite);
		// Unregisters from the stored district if there is one, otherwise from the location's
		// district.
		if (myDistrict != null)
		{
			myDistrict.UnregisterScene(this);
		}
		else
		{
			if (IncidentScene.Location.district != null)
			{
				IncidentScene.Location.district.UnregisterScene(this);
			}
		}
		// A moving scene stops all its tasks, raises its end event and disables its movement
		// component.
		if (sceneMovement != null)
		{
			sceneMovement.GetTaskExecuter().AbortAllTasks();
			sceneMovement.InvokeSceneEndEvent();
			sceneMovement.enabled = false;
		}
		if (GameManager.instance.incidentInfo.SceneLogic == IncidentScene && !GameManager.instance.incidentInfo.CallWindow.callActive)
		{
			GameManager.instance.incidentInfo.ScrollOut();
		}
		// A solved scene removes its congestion with 0; other outcomes pass the configured ignore
		// decrease.
		if (IncidentScene.roadBlock > 0f)
		{
			if (solveType == IncidentScene.SolveType.SOLVED)
			{
				IncidentScene.RemoveCongestion(0f);
			}
			else
			{
				IncidentScene.RemoveCongestion(Config.instance.devConfig.trafficConfig.roadBlockIgnoreDecrease);
			}
		}
		incident.SceneCleanup(this, SceneResolveResult);
		OnSceneFinished(SceneResolveResult);
		tag.ToggleCollider(state: false);
		// On the animated path this method only triggers HIDE and does not call FinishScene; an
		// immediate end finishes at once.
		if (!immediate)
		{
			SceneAnimator.SetTrigger(HIDE);
		}
		else
		{
			FinishScene();
		}
	}

	/// <summary>
	/// Format 0.# gives one decimal at most: 2.46 shows "+2.5", 0 shows "0" and -3 shows "-3". Zero
	/// uses the positive colour.
	/// </summary>
	public void ShowPoints(float points)
	{
		if (PointsText != null && PointsText.gameObject != null && PointsText.text != null && Colors != null && this != null)
		{
			PointsText.gameObject.SetActive(true);
			PointsText.text = ((!(points > 0f)) ? string.Empty : "+") + $"{points:0.#}";
			PointsText.color = ((!(points >= 0f)) ? Colors.pointsNegativeColor : Colors.pointsPositiveColor);
		}
		else
		{
			Debug.LogError("PointsText is null");
		}
	}

	/// <summary>
	/// Removes the scene from its incident, despawns the object, then checks whether this was the
	/// last open scene of its event zone.
	/// </summary>
	public void FinishScene()
	{
		incident.SceneRemove(this, SceneResolveResult);
		PrefabsDatabase.Despawn(this.gameObject);
		FunctionForEventZone();
	}

	/// <summary>
	/// Counts the other scenes in the zone's list that have not ended. When none remain, it writes
	/// the success report line and solves the zone's main scene.
	/// </summary>
	private void FunctionForEventZone()
	{
		if (eventZone == null)
		{
			return;
		}
		int countNotFinish = 0;
		foreach (Scene sceneDef in eventZone.listSceneDefBarque)
		{
			if (sceneDef != null && sceneDef != this && !sceneDef.Ended)
			{
				countNotFinish++;
			}
		}
		Debug.Log("countNotFinish=" + countNotFinish);
		if (countNotFinish == 0)
		{
			eventZone.main.IncidentScene.AddAarFormat("incident.c_op_last_defend.aar.success");
			if (eventZone.main != null && eventZone.main.Onsite != null && eventZone.main.Onsite.IncidentScene != null)
			{
				eventZone.main.Onsite.IncidentScene.Solve();
			}
		}
	}

	/// <summary>
	/// Reputation change for the stored result. For example, a solved scene with opinionOnSuccess 5
	/// returns 5, and MERGED returns 0.
	/// </summary>
	public float GetOpinionEffectForScene()
	{
		float opinion;
		switch (SceneResolveResult)
		{
		case IncidentScene.SolveType.SOLVED:
		{
			if (sceneType == SceneType.BIGFIRE)
			{
				// Burned and capacity counts are both raised to at least 1, so the share stays at
				// or below 1 and never divides by zero.
				burnedGridsCount = ((burnedGridsCount != 0) ? burnedGridsCount : 1);
				BigFireConfig bigFire = Config.instance.devConfig.bigFire;
				if (amountOfGridsThatCanBeBurn == 0)
				{
					amountOfGridsThatCanBeBurn++;
				}
				float unburnedShare = ((float)amountOfGridsThatCanBeBurn - (float)burnedGridsCount) / (float)amountOfGridsThatCanBeBurn;
				// num4 always evaluates to 1. With capacity 10, burned 4, basic 20,
				// sourceOfBigFire 2 and extra 3, the result is 0.6 × 20 + 3 = 15, then clamped
				// between minOpinion and 20.
				float num4 = bigFire.rangeOfMarkBigFire - (float)(bigFire.rangeOfMarkBigFire - 1);
				opinion = ((float)Mathf.RoundToInt(unburnedShare * num4 * (float)bigFire.bigFireBasicOpinion + (float)(bigFire.sourceOfBigFire - 1) * bigFire.extraSourceBigFireOpinion));
				opinion = Mathf.Clamp(opinion, bigFire.minOpinion, bigFire.bigFireBasicOpinion);
				IncidentScene.maximumOpinionEffect = bigFire.bigFireBasicOpinion;
			}
			else
			{
				opinion = IncidentScene.opinionOnSuccess;
			}
			break;
		}
		case IncidentScene.SolveType.TIMEOUT:
		case IncidentScene.SolveType.IGNORED:
		case IncidentScene.SolveType.NO_REACTION:
			opinion = IncidentScene.opinionOnIgnore;
			break;
		case IncidentScene.SolveType.BURNED:
			opinion = Config.instance.devConfig.bigFire.opinionOnBurned;
			break;
		case IncidentScene.SolveType.MERGED:
			opinion = 0f;
			break;
		default:
			Debug.LogWarningFormat("Scene is in unsupported state {0}", new object[1] { SceneResolveResult });
			opinion = 0f;
			break;
		}
		// A non-zero additionalOpinion replaces the computed value instead of adding to it.
		if (IncidentScene.additionalOpinion != 0)
		{
			opinion = (float)IncidentScene.additionalOpinion;
		}
		// Negative values, except for burned scenes, are scaled by the difficulty multiplier and
		// rounded: -4 at 1.5 becomes -6.
		if (opinion < 0f && SceneResolveResult != IncidentScene.SolveType.BURNED)
		{
			LevelData levelData = LevelDataHelper.GetLevelData();
			if (levelData != null)
			{
				opinion = Config.instance.devConfig.game.dificultyConfig.GetDificulty(levelData.dificulty).multiplayerRemovingReputationPoint * opinion;
				opinion = Mathf.RoundToInt(opinion);
			}
			else
			{
				Debug.LogError("level data is null");
			}
		}
		return opinion;
	}

	/// <summary>
	/// Relies on the arrays cached in OnEnable and hides the clickable colliders along with the
	/// sprites.
	/// </summary>
	public void ToggleSceneSprites(bool showSprites)
	{
		this.showSprites = showSprites;
		SpriteRenderer[] array = sprites;
		foreach (SpriteRenderer sprite in array)
		{
			sprite.enabled = showSprites;
		}
		Collider[] array2 = colliders;
		foreach (Collider sceneCollider in array2)
		{
			sceneCollider.enabled = showSprites;
		}
	}

	public void TriggerInteraction()
	{
		SceneAnimator.SetTrigger(CLICKED);
	}

	/// <summary>
	/// Hides MEDICAL while it is required but not yet visible; POLICE|MEDICAL shows as POLICE. On a
	/// change it announces it on the radio, adds the new view to finalSceneType and refreshes the
	/// icon.
	/// </summary>
	public void UpdateSceneTypeView()
	{
		SceneType sceneType = sceneTypeView;
		sceneTypeView = this.sceneType;
		if (OnsiteLogic.RequiresMedical(Onsite) && !OnsiteLogic.RequiresMedicalView(Onsite))
		{
			sceneTypeView = this.sceneType & ~SceneType.MEDICAL;
		}
		if (sceneTypeView != sceneType)
		{
			Onsite.TellOnRadioSceneTypeChange(sceneType, sceneTypeView);
			IncidentScene.finalSceneType |= sceneTypeView;
			UpdateSceneIcon();
		}
	}

	/// <summary>
	/// Precedence: scenario (unless its icon is disabled), then search area, then the big-fire id.
	/// A caller scene keeps its type until the player reacts. Otherwise the type is rebuilt from
	/// the onsite requirements.
	/// </summary>
	public void UpdateSceneType()
	{
		if (incident.incidentInstance.IsScenario && !incident.incidentInstance.disableScenarioIcon)
		{
			if (!sceneType.Equals(SceneType.SCENARIO_EVENT))
			{
				sceneType = SceneType.SCENARIO_EVENT;
				UpdateSceneIcon();
			}
		}
		else if (IncidentScene.searchArea > 0f)
		{
			if (!sceneType.Equals(SceneType.SEARCH))
			{
				sceneType = SceneType.SEARCH;
				UpdateSceneIcon();
			}
		}
		else if (IncidentScene.id == "bigfire")
		{
			sceneType = SceneType.BIGFIRE;
			UpdateSceneIcon();
		}
		else
		{
			if ((IncidentScene.isCallerScene || IncidentScene.spawnedByCall) && !playerReacted)
			{
				UpdateSceneIcon();
				return;
			}
			SceneType result = sceneType;
			sceneType = SceneType.UNKNOWN;
			if (OnsiteLogic.RequiresSearch(Onsite))
			{
				sceneType |= SceneType.SEARCH;
			}
			if (OnsiteLogic.RequiresPolice(Onsite))
			{
				sceneType |= SceneType.POLICE;
			}
			if (OnsiteLogic.RequiresMedical(Onsite))
			{
				sceneType |= SceneType.MEDICAL;
			}
			if (OnsiteLogic.RequiresFire(Onsite))
			{
				sceneType |= SceneType.FIRE;
			}
			// A rebuild that finds no requirement keeps the previous non-UNKNOWN type instead of
			// blanking the icon.
			if (sceneType != result)
			{
				if (sceneType.Equals(SceneType.UNKNOWN) && !result.Equals(SceneType.UNKNOWN))
				{
					sceneType = result;
				}
				IncidentScene.finalSceneType |= sceneType;
				UpdateSceneIcon();
				UpdateSceneTypeView();
			}
		}
	}

	/// <summary>
	/// Refreshes the map tag, the incidents list entry and any listeners, in that order.
	/// </summary>
	public void UpdateSceneIcon()
	{
		if (tag != null)
		{
			tag.UpdateTag(this);
		}
		GameManager.instance.InGameUI.incidentsList.UpdateIncidentTagIcon(incident);
		if (sceneUpdateSceneIcon != null)
		{
			sceneUpdateSceneIcon(this);
		}
	}

	public void InvokeUnitsOnWayChanged(ManagementObject.ObjectType type)
	{
		if (unitsOnWayChanged != null)
		{
			unitsOnWayChanged(Onsite, type);
		}
	}

	/// <summary>
	/// Skipped when incident burning is off or the map has a flood grid. Otherwise it needs fuel
	/// above 15 and a road in the cell, no fire there yet, and non-negative precipitation,
	/// temperature and wind for the current weather step.
	/// </summary>
	public void StartAreaFire()
	{
		if (!Config.instance.devConfig.bigFire.burnIncidents || GameManager.instance.GridsParent.HasFloodGrid)
		{
			return;
		}
		bool hasFuelAndRoad = GameManager.instance.GridsParent.FireGrid.GetFuel(fireGridCell) > 15f && GameManager.instance.GridsParent.FireGrid.HasRoad(fireGridCell);
		bool noFire = GameManager.instance.GridsParent.FireGrid.GetFire(fireGridCell) <= 0f;
		WeatherForecast weather = GameManager.instance.Weather;
		int currentWeatherTime = GameManager.instance.currentWeatherTime;
		bool isWeatherGood = weather.precipitation[currentWeatherTime] >= 0f && weather.temperature[currentWeatherTime] >= 0f && weather.windSpeed[currentWeatherTime] >= 0f;
		if (hasFuelAndRoad && noFire && isWeatherGood)
		{
			if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
			{
				Debug.Log("AREA FIRE STARTED from " + IncidentScene.Name);
				Debug.Log("Id AREA FIRE STARTED from " + IncidentScene.id);
			}
			IncidentScene.AddAarFormat("aar_big_fire_spread");
			// Runs on the shared CoroutineRunner rather than this object, so disabling or
			// despawning the scene does not stop the spread.
			MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(GameManager.instance.GridsParent.FireGrid.AddFire(fireGridCell.x, fireGridCell.y, 10f, forceBurn: false));
		}
	}

	private void DisableDot()
	{
		dot.SetActive(false);
		arrowPin.SetActive(false);
	}

	/// <summary>
	/// Callable from scenario scripts; it always reports success.
	/// </summary>
	[ScriptCallable]
	public bool Bomb(float damageMax, float radiusBomb, string idBomb)
	{
		Onsite.ExplodeBomb(damageMax, radiusBomb, idBomb);
		return true;
	}

	public bool ActivateOnSiteItemFirstTime(string onsiteItemObjectID)
	{
		Onsite.ActivateOnSiteItemFirstTime(onsiteItemObjectID);
		return true;
	}

	public override UpdateCategory GetUpdateCategory()
	{
		return updateCategory;
	}

	/// <summary>
	/// Stops the countdown in CustomUpdate and lets UpdateSceneType rebuild the type of caller
	/// scenes.
	/// </summary>
	public void PlayerReacted()
	{
		playerReacted = true;
		if (OnPlayerReacted != null)
		{
			OnPlayerReacted(this);
		}
	}

	public ResponseSceneTypeIcons GetSceneTypeIcon()
	{
		// Uses the visible type, so a required but still unseen MEDICAL gets no icon slot; the
		// getter may also trigger the view update.
		SceneType sceneTypeView = SceneTypeView;
		return GetSceneTypeIconStatic(sceneTypeView, IncidentScene);
	}

	/// <summary>
	/// An iconMap override wins when it yields icons, with 1 to 3 icons choosing the slot layout;
	/// an empty override only logs and falls through. Big fires use their default icons. Otherwise
	/// slots 0 to (int)backgroundType are filled one at a time.
	/// </summary>
	public static ResponseSceneTypeIcons GetSceneTypeIconStatic(SceneType sceneType, IncidentScene IncidentScene)
	{
		ResponseSceneTypeIcons result = default(ResponseSceneTypeIcons);
		result.symbolIcons = new List<Sprite>();
		EBackgroundType backgroundType;
		result.backGround = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackground(sceneType, IncidentScene.sceneHints.hasZombie, out backgroundType);
		result.backGroundInGame = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackgroundInGame(sceneType, IncidentScene.sceneHints.hasZombie, out backgroundType);
		result.backgroundType = backgroundType;
		if (!string.IsNullOrEmpty(IncidentScene.iconMap))
		{
			result.symbolIcons = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetOverideIcon(IncidentScene.iconMap);
			if (result.symbolIcons.Count > 0)
			{
				switch (result.symbolIcons.Count)
				{
				case 1:
					result.backgroundType = EBackgroundType.one;
					break;
				case 2:
					result.backgroundType = EBackgroundType.two;
					break;
				case 3:
					result.backgroundType = EBackgroundType.three;
					break;
				}
				result.backGround = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetOverideIconBackGround(IncidentScene.iconMap);
				result.backGroundInGame = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetOverideIconBackGroundInGame(IncidentScene.iconMap);
				if (result.backGround == null)
				{
					result.backGround = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackgroundByTpe(sceneType, backgroundType, IncidentScene.sceneHints.hasZombie);
				}
				if (result.backGroundInGame == null)
				{
					result.backGroundInGame = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetBackgroundInGameByTpe(sceneType, backgroundType, IncidentScene.sceneHints.hasZombie);
				}
				return result;
			}
			Debug.LogWarning("IncidentScene.iconMap=" + IncidentScene.iconMap + "Exists but not have icons");
		}
		if (sceneType == SceneType.BIGFIRE)
		{
			List<Sprite> defaultSymbolIcons = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetDefaultSymbolIcons(sceneType);
			result.symbolIcons = defaultSymbolIcons;
			return result;
		}
		listIndex.Clear();
		List<SceneType> source = null;
		// The three-service case is tested first; a looser pair test placed ahead of it would
		// catch it.
		if ((sceneType & SceneType.POLICE) == SceneType.POLICE && (sceneType & SceneType.MEDICAL) == SceneType.MEDICAL && (sceneType & SceneType.FIRE) == SceneType.FIRE)
		{
			source = list1;
		}
		else if ((sceneType & SceneType.FIRE) == SceneType.FIRE && (sceneType & SceneType.MEDICAL) == SceneType.MEDICAL)
		{
			source = list2;
		}
		else if ((sceneType & SceneType.POLICE) == SceneType.POLICE && (sceneType & SceneType.FIRE) == SceneType.FIRE)
		{
			source = list3;
		}
		else if ((sceneType & SceneType.POLICE) == SceneType.POLICE && (sceneType & SceneType.MEDICAL) == SceneType.MEDICAL)
		{
			source = list4;
		}
		for (int i = 0; i <= (int)backgroundType; i++)
		{
			HintDetails hintDetails = null;
			int bestPriority = int.MaxValue;
			int index = 0;
			for (int j = 0; j < IncidentScene.sceneHints.hints.Count; j++)
			{
				// A hint is skipped if hidden, already used in an earlier slot, or not strictly
				// lower in priority value than the current best, so the first of equal priorities
				// wins.
				if (!IncidentScene.sceneHints.hints[j].showInHint || listIndex.Contains(j) || bestPriority <= IncidentScene.sceneHints.hints[j].priority)
				{
					continue;
				}
				bool fitsSlot = true;
				// A slot with a preferred service only accepts hints of that service. The hint's
				// flags must also all be present in the scene type.
				if (source != null && i < source.Count && source[i] != IncidentScene.sceneHints.hints[j].sceneTypeCanBy)
				{
					fitsSlot = false;
				}
				if (fitsSlot && (sceneType == SceneType.BIGFIRE || (sceneType & IncidentScene.sceneHints.hints[j].sceneTypeCanBy) == IncidentScene.sceneHints.hints[j].sceneTypeCanBy))
				{
					index = j;
					bestPriority = IncidentScene.sceneHints.hints[j].priority;
					hintDetails = IncidentScene.sceneHints.hints[j];
				}
			}
			if (hintDetails != null)
			{
				listIndex.Add(index);
				result.symbolIcons.Add(MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetIcons(hintDetails.type));
				continue;
			}
			// With no matching hint, the slot uses the default icons of its preferred service,
			// then those of the whole type, and finally one generic default.
			List<Sprite> list = new List<Sprite>();
			if (source != null && i < source.Count)
			{
				list = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetDefaultSymbolIcons(source[i]);
			}
			if (list.Count == 0)
			{
				list = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetDefaultSymbolIcons(sceneType);
			}
			for (int k = 0; k < list.Count; k++)
			{
				result.symbolIcons.Add(list[k]);
			}
			if (list.Count == 0)
			{
				result.symbolIcons.Add(MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.sceneTypeIcons.GetDefaultSymbolIcons());
			}
		}
		return result;
	}

	public void UpdateSceneTooltip()
	{
		if (tag.tooltipTrigger != null)
		{
			tag.tooltipTrigger.SetTooltipName(ShowedTitle.ToUpper());
			tag.tooltipTrigger.blockMouseInput = true;
		}
	}

	public void UpdateSceneName()
	{
		// Unity's null checks cover a destroyed incident or a missing manager.
		if (!(incident == null) && !(GameManager.instance == null))
		{
			GameManager.instance.InGameUI.incidentsList.UpdateIncidentName(incident);
		}
	}

	/// <summary>
	/// Returns an empty string and logs when the incident chain is missing.
	/// </summary>
	public string GetIncidentId()
	{
		if (this != null && IncidentInstance != null && IncidentInstance.Type != null)
		{
			return IncidentInstance.Type.id;
		}
		Debug.Log("this.IncidentInstance.Type.id ther is error?");
		return string.Empty;
	}

	/// <summary>
	/// Pins the registration to the road's district and turns off the per-frame district re-sync. A
	/// null road or a road with no district changes nothing.
	/// </summary>
	public void FindNewDistrict(NavConnection navConnection)
	{
		if (navConnection != null)
		{
			District districtForRoad = GameManager.instance.CityArea.GetDistrictForRoad(navConnection);
			if (districtForRoad != null)
			{
				validateMyDistrictVariable = false;
				MyDistrict = districtForRoad;
			}
		}
	}

	/// <summary>
	/// Links the scene to its event zone and has the onsite re-check its horde event-zone state.
	/// </summary>
	public void SetRelatatToSceneScenarioEvent(EventZone _eventZone)
	{
		eventZone = _eventZone;
		if (Onsite != null)
		{
			Onsite.UpdateCheckHordeEventZone();
		}
	}

	public void SetRelatatToSceneScenarioEvent2(EventZone _eventZone)
	{
		eventZone2 = _eventZone;
	}

	/// <summary>
	/// Ends the zone's main scene as ignored with the animated path. It then marks every defending
	/// scene ignorable and solvable through onsite items, and refreshes each one's ignore button.
	/// </summary>
	public void IgnoresceneFromEvent()
	{
		if (eventZone != null && eventZone.main != null)
		{
			eventZone.main.SceneEndStart(IncidentScene.SolveType.IGNORED, immediate: false);
			for (int i = 0; i < eventZone.listSceneDefBarque.Count; i++)
			{
				Scene scene = eventZone.listSceneDefBarque[i];
				if (scene != null)
				{
					scene.IncidentScene.ignorable = true;
					scene.scenrioEnableToSolveFromUpdateOnsiteItems = true;
					GameManager.instance.incidentInfo.UpdateIgnorableButtonIfNeed(scene);
				}
				else
				{
					Debug.LogError("scene is null this problem??");
				}
			}
		}
		else
		{
			Debug.LogWarning("IgnoresceneFromEvent you try ignore scene witch is null");
		}
	}

	/// <summary>
	/// Cancels any tag move in progress, hides the arrow pin and slides the tag onto the target.
	/// </summary>
	public void AttachTagToMergedScene(Transform targetTransform, Vector3 offset, int orderInLayer)
	{
		if (tagMoveCoroutine != null)
		{
			this.StopCoroutine(tagMoveCoroutine);
		}
		arrowPin.SetActive(false);
		tagMoveCoroutine = this.StartCoroutine(AttachCoroutine(offset, targetTransform));
	}

	public void DetachTagFromMergedScene()
	{
		if (tagMoveCoroutine != null)
		{
			this.StopCoroutine(tagMoveCoroutine);
		}
		tag.SetActive(true);
		tagScaler.SetParent(this.transform);
		tagMoveCoroutine = this.StartCoroutine(DetachCoroutine());
	}

	/// <summary>
	/// Waits one fixed-timestep length, reparents the tag, then moves it along tagMoveCurve over
	/// TAG_MOVE_DURATION. LerpUnclamped lets curve values above 1 overshoot the offset. The tag is
	/// hidden when the move ends.
	/// </summary>
	private IEnumerator AttachCoroutine(Vector3 offset, Transform targetTransform)
	{
		yield return new WaitForSeconds(Time.fixedDeltaTime);
		tagScaler.SetParent(targetTransform);
		Vector3 startPosition = tagScaler.localPosition;
		float duration = 0f;
		while (duration <= Config.instance.devConfig.game.TAG_MOVE_DURATION)
		{
			duration += Time.deltaTime;
			float time = Mathf.Clamp01(duration / Config.instance.devConfig.game.TAG_MOVE_DURATION);
			float curvePercent = tagMoveCurve.Evaluate(time);
			tagScaler.localPosition = Vector3.LerpUnclamped(startPosition, offset, curvePercent);
			yield return null;
		}
		tagScaler.gameObject.SetActive(false);
		tagScaler.localPosition = offset;
		tag.SetActive(false);
	}

	/// <summary>
	/// Slides the tag back to its local origin under this scene along the same curve, then shows
	/// the arrow pin again.
	/// </summary>
	private IEnumerator DetachCoroutine()
	{
		Vector3 orginalPosition = tagScaler.localPosition;
		Vector3 scalerOffset = new Vector3(0f, 0f, 0f);
		float duration = 0f;
		tagScaler.gameObject.SetActive(true);
		while (duration <= Config.instance.devConfig.game.TAG_MOVE_DURATION)
		{
			duration += Time.deltaTime;
			float time = Mathf.Clamp01(duration / Config.instance.devConfig.game.TAG_MOVE_DURATION);
			float curvePercent = tagMoveCurve.Evaluate(time);
			tagScaler.localPosition = Vector3.LerpUnclamped(orginalPosition, scalerOffset, curvePercent);
			yield return null;
		}
		tagScaler.localPosition = scalerOffset;
		arrowPin.SetActive(true);
	}
}
}
