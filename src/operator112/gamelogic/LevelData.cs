#pragma warning disable 0618

using FullSerializer;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.weather;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic {
	public class LevelData: ICallSource {
		public bool cheatsUsed;

		public DevSettings devSettings = new DevSettings();

		/// <summary>
		/// Marked fsIgnore, so FullSerializer does not write it and a loaded LevelData starts with
		/// it null.
		/// </summary>
		[fsIgnore]
		public IncidentType[] incidentPopularities;
		
		public CampaignData campaignData = new CampaignData();

		public PersonDetails boss;
		public PersonDetails articleSender;
		public PersonDetails player;

		public int dutyNumber;
		public int dutiesFromStartingStage;

		public int currentCallLevel;
		public bool readyToPromotion;

		public bool isScenario;
		public string scenarioId;

		public Dificulty scenarioDifficulty;

		public DistrictsData districtsData;
		public DistrictsData neighboursData;

		public Statistics activeStatistics;

		/// <summary>
		/// Kept as a serialized field so a loaded game reuses its generator; read it through
		/// GetCallGenerator, which creates it on first use.
		/// </summary>
		[Obsolete("Use GetCallGenerator() instead")]
		public ScenarioConversationsGenerationStrategy_AllCallsOnce callGenerator;

		public bool lonelyStoryModuleActive;
		public bool lonelyStoryModuleActive2;
		public WeatherForecast weatherData;
		public bool isNight;

		public bool are991CallsEnable;

		public int careerPoints;
		public string NamePersonFreeGame;
		public string LastNamePersonFreeGame;

		public Dificulty dificulty;

		public string saveVersion;
		public string saveCreateBy;
		public string saveCreateByPreLast;

		public string customConfig;


		public bool waterSMadded;
		public bool pandemicSMadded;
		public bool lastSMadded;

		public bool dontSpawnWater;

		public string modScenarioId;

		public float sicknessChanceGlobal;

		public bool lockEquipment;

		public ProgressData progressData = new ProgressData();
		public float infectedsRatio;

		public int lastDutyStage;

		public bool bossDied;

		public int awardedMedal;

		public bool publicOrder;
		public bool showPublicOrderTooltip;
		public bool addingDistrictsBlocked;
		public bool blockRandomMails;
		public bool disableNormalIncidents;
		public bool repeatCalls;

		public int prevDutyProfit;
		public bool emergencyAward;

		public bool createShortsSaveWitchOutBounds;
		public bool spawnNewSquads = true;
		public long? freeGameCitySugestionOsmId;

		public bool dlcPandemic;

		/// <summary>
		/// Recomputed on every access: team members with no squad, plus all dispatchers. Union
		/// drops entries that compare equal, so a person in both lists appears once. It is not
		/// saved.
		/// </summary>
		[fsIgnore]
		public List<PersonResource> ReserveMembers { get { return members.Where(m => m.assignedSquad == null).Select(m => m as PersonResource).Union(dispatchers.Select(d => d as PersonResource)).ToList(); } }
		/// <summary>
		/// FindAll returns a new list on each access, so adding to or removing from the result does
		/// not change vehicles.
		/// </summary>
		[fsIgnore]
		public List<VehicleInstance> ReserveVehicles { get { return vehicles.FindAll(v => v.assignedSquad == null); } }

		public int CareerPoints {
			get {
				return careerPoints;
			}
			set {
				careerPoints = value;
			}
		}
		public int DistictNeighberCostMin {
			get {
				return distictNeighberCostMin;
			}
			set {
				distictNeighberCostMin = value;
			}
		}
		public int DistictNeighberCostMax {
			get {
				return distictNeighberCostMax;
			}
			set {
				distictNeighberCostMax = value;
			}
		}
		/// <summary>
		/// These field initializers read Config.instance, so Config must be loaded before any
		/// LevelData is constructed, including by deserialization.
		/// </summary>
		public int incidentTimesMin = Config.instance.devConfig.incidents.incidentTimesMin;
		public int incidentTimesMax = Config.instance.devConfig.incidents.incidentTimesMax;

		public int Money {
			get {
				return money;
			}
			set {
				money = value;
			}
		}
		
		/// <summary>
		/// The start time is taken in local time ticks when the object is constructed.
		/// </summary>
		public long startDateTs = DateTime.Now.Ticks;
		public int stage = 1;
		public int anyCallLimit = 4;

		public List<Squad> squads = new List<Squad>();
		public List<TeamMember> members = new List<TeamMember>();
		public List<TeamMember> injuredMembers = new List<TeamMember>();
		public List<TeamMember> pandemicIllMembers = new List<TeamMember>();
		public List<VehicleInstance> vehicles = new List<VehicleInstance>();
		public List<FacilityInstance> FacilityInstances = new List<FacilityInstance>();
		public List<GearInstance> gears = new List<GearInstance>();
		public List<PersonResource> buyableMembers = new List<PersonResource>();
		public List<MailInstance> mails = new List<MailInstance>();
		public List<Dispatcher> dispatchers = new List<Dispatcher>();

		public List<string> districtsNamesWithInitializedSquads = new List<string>();

		public List<Statistics> dutiesStatistics = new List<Statistics>();

		/// <summary>
		/// One slot per group key in SelectionManager.keysToCreateGroup; the slots start null until
		/// a group is stored.
		/// </summary>
		public List<Squad>[] unitGroups = new List<Squad>[SelectionManager.keysToCreateGroup.Keys.Count];

		public List<GenericObjective> allObjectives = new List<GenericObjective>();

		public List<ScriptedEvent> eventQueue = new List<ScriptedEvent>();

		public List<StoryModule> storyModulesList = new List<StoryModule>();
		public List<uint> careerPointsVehiclesUsed = new List<uint>();
		public int currentSMLevel = 1;
		public List<StoryModule> currentStoryModulesList = new List<StoryModule>();
		public List<StoryModule> notReloadableStoryModules = new List<StoryModule>();

		public bool answerCalls = true;
		/// <summary>
		/// Both values start from the "Fake" career-point config entries; the DistictNeighberCost
		/// properties above only wrap these fields.
		/// </summary>
		public int distictNeighberCostMin = Config.instance.devConfig.game.careerPointsConfig.distictNeighberCostMinFake;
		public int distictNeighberCostMax = Config.instance.devConfig.game.careerPointsConfig.distictNeighberCostMaxFake;
		public int monthFreeGameCustomize = -1;
		public int dayFreeGameCustomize = -1;

		public float incidentFactor = 1.0f;

		public int money = Config.instance.devConfig.game.economy.initialMoney;
		public int baseIncome = Config.instance.devConfig.game.economy.baseIncome;

		public bool forceAreaExpand = true;
		public bool showTutorial = true;

		
		public SpawnedPois spawnedPois = new SpawnedPois();

		public float incidentsMultiplier = 1;
		public float incidentsMultiplierSM = 1;

		public ShopTeamMembersAvailability membersAvailability = Config.instance.devConfig.game.membersAvailability;

		public int minHorde = 15;
		public int maxHorde = 15;

		/// <summary>
		/// Temporary store for bounds removed by PrepareToSave until AfterToSave restores them;
		/// fsIgnore keeps it out of the save.
		/// </summary>
		[fsIgnore]
		Dictionary<DistrictBounds, OsmPolygon[]> dictionaryBounds = new Dictionary<DistrictBounds, OsmPolygon[]>();

		public LevelData() {
			Debug.Log("<color=orange>Creating LevelData</color>");
		}

		/// <summary>
		/// memberType must exactly match a public field name of ShopTeamMembersAvailability. For an
		/// unknown name GetField returns null and SetValue throws, and a field of another type also
		/// throws. Either exception is only logged, and membersAvailability stays unchanged.
		/// </summary>
		public void ModifyMemberAvailability(string memberType, int min, int max) {
			try {
				var range = new ConfigVector2Int(min, max);
				typeof(ShopTeamMembersAvailability).GetField(memberType).SetValue(membersAvailability, range);
			} catch (Exception e) {
				Debug.Log(e);
			}
		}

		public enum Dificulty : int {
			EASY = 0,
			NORMAL = 1,
			HARD = 2,
			EXPERT = 3
		}
		public enum CareerStage : int {
			JUNIOR = 0,
			MIDDLE = 1,
			SENIOR = 2,
			PRINCIPAL = 3
		}

		/// <summary>
		/// Ids come back in list order, and duplicates are kept.
		/// </summary>
		public List<string> GetStoryModulesIds() {
			List<string> list = new List<string>();
			foreach (StoryModule m in storyModulesList) {
				list.Add(m.id);
			}

			return list;
		}

		/// <summary>
		/// Only modules in progress count, so with none in progress the sum is 0.
		/// </summary>
		public int GetCallCount() {
			return storyModulesList.Where(sm => sm.CompletionState == CompletionState.IN_PROGRESS).Sum(sm => sm.GetCallCount());
		}



		/// <summary>
		/// Matches are collected first and removed afterwards, because removing from gears inside
		/// its own foreach would throw. Null entries and empty gear still assigned to someone are
		/// kept.
		/// </summary>
		private void DeleteEmptyGears() {
			try {
				List<GearInstance> toDel = new List<GearInstance>();
				if (gears != null) {
					foreach (var gear in gears) {
						if (gear != null && gear.assignedTo == null && gear.ofTypeId == "ge_empty") {
							toDel.Add(gear);
						}
					}
				}
				foreach (var gear in toDel) {
					gears.Remove(gear);
				}
				Debug.Log("delet empty gears=" + toDel.Count);
			} catch (Exception e) {
				Debug.LogError("try catch DeleteEmptyGears");
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// The gear cleanup and checks always run. Bounds stripping runs only when a city
		/// suggestion id is set.
		/// </summary>
		public void PrepareToSave() {
			DeleteEmptyGears();
			CheckItIsOk();

			// AfterToSave returns on the same condition, so nothing is stripped that would not be
			// restored.
			if (freeGameCitySugestionOsmId == null) {
				return;
			}
			try {
				Debug.Log("PrepareToSave");
				createShortsSaveWitchOutBounds = Config.instance.devConfig.optimizationConfig.createShortsSaveWitchOutBounds;

				// Campaign play forces stripping on, even when the optimization config disables
				// it.
				if (!createShortsSaveWitchOutBounds && campaignData.isCampaignPlay) {
					Debug.Log("overide createShortsSaveWitchOutBounds campane is in the build");
					createShortsSaveWitchOutBounds = true;
				}
				int districtsDataAreasLength = 0;
				if (districtsData != null && districtsData.areas != null) {
					districtsDataAreasLength = districtsData.areas.Length;
				}
				Debug.Log("districtsDataAreasLength =" + districtsDataAreasLength);
				int neighboursDataAreasLength = 0;
				if (neighboursData != null && neighboursData.areas != null) {
					neighboursDataAreasLength = neighboursData.areas.Length;
				}
				Debug.Log("neighboursDataAreasLength =" + neighboursDataAreasLength);

				// Areas also present in districtsData keep their bounds. Every other neighbour
				// area has its bounds moved into dictionaryBounds and nulled, so the save does not
				// carry them.
				if (createShortsSaveWitchOutBounds && neighboursData != null && neighboursData.areas != null) {
					foreach (DistrictBounds item in neighboursData.areas) {
						if (districtsData.areas.Contains(item)) {
							Debug.Log("not null bounds");
						} else {
							// AfterToSave must run before the next PrepareToSave. Otherwise Add
							// finds the area already keyed and throws, and the catch below ends
							// the loop, leaving later areas unstripped.
							dictionaryBounds.Add(item, item.bounds);
							item.bounds = null;
						}
					}
				}
			} catch (Exception e) {

				Debug.LogError("levelData PrepareToSave error");
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Restores only areas whose bounds are null. A null area missing from dictionaryBounds is
		/// logged and stays null.
		/// </summary>
		public void AfterToSave() {
			if (freeGameCitySugestionOsmId == null) {
				return;
			}

			try {
				if (neighboursData != null && neighboursData.areas != null) {

					foreach (DistrictBounds item in neighboursData.areas) {
						if (item.bounds == null) {
							if (dictionaryBounds.ContainsKey(item)) {
								item.bounds = dictionaryBounds[item];
							} else {
								Debug.LogError("shoud not hapend dictionaryBounds.ContainsKey(item)");
							}
						}
					}
				}

				// The store is emptied and replaced, so the next PrepareToSave starts with no
				// keys.
				dictionaryBounds.Clear();
				dictionaryBounds = new Dictionary<DistrictBounds, OsmPolygon[]>();
			} catch (Exception e) {
				Debug.LogError("levelData PrepareToSave error");
				Debug.LogException(e);
			}

		}

		/// <summary>
		/// The generator is built once, using are991CallsEnable as it stands at that first call.
		/// Later changes to the flag do not rebuild it, and a loaded generator is reused as is.
		/// </summary>
		public ScenarioConversationsGenerationStrategy_AllCallsOnce GetCallGenerator() {
			return callGenerator ?? (callGenerator = new ScenarioConversationsGenerationStrategy_AllCallsOnce(ScenarioConversations.GetAllCallsIds(are991CallsEnable)));
		}

		/// <summary>
		/// Only logs problems and never changes state. A member's squad must be one of the squads
		/// list entries, and each squad needs a unit. In a campaign, the stage must fit the duty
		/// range: stage 1 up to duty 2, stage 2 duties 3–7, stage 3 duties 8–14, stage 4 duties
		/// 15–21, stage 5 from duty 22 on. For example, stage 3 with duty 10 passes, while stage 2
		/// with duty 8 is logged.
		/// </summary>
		public void CheckItIsOk() {
			try {
				foreach (var m in members) {
					bool found = false;
					if (m.assignedSquad != null) {
						foreach (var s in this.squads) {
							if (m.assignedSquad == s) {
								found = true;
								break;
							}
						}

					} else {
						found = true;
					}
					if (!found) {
						Debug.LogError("there exists teamMember that have squad witch one is not in squadsList How this is posible.");
					}
				}
				foreach (var s in this.squads) {
					if (s.unit == null) {
						Debug.LogError("squad not have unit why this is error");
					}
				}
				if (campaignData != null && campaignData.isCampaignPlay) {
					bool foundd = false;
					if (stage == 1 && dutyNumber <= 2) {
						foundd = true;
					}
					if (stage == 2 && dutyNumber > 2 && dutyNumber <= 7) {
						foundd = true;
					}
					if (stage == 3 && dutyNumber > 7 && dutyNumber <= 14) {
						foundd = true;
					}
					if (stage == 4 && dutyNumber > 14 && dutyNumber <= 21) {
						foundd = true;
					}
					if (stage == 5 && dutyNumber > 21 && dutyNumber <= 100000000) {
						foundd = true;
					}
					if (!foundd) {
						Debug.Log("error stage and dutyNumber is not ok");
						Debug.Log("stage=" + stage);
						Debug.Log("dutyNumber=" + dutyNumber);
					}
				}
			} catch (Exception e) {
				Debug.LogError("error durnig CheckItIsOk");
				Debug.LogException(e);
			}
		}

		public class DevSettings {
			public bool incidentNullPopularities;
		}

		public class CampaignData {
			public bool isCampaignPlay;
			public string campaignCityName;
			public int? daughterSchoolDistrict;
			public int? daughterSchoolPoi;
			public string startDate = "01/02";
			public PersonDetails wife;
			public PersonDetails daughter;
		}

	}

	/// <summary>
	/// Index of save files shown in the save list, one SaveData per file.
	/// </summary>
	public class SavesData {
		public List<SaveData> savesDataList = new List<SaveData>();

		public class SaveData {
			public string fileName;
			public long dateTimestamp;
			public string country;
			public string region;
			public float lon;
			public float lat;
			public bool isCampane;
			public int dutyNumber;
			public bool isAutoSave;
			public bool problemWhenRead;
			public string isoCode;
			public string cityName;
			public bool createNewSave;
			public string saveVersion;
			public bool isScenario;
			public bool dlcFacilities;
			public bool dlcWater;
			public bool dlcPandemic;

			public bool dlcLast;

			public string saveName;

			/// <summary>
			/// A save counts as valid when its version is the current or the unknown marker, it is
			/// not the backup file, and each DLC flag it was made with is either false or matched
			/// by the installed DLCInfo flag. For example, a save with dlcWater true is invalid
			/// while DLCInfo.WATER is false. dlcLast is checked against DLCInfo.ZOMBIE.
			/// </summary>
			public bool IsValid() {
				return (saveVersion == Vars.SAVE_VERSION || saveVersion == Vars.SAVE_VERSION_UNKNOW) && fileName != GameSaves.SAVES_Bacup && (!dlcFacilities || dlcFacilities == DLCInfo.FACILITIES) && (!dlcWater || dlcWater == DLCInfo.WATER) && (!dlcPandemic || dlcPandemic == DLCInfo.PANDEMIC) && (!dlcLast || dlcLast == DLCInfo.ZOMBIE);
			}
		}
	}

	/// <summary>
	/// Records which POIs were spawned, with facility POIs kept in a separate list from the others.
	/// </summary>
	public class SpawnedPois {
		public Vector2? botLeftCorner;
		public Vector2? topRightCorner;
		public List<PoiToSpawn> pois = new List<PoiToSpawn>();
		public List<PoiToSpawn> facilitiesPois = new List<PoiToSpawn>();
		public List<long> dontSpawnAt = new List<long>();
		public List<ExistingWater> waters = new List<ExistingWater>();

		public List<long> disabledPois = new List<long>();
		public void AddPoi(long districtId, OsmPOI poi, PoiType poiType, bool facilitiesPoi) {
			if (facilitiesPoi) {
				facilitiesPois.Add(new PoiToSpawn(districtId, poi, poiType));
			} else {
				pois.Add(new PoiToSpawn(districtId, poi, poiType));
			}
		}

		/// <summary>
		/// Acts only on facility POIs; a non-facility call or a null poi does nothing. It removes
		/// the first entry of the same type whose first x and y coordinates both lie within 0.5.
		/// For example, a stored x[0] of 10.2 matches an incoming 10.6, since the difference is
		/// 0.4.
		/// </summary>
		public void RemovePoi(OsmPOI poi, bool facilitiesPoi, PoiType poiType) {
			if (facilitiesPoi && poi != null) {
				for (int i = 0; i < facilitiesPois.Count; i++) {
					if (facilitiesPois[i].poiType == poiType && Mathf.Abs(facilitiesPois[i].poi.x[0] - poi.x[0]) < 0.5f && Mathf.Abs(facilitiesPois[i].poi.y[0] - poi.y[0]) < 0.5f) {
						facilitiesPois.RemoveAt(i);
						return;
					}
				}

				Debug.LogError("Function RemovePoi didn't found suitable poi to remove");
			}
		}
	}
	public class PoiToSpawn {
		public long districtId;
		public OsmPOI poi;
		public PoiType poiType;

		public PoiToSpawn(long districtId, OsmPOI poi, PoiType poiType) {
			this.districtId = districtId;
			this.poi = poi;
			this.poiType = poiType;
		}

	}

	public class ExistingWater {
		public long id;
		public Vector2 identifier;
		public List<Vector3> ports = new List<Vector3>();
	}

	public static class LevelDataExtensions {
		/// <summary>
		/// With no subscribers the handler is null, and the call does nothing.
		/// </summary>
		public static void SafeInvoke<T>(this LevelDataHelper.UpdateData<T> handler, T data) {
			if (handler != null) {
				handler(data);
			}
		}

		public static void SafeInvoke<T1, T2>(this LevelDataHelper.UpdateData<T1, T2> handler, T1 data1, T2 data2) {
			if (handler != null) {
				handler(data1, data2);
			}
		}

		/// <summary>
		/// Returns at once, and subscribers may run across later frames through the CoroutineRunner
		/// singleton.
		/// </summary>
		public static void CoroutinedInvoke<T>(this LevelDataHelper.UpdateData<T> handler, T data, float maxFrameTime) {
			MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(InvokeRoutine(handler, data, maxFrameTime));
		}

		/// <summary>
		/// Calls subscribers in order. After each one, if more than maxFrameTime seconds of real
		/// time have passed since the last yield, it waits one frame and restarts the timer. With
		/// maxFrameTime 0.01 and subscribers taking 0.006 each, it yields after the second one.
		/// Unlike SafeInvoke, handler must be non-null here.
		/// </summary>
		public static IEnumerator InvokeRoutine<T>(LevelDataHelper.UpdateData<T> handler, T data, float maxFrameTime) {
			float timer = Time.realtimeSinceStartup;

			foreach (LevelDataHelper.UpdateData<T> action in handler.GetInvocationList()) {
				action(data);
				if (Time.realtimeSinceStartup - timer > maxFrameTime) {
					yield return null;
					timer = Time.realtimeSinceStartup;
				}
			}
		}
	}
	/// <summary>
	/// Pairs an amount of reputation change with its reason and a scene title.
	/// </summary>
	public class ReputationInfo {
		public float changeReputation;
		public Reason reason;
		public string sceneTitle;
		public enum Reason : int {
			debug = 0,
			ignoreCall = 1,
			finishScene = 2,
			army = 3
		}
	}

}
