/*
 * Spawns emergency incidents and their scenes during a duty, both on a timer and on demand.
 * GenerateIncidentsOverTime works out how many land and water incidents the duty should have and
 * turns those counts into random gaps between spawns. RemoveTimeCorutine counts those gaps down
 * each frame, and the spawn loop fires a new incident whenever a gap goes negative. Every spawn
 * path asks a generator for an IncidentInstance, wraps it in an Incident GameObject through
 * SpawnIncident, and builds each scene with SpawnScene. SpawnScene spreads its work over many
 * frames and stops if the duty is ended from code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents.generator;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class IncidentSpawner : IIncidentFactory
	{
		public Dictionary<string, Location> locationCluster = new Assets.Scripts.General.NiceDictionary<string, Location>();

		/// <summary>
		/// Fallback reaction time in seconds, given to a spawned scene whose computed timeToReact
		/// is zero.
		/// </summary>
		public const float DEFAULT_TIME_TO_REACT = 600f;

		// PRIVATE FIELDS
		private Transform incidentsHolder;
		private GameObject scenePrefab;
		private LevelData levelData;

		/// <summary>
		/// Game seconds left until the next land incident, and on the next line the next water
		/// incident. RemoveTimeCorutine counts both down, and a negative value means a spawn is
		/// due.
		/// </summary>
		private double timeToNextIncident;
		private double timeToNextWaterIncident;
		private SceneTypeIcons sceneTypeIcons;

		/// <summary>
		/// Checked only by the instantIncidents branch of CheckForNewIncident and emptied by Reset.
		/// </summary>
		private List<IncidentInstance> queuedIncidentList = new List<IncidentInstance>();
		/// <summary>
		/// Static, so one lock covers every spawner. The spawn loop skips spawning while it is set.
		/// </summary>
		private static bool locked;

		/// <summary>
		/// Seeded from the dev config when the seed is nonzero, so runs can be repeated. It drives
		/// the start delay and the land timing, while the water coin flip and the water time cap
		/// use UnityEngine.Random.
		/// </summary>
		private System.Random rng;

		public IncidentSpawner(Transform incidentsHolder, LevelData levelData)
		{
			this.incidentsHolder = incidentsHolder;

			scenePrefab = PrefabsDatabase.instance.GetPrefabTemplate("IncidentScene");

			this.levelData = levelData;
			if (Config.instance.devConfig.incidents.seed != 0)
			{
				// A fixed seed gives the same start delay and incident gaps on every run.
				rng = new System.Random(Config.instance.devConfig.incidents.seed);
			}
			else
			{
				rng = new System.Random();
			}
		}


		/// <summary>
		/// Handshake with RemoveTimeCorutine. startWhile lets the countdown begin once the first
		/// timers exist, and endWhile stops it after the spawn loop exits.
		/// </summary>
		private bool startWhile = false;
		private bool endWhile = true;

		/// <summary>
		/// Null means the new timing system without logging. True forces the new system and false
		/// forces the old one, both with logging.
		/// </summary>
		private bool? forceToNewSystemCalculateTimeToNextIncident;

		/// <summary>
		/// Holds Time.realtimeSinceStartup as read at the last SpawnScene call: a timestamp, not an
		/// elapsed time.
		/// </summary>
		public float TimeSinceLastSpawnSceneInvoke
		{
			get;
			private set;
		}

		public static event Action OnSearchSpawned;

		public static event Action<IncidentScene> OnSceneSpawned;

		/// <summary>
		/// Rises linearly with the duty number. For example, duty 3 with deltaIncidents 0.25 gives
		/// 2 × 0.25 + 1 = 1.5, and duty 1 always gives 1.
		/// </summary>
		private float IncidentsMultiplier => (LevelDataHelper.DutyNumber - 1) * Config.instance.devConfig.incidents.deltaIncidents + 1;

		public IEnumerator RemoveTimeCorutine()
		{
			// Idles until GenerateIncidentsOverTime has set the first timers. Counting down before
			// then would eat into values that are about to be overwritten.
			while (!startWhile)
			{
				yield return null;
			}
			while (GameManager.instance.GameMode == GameMode.DUTY && TimeController.TimeSinceDutyStart < TimeController.DutyTime)
			{
				if (endWhile)
				{
					break;
				}
				// Both timers drop by game time, not real time, so pausing or changing game speed
				// stretches the gaps between incidents.
				timeToNextIncident -= TimeController.GameTimeDelta;
				timeToNextWaterIncident -= TimeController.GameTimeDelta;
				yield return null;
			}
			// Runs however the loop ended: duty over, mode changed, or endWhile set.
			GameManager.instance.RemoveTimeCorutineSetNull();
			yield return null;
		}

		public IEnumerator GenerateIncidentsOverTime()
		{
			// Holds RemoveTimeCorutine idle until the first timers below are set.
			startWhile = false;
			bool canSpawn = true;
			// The first incident comes after a random 5 to 15 gameplay seconds. The spawn waits
			// for the lock to clear and completes before any timers are computed.
			yield return Utils.WaitByGameplayTime(5f + 10f * (float)rng.NextDouble());
			yield return new WaitUntil(() => !locked);
			yield return GenerateIncident(new CoroutineResponse<Incident>());
			yield return null;

			float amountOfIncidentsPerDuty = GetAmountOfIncidentsForDuty();
			float amountOfWaterIndcidents = GetAmountOfWaterIncidentsForDuty(amountOfIncidentsPerDuty);

			timeToNextIncident = CalculateTimeToNextIncident(amountOfIncidentsPerDuty);
			// The first water gap is the new-system estimate capped by a random 50 to 150 seconds,
			// so water activity starts early.
			timeToNextWaterIncident = CalculateTimeToNextWaterIncident(amountOfWaterIndcidents, 50f, 150f);
			if (Config.instance.devConfig.game.waterConfig.waterIncidents.logInfo)
			{
				Debug.Log("≋≋≋ Time to first water incident = " + timeToNextWaterIncident);
			}

			startWhile = true;
			endWhile = false;

			// Spawning stops dutyTimeStopGeneratingIncidentsOffset seconds before the duty ends,
			// while the countdown runs to the very end.
			while (GameManager.instance.GameMode == GameMode.DUTY && TimeController.TimeSinceDutyStart < TimeController.DutyTime - Config.instance.devConfig.incidents.dutyTimeStopGeneratingIncidentsOffset)
			{
				// Each frame tries water first, with a 50% coin flip. If the flip fails or the
				// water timer has not expired, it checks the land timer in the same frame. An
				// expired water timer stays negative until a flip reaches it.
				if (!locked && !CheckToManyIncidents())
				{
					//czasooczekiwanie na nastepny incydent
					if (GameManager.instance.CityArea.HasWater && Random.value < 0.5f && CheckForNewWaterIncident(amountOfWaterIndcidents))
					{
						// Started as a separate coroutine and not awaited, so several spawns can
						// overlap if timers expire on close frames.
						GameManager.instance.StartCoroutine(GenerateWaterIncident(new CoroutineResponse<Incident>()));
					}
					else if (CheckForNewIncident(amountOfIncidentsPerDuty))
					{
						if (canSpawn == true)
						{
							GameManager.instance.StartCoroutine(GenerateIncident(new CoroutineResponse<Incident>()));
						}
					}
				}
				yield return null;
			}

			if (timeToNextIncident < 0f)
				Debug.LogWarning("shoud be more incidents in this duty timeToNextIncident=" + timeToNextIncident);

			// Tells RemoveTimeCorutine to stop counting down.
			endWhile = true;
			GameManager.instance.GenerateIncidentsOverTimeSetNull();
			yield return null;
		}

		/// <summary>
		/// Limits the instant-mode block message to one log until a timer-driven spawn sets it
		/// again.
		/// </summary>
		bool helpTmp = true;

		public bool CheckToManyIncidents()
		{
			// Blocks new incidents only when the difficulty's limitsIncidentsLikeUnitsCount flag
			// is off and the open scene count is above the unit count times the difficulty value.
			// For example, 4 units at difficulty 2 block spawning from the 9th scene on.
			if (!Config.instance.devConfig.game.dificultyConfig.
					GetDificulty(levelData.dificulty).limitsIncidentsLikeUnitsCount
				&& GameManager.instance.sceneList.Count >
				GameManager.instance.unitList.Count
				* Config.instance.devConfig.game.difficulty)
			{
				return true;
			}
			return false;
		}

		private bool CheckForNewIncident(float amountOfIncidentsPerDuty)
		{
			// In instant mode the timer is ignored, and a spawn is allowed every frame while the
			// queue has at most one entry.
			if (Config.instance.devConfig.incidents.instantIncidents)
			{
				if (queuedIncidentList.Count > 1)
				{
					if (helpTmp)
					{
						Debug.Log("102SpawnIncidentBlock becaus Config.instance.devConfig.incidents.instantIncidents" +
							"          " +
							"queuedIncidentList.Count > 1");
						helpTmp = false;
					}
					return false;
				}
				else
				{
					return true;
				}
			}
			else
			{
				if (timeToNextIncident < 0)
				{
					// Calling this with an expired timer also re-arms it. A true result means the
					// spawn has used up this gap.
					timeToNextIncident = CalculateTimeToNextIncident(amountOfIncidentsPerDuty);
					helpTmp = true;
					return true;
				}
			}
			return false;
		}

		private bool CheckForNewWaterIncident(float amountOfIncidentsPerDuty)
		{
			// The argument is the water count for the duty. Zero, as for a city without water,
			// means water incidents never fire.
			if (amountOfIncidentsPerDuty <= 0)
			{
				return false;
			}
			if (timeToNextWaterIncident < 0)
			{
				// Re-armed gaps are capped by a random 650 to 850 seconds, so water incidents
				// never get further apart than that, however few are planned.
				timeToNextWaterIncident = CalculateTimeToNextWaterIncident(amountOfIncidentsPerDuty, 650f, 850f);
				helpTmp = true;
				if (Config.instance.devConfig.game.waterConfig.waterIncidents.logInfo)
				{
					Debug.Log("≋≋≋ Time to next water incident = " + timeToNextWaterIncident);
				}
				return true;
			}
			return false;
		}


		public IEnumerator GenerateIncident(CoroutineResponse<Incident> resultIncident)
		{
			CoroutineResponse<IncidentInstance> resultInstance = new CoroutineResponse<IncidentInstance>();
			// The generator fills resultInstance. If it yields null, SpawnIncident only logs, and
			// resultIncident stays unset.
			yield return GameManager.instance.IncidentsGenerator.NewRandomIncident(resultInstance);
			yield return SpawnIncident(resultInstance.responseObject, resultIncident);
		}

		public IEnumerator GenerateWaterIncident(CoroutineResponse<Incident> resultIncident)
		{
			CoroutineResponse<IncidentInstance> resultInstance = new CoroutineResponse<IncidentInstance>();
			yield return GameManager.instance.WaterIncidentsGenerator.NewRandomIncident(resultInstance);
			yield return SpawnIncident(resultInstance.responseObject, resultIncident);
		}


		//Tworzenie incydentu z ID, lokalizacja tworzenia jest losowa
		public IEnumerator SpawnIncident(string incidentID, CoroutineResponse<Incident> resultIncident)
		{
			CoroutineResponse<IncidentInstance> resultInstance = new CoroutineResponse<IncidentInstance>();
			yield return GameManager.instance.IncidentsGenerator.NewIncidentByID(incidentID, resultInstance);
			// Looks the ID up among land incidents first and tries the water generator only when
			// that fails and the city has water.
			if (resultInstance.responseObject == null && GameManager.instance.CityArea.HasWater)
			{
				yield return GameManager.instance.WaterIncidentsGenerator.NewIncidentByID(incidentID, resultInstance);
			}
			yield return SpawnIncident(resultInstance.responseObject, resultIncident);
		}

		public IEnumerator SpawnIncidentAt(string incidentID, Vector3 pos, CoroutineResponse<Incident> resultIncident)
		{
			PerDistrictIncidentGenerator generator = GameManager.instance.IncidentsGenerator as PerDistrictIncidentGenerator;
			CoroutineResponse<IncidentInstance> resultInstance = new CoroutineResponse<IncidentInstance>();
			if (generator != null)
			{
				// Points outside every district fall back to the first district, and points
				// outside water districts fall back to the first water district.
				District district = GameManager.instance.CityArea.GetDistrictForPoint(pos.ToVector2WithoutY()) ??
					GameManager.instance.CityArea.Districts[0];
				yield return generator.NewIncidentByIdInDistrict(incidentID, district, false, resultInstance);

				if (resultInstance.responseObject == null && GameManager.instance.CityArea.HasWater)
				{
					district =
						GameManager.instance.CityArea.GetWaterDistrictForPoint(pos.ToVector2WithoutY()) ??
						GameManager.instance.CityArea.WaterDistricts[0];
					yield return GameManager.instance.WaterIncidentsGenerator.NewIncidentByIdInDistrict(incidentID, district, false, resultInstance);
				}
				// Passing pos places the spawned scenes at that point instead of at the generated
				// location.
				yield return SpawnIncident(resultInstance.responseObject, resultIncident, pos);
			}
			else
			{
				// well... let's ignore the district
				yield return GameManager.instance.IncidentsGenerator.NewIncidentByID(incidentID, resultInstance);
				yield return SpawnIncident(resultInstance.responseObject, resultIncident);
			}
		}

		public IEnumerator SpawnIncidentAt(string incidentID, string districtName)
		{
			PerDistrictIncidentGenerator generator = null;
			// A district name starting with the water icon selects the water generator, but only
			// in a city with water.
			if (districtName.StartsWith(WaterDistrict.WATER_ICON + "") && GameManager.instance.CityArea.HasWater)
			{
				generator = GameManager.instance.WaterIncidentsGenerator;
			}
			else
			{
				generator = GameManager.instance.IncidentsGenerator as PerDistrictIncidentGenerator;
			}
			if (generator != null)
			{
				District district = GameManager.instance.CityArea.GetAreaByName(districtName);
				CoroutineResponse<IncidentInstance> resultIncident = new CoroutineResponse<IncidentInstance>();
				yield return generator.NewIncidentByIdInDistrict(incidentID, district, true, resultIncident);
				// The spawned Incident is discarded, so callers of this overload cannot get at it.
				yield return SpawnIncident(resultIncident.responseObject, new CoroutineResponse<Incident>());
			}
			else
			{
				Debug.LogErrorFormat("{0} does not support per-district generation", GameManager.instance.IncidentsGenerator.GetType());
			}
		}

		/// <summary>
		/// Only builds the IncidentInstance for the ID and spawns nothing.
		/// </summary>
		public IEnumerator GetIncidentType(string id, CoroutineResponse<IncidentInstance> incidentInstance)
		{
			PerDistrictIncidentGenerator generator = GameManager.instance.IncidentsGenerator as PerDistrictIncidentGenerator;
			if (generator != null)
			{
				yield return generator.NewIncidentByID(id, incidentInstance);
			}
			else
			{
				Debug.LogErrorFormat("{0} does not support per-district generation", GameManager.instance.IncidentsGenerator.GetType());
			}
		}

		public void SpawnSquadIncident(string incidentID, Unit unit)
		{
			// Runs on CoroutineRunner, not GameManager.
			CoroutineRunner.instance.StartCoroutine(SpawnSquadIncidentCoroutine(incidentID, unit));
		}

		public IEnumerator SpawnSquadIncidentCoroutine(string incidentID, Unit unit, CoroutineResponse<Incident> result = null)
		{
			// A unit already on site gets no squad incident.
			if (unit.atOnsite != null)
				yield break;

			CoroutineResponse<IncidentInstance> resultInstance = new CoroutineResponse<IncidentInstance>();
			CoroutineResponse<Incident> incident = new CoroutineResponse<Incident>();

			// The current SolveSceneTask is captured before the abort below so it can be queued
			// again once the unit is free.
			SolveSceneTask solveScene = unit.CurrentTask as SolveSceneTask;

			// Tasks are aborted before generation is tried, so this happens even when the ID
			// yields no incident.
			if (!unit.IsImmobilized)
				unit.AbortAllTasks();

			yield return GameManager.instance.IncidentsGenerator.NewIncidentByID(incidentID, resultInstance);
			if (resultInstance.responseObject == null)
			{
				yield break;
			}

			unit.TakeFromDispatcher();
			// Spawning at the unit's position with its squad places the scene under the unit and
			// makes SpawnScene replace the scene ID with the squad ID.
			yield return SpawnIncident(resultInstance.responseObject, incident, unit.transform.position, unit.Squad);

			if (incident.responseObject == null || incident.responseObject.scenes.IsNullOrEmpty())
				yield break;

			// The unit stays immobilized until the first scene ends. The handler then frees it and
			// re-queues the earlier scene task if that scene still exists.
			unit.MakeImmobile(ImmobilizedBy.INCIDENT);
			incident.responseObject.scenes[0].IncidentScene.onSceneEnd += delegate (IncidentScene.SolveType solveType, bool immediate)
			{
				Debug.LogFormat("Unit {0} dig out of snow", unit.Squad.Name);
				unit.MakeMobile(ImmobilizedBy.INCIDENT);

				if (solveScene != null && solveScene.scene != null)
					unit.TryEnqueueTask(solveScene);
			};
			// The unit is given the squad incident's first scene to solve right away, through the
			// flag passed here.
			unit.EnqueueSolveIncidentTask(incident.responseObject.scenes[0], true);

			if (result != null)
				result.responseObject = incident.responseObject;
		}

		public IEnumerator SpawnIncident(IncidentInstance incidentInst, CoroutineResponse<Incident> result, Vector3? pos = null, Squad squad = null)
		{
			if (incidentInst == null)
			{
				Debug.LogWarning("Cowardly refusing to spawn empty incident");
				yield break;
			}
			// Incidents are only built in DUTY mode. Both refusals leave result unset.
			if (GameManager.instance.GameMode != GameMode.DUTY)
			{
				Debug.LogWarningFormat("Cowardly refusing to spawn incident '{0}' outside duty", incidentInst.Type.id);
				yield break;
			}
			yield return null;
			GameObject newIncident = new GameObject
			{
				name = incidentInst.Type.id
			};
			newIncident.transform.SetParent(incidentsHolder, false);

			Incident incident = newIncident.AddComponent<Incident>();
			incident.incidentInstance = incidentInst;
			// A separate list from the instance's scenes, so the Incident can change its own copy.
			incident.scenesToSpawn = incidentInst.Scenes.ToList();

			// Only notifiable incidents join the global incident list and, further down, the
			// statistics.
			if (incidentInst.IsNotifable)
			{
				GameManager.instance.incidentList.Add(incident);
			}

			// From here on, spawn, solve and fail requests for scenes of this instance go to this
			// Incident.
			incidentInst.onSceneSpawnAction += incident.SpawnSceneByIdStart;
			incidentInst.onSceneSolveAction += incident.SolveSceneById;
			incidentInst.onSceneFailAction += incident.FailSceneById;

			yield return null;
			CoroutineResponse<Scene> sceneResult = new CoroutineResponse<Scene>();
			foreach (IncidentScene scene in incidentInst.Scenes)
			{
				// Only active scenes that are neither delayed nor caller scenes are built now. One
				// sceneResult holder is reused for all of them.
				if (scene.isActive && !scene.delayedSpawn && !scene.isCallerScene)
				{
					yield return SpawnScene(scene, sceneResult, incident, pos, squad);
				}
			}

			// The incident's district comes from its first scene's location, which SpawnScene may
			// have just replaced.
			if (incidentInst.Scenes[0].Location.district != null)
			{
				incident.districtId = incidentInst.Scenes[0].Location.district.DistrictBounds.id;
			}

			yield return null;

			// Unity reports a destroyed component as null, so this catches an incident torn down
			// while the coroutine was suspended.
			if (incident != null) // can be null if end dutyw while spawning incident
			{
				if (incidentInst.IsNotifable)
				{
					levelData.activeStatistics.NotifyIncidentOccurrence(incident);
				}
			}
			else
			{
				Debug.LogError("can not add NotifyIncidentOccurrence becaus incident is null probly you finishDuty when spawning incydent");
			}
			// Set even when the incident was destroyed, in which case callers see null.
			result.responseObject = incident;
		}

		/// <summary>
		/// A plain method despite its name. It builds the move action and executes it at once.
		/// </summary>
		public void StartMovingCoroutine(Incident parent, string moveTo, Scene scene)
		{
			CoroutineResponse<Incident> wrapper = new CoroutineResponse<Incident>
			{
				responseObject = parent
			};
			// moveTo must name a PoiType once upper-cased, otherwise Enum.Parse throws.
			PoiType type = (PoiType)Enum.Parse(typeof(PoiType), moveTo.ToUpper());
			Location destinationPoi = GameManager.instance.CityArea.GetClosestPoiOfTypeByDistance(type, scene.transform.position);
			// A warning is logged for a missing or unknown location. Without any location the
			// scene does not start moving.
			if (destinationPoi == null || destinationPoi.unknown)
				Debug.LogWarning("invalid location to start moving scene: " + scene);
			if (destinationPoi == null)
				return;
			// The wrapper hands the parent incident to the action by reference. An avoidPolice
			// value above 0.5 is passed as true.
			MoveSceneEventAction moveScene = new MoveSceneEventAction(ref wrapper, 5f, null, destinationPoi.position, scene.IncidentScene.TimeOut, null, false, scene.IncidentScene.avoidPolice > 0.5f, false, false, false, scene.IncidentScene.id, null, scene.IncidentScene.Location.IsOnWater);
			moveScene.Execute();
		}

		private void CheckSearch(Scene scene, Incident parent)
		{
			// Only scenes with positive searchWork become searches. searchArea is cut to an int
			// cell radius around the location's x and z.
			if (scene.IncidentScene.searchWork > 0.0f)
			{
				scene.search.AssignSearchCells(
					(int)scene.IncidentScene.searchArea, new Vector2(scene.IncidentScene.Location.position.x,
					scene.IncidentScene.Location.position.z)
				);
				parent.searchScenes.Add(scene);
				// When this scene's searches end, the whole incident's searches are ended as
				// SOLVED.
				scene.IncidentScene.searchesEnded +=
					() => parent.EndAllSearches(IncidentScene.SolveType.SOLVED);
				scene.search.MarkActiveSearchCells();
				if (OnSearchSpawned != null)
				{
					OnSearchSpawned();
				}
			}
		}

		public void CenterCameraOnIncidentScene(Scene scene)
		{
			//given time of writing scene.transform could be null after switching to bicycle
			if (scene == null || scene.transform == null) return;

			//I check that cause camera.follow got error in scene that is allready solved
			if (scene.transform.position.x >= 0
				&& scene.transform.position.x <= GameManager.instance.cityGameObject.gridSpanW * Config.instance.devConfig.cityGeometry.quadSize
				&& scene.transform.position.z <= 0
				&& scene.transform.position.z >= -GameManager.instance.cityGameObject.gridSpanH * Config.instance.devConfig.cityGeometry.quadSize)
			{
				CameraManager.instance.GameCamera.Follow(scene.transform);
			}
		}
		public void CenterCameraOnIncidentUnit(Unit unit)
		{
			if (unit == null || unit.transform == null) return;

			// Unlike the scene version, there is no bounds check.
			CameraManager.instance.GameCamera.Follow(unit.transform);
		}

		// spawn scene and all sub-scenes
		public IEnumerator SpawnScene(
			IncidentScene scene,
			CoroutineResponse<Scene> result,
			Incident parentIncident = null,
			Vector3? pos = null,
			Squad squad = null,
			bool remove = true,
			bool spawnOnWater = false)
		{
			TimeSinceLastSpawnSceneInvoke = Time.realtimeSinceStartup;
			if (scene == null)
			{
				Debug.LogWarning("Can't spawn empty scene");
				yield break;
			}

			if (scene.incident != null)
			{
				Debug.LogFormat("SpawnSceneById id=<color=green> {0} </color> from incident id=<color=green>{1}</color>",
				scene.id, scene.incident.Type.id);
				if (scene.incident.conversation != null && scene.incident.conversation.callWindow != null && scene.incident.conversation.callWindow.test)
				{
					Debug.Log("Call scene spawned");
				}
			}
			else
			{
				Debug.LogFormat("SpawnSceneById id=<color=green> {0} </color>", scene.id);
			}

			// Without a parent, one is built from the scene's own instance. It joins the incident
			// list whether or not it is notifiable, unlike in SpawnIncident.
			if (parentIncident == null)
			{
				IncidentInstance parentInst = scene.incident;
				GameObject newIncident = new GameObject
				{
					name = parentInst.Type.id
				};
				newIncident.transform.SetParent(incidentsHolder, false);

				parentIncident = newIncident.AddComponent<Incident>();
				parentIncident.incidentInstance = parentInst;
				parentIncident.scenesToSpawn = parentInst.Scenes.ToList();

				GameManager.instance.incidentList.Add(parentIncident);
			}
			yield return null;
			if (squad != null)
			{
				// Squad scenes take the squad ID as their scene ID, which the legacy911_ check
				// below then reads.
				scene.id = squad.squadId;
			}

			Vector3 pos1;
			if (!pos.HasValue)
			{
				// Large searches ignore the stored location. They take a road point near the
				// center of a random district, or any road point if none lies within the
				// configured distance.
				if (scene.searchArea >= Config.instance.devConfig.incidents.bigSearchArea)
				{
					District randomDistrict = GameManager.instance.CityArea.Districts.RandomElement();
					Location locationFromPoi = GameManager.instance.CityArea.GetPoiOfTypeWithDistanceFromPosition(PoiType.ROAD,
						new Vector3(randomDistrict.CenterPoint.x, 0, randomDistrict.CenterPoint.z),
						Config.instance.devConfig.incidents.maxDistanceFromCityCenterForBigSearch) ??
						GameManager.instance.CityArea.GetPoiOfType(PoiType.ROAD);

					pos1 = locationFromPoi.position;
					NavConnection road = GameManager.instance.CityArea.GetClosestRoad(pos1);
					// Another location may point back to this one. If so, its link is moved to the
					// new location so both stay paired.
					var old = scene.Location.cityDataFuncLibraryNearLocationSecondWay;
					scene.Location = new Location(GameManager.instance.CityArea.GetDistrictForRoad(road), pos1, road);
					if (old != null)
						old.cityDataFuncLibraryNearLocation = scene.Location;
				}
				else
				{
					// Recomputes the location from its linked location. With no link, the stored
					// location is kept and an error is logged.
					if (scene.needRestartLocationOnSpawn)
					{
						if (scene.Location.cityDataFuncLibraryNearLocation != null)
						{
							Debug.Log("Invoking CityDataFuncLibrary.NearStatic");
							scene.Location = CityDataFuncLibrary.NearStatic(scene.Location.cityDataFuncLibraryNearLocation);
						}
						else
						{
							Debug.LogError("shoud not hapen first scene shoud have search");
						}
					}

					// Locations in a flooded cell are moved out of the flood before they are used.
					if (GameManager.instance.GridsParent.HasFloodGrid && GameManager.instance.GridsParent.FloodGrid.IsFloodCell(scene.Location.position))
					{
						scene.Location = scene.Location.GetNewLocationAwayFromFlood(GameManager.instance.GridsParent.FloodGrid);
					}

					pos1 = scene.Location.position;
				}
			}
			else
			{
				pos1 = pos.Value;
				// Parsed as (location on water) OR spawnOnWater, so the flag forces a water
				// location even when the scene has no location.
				if (scene.Location != null && scene.Location.IsOnWater || spawnOnWater)
				{
					scene.Location = new Location(GameManager.instance.CityArea.GetWaterDistrictForPoint(pos1.ToVector2WithoutY()), pos1);
				}
				else
				{
					// District lookup falls back from the nearest road's district, to the district
					// holding the point, to the water district holding it.
					NavConnection road = GameManager.instance.CityArea.GetClosestRoad(pos1);
					District district = GameManager.instance.CityArea.GetDistrictForRoad(road);
					if (district == null)
						district = GameManager.instance.CityArea.GetDistrictForPoint(pos1.ToVector2WithoutY());
					if (district == null)
						district = GameManager.instance.CityArea.GetWaterDistrictForPoint(pos1.ToVector2WithoutY());
					scene.Location = new Location(district, pos1, road);
				}
			}

			// Each yield hands control back for a frame. The duty can end from code in that gap,
			// so this check after each yield stops the spawn and leaves result unset.
			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;

			GameObject sceneGO = PrefabsDatabase.instance.Spawn("IncidentScene");
			sceneGO.transform.SetParent(parentIncident.transform, false);

			sceneGO.transform.position = pos1;
			sceneGO.transform.localScale = Vector3.one;

			Scene sceneComponent = sceneGO.GetComponent<Scene>();

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;

			// Legacy scenes take five times their incident type's reaction time. For example, a
			// type value of 120 gives 600.
			if (scene.id.Contains("legacy911_"))
				sceneComponent.timeToReact = scene.incident.Type.timeToReact * 5f;
			else
				sceneComponent.timeToReact = scene.timeToReact;
			if (sceneComponent.timeToReact == 0)
			{
				sceneComponent.timeToReact = DEFAULT_TIME_TO_REACT;
			}

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;

			if (scene.timers != null)
			{
				int count = 0;
				IncidentTimer[] timers = scene.timers;
				foreach (IncidentTimer incidentTimer in timers)
				{
					// Timers are numbered from 1 in array order.
					incidentTimer.Spawn(sceneGO.transform, sceneComponent, scene, scene.id, ++count);
				}
			}

			// Registered before the onsite part exists. From here it counts toward the
			// CheckToManyIncidents limit.
			GameManager.instance.sceneList.Add(sceneComponent);

			CoroutineResponse<OnsiteScene> resultOnsite = new CoroutineResponse<OnsiteScene>();
			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			// The onsite scene must exist before Init, which receives it alongside the scene data.
			yield return OnsiteScene.NewScene(scene, sceneComponent, resultOnsite);
			OnsiteScene onsiteGO = resultOnsite.responseObject;

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;

			sceneComponent.Init(scene, onsiteGO);

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;

			// The remove flag is passed through to the parent's AddScene.
			parentIncident.AddScene(sceneComponent, remove);

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;
			// Started after the scene joins its parent. Suspects are checked and the scene type
			// updated only after that.
			sceneComponent.CustomStart();

			foreach (SuspectObject supsect in OnsiteLogic.GetSuspects(resultOnsite.responseObject))
			{
				supsect.CheckCitizen();
			}

			sceneComponent.UpdateSceneType();

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;

			GameManager.instance.InGameUI.newIncidentsButtonsPanel.NotifyNewScene(sceneComponent);

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;


			// Search setup needs the parent incident and an initialized scene component.
			CheckSearch(sceneComponent, parentIncident);
			GameManager.instance.UpdateIncidentList(false);

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;

			if (parentIncident.scenesUpdated != null)
			{
				parentIncident.scenesUpdated(parentIncident.GetScenes());
			}

			// Call windows marked as test are solved at once by passing these vehicle IDs, four of
			// each type, to the solver.
			if (sceneComponent.IncidentInstance.conversation != null && sceneComponent.IncidentInstance.conversation.callWindow != null && sceneComponent.IncidentInstance.conversation.callWindow.test)
			{
				CallIncidentSolver.instance.Solve(sceneComponent,
				"ve_polcar", "ve_polcar", "ve_polcar", "ve_polcar",
				"ve_medvan", "ve_medvan", "ve_medvan", "ve_medvan",
				"ve_firetruck", "ve_firetruck", "ve_firetruck", "ve_firetruck");
			}

			// Lets the city refresh itself for the current camera height now that a new scene is
			// in it.
			GameManager.instance.CityArea.OnCameraZoomChanged(CameraManager.instance.GameCamera.transform.position.y);

			if (OnSceneSpawned != null)
			{
				OnSceneSpawned(scene);
			}

			if (GameManager.instance.EndDutyFromCode)
			{
				yield break;
			}
			yield return null;

			// Movement starts only after the scene is fully registered, and not again for a scene
			// already moving.
			if (!string.IsNullOrEmpty(scene.moveTo) && !scene.onMove)
			{
				StartMovingCoroutine(parentIncident, scene.moveTo, sceneComponent);
			}

			result.responseObject = sceneComponent;
		}

		#region Should not be here

		public void Reset()
		{
			queuedIncidentList.Clear();
		}
		/// <summary>
		/// Both helpers set the static lock, which also switches the conversation call lock.
		/// </summary>
		public static void UnlockGenerationAllIncidents()
		{
			SetIncidentsGeneratorState(false);
		}

		public static void LockGenerationAllIncidents()
		{
			SetIncidentsGeneratorState(true);
		}

		public static void SetIncidentsGeneratorState(bool state)
		{
			locked = state;
			ScenarioConversations.ToggleCallLock(state);
		}

		/// <summary>
		/// Fixes the timing system and turns on its logging for later calls to
		/// CalculateTimeToNextIncident.
		/// </summary>
		public void SetForceToNewSystemCalculateTimeToNextIncident(bool _value)
		{
			forceToNewSystemCalculateTimeToNextIncident = _value;
		}

		/// <summary>
		/// In seconds. Action time
		/// </summary>
		/// <returns></returns>
		private double OldSystemCalculateTimeToNextIncident(bool showDebugLog = true)
		{
			//NB. minimalna odległość w godzinach
			float minTimeToIncident = levelData.incidentTimesMin * (Config.instance.devConfig.incidents.reducingIncidents / IncidentsMultiplier);
			//NB. maksymalna odległość w godzinach
			float maxTimeToIncident = levelData.incidentTimesMax * (Config.instance.devConfig.incidents.reducingIncidents / IncidentsMultiplier);

			//divineTimeToNextIncident wprowadza inne procentowe modyfikacje incydentów
			minTimeToIncident /= Config.instance.devConfig.game.dificultyConfig.GetDificulty(levelData.dificulty).divineTimeToNextIncident;
			maxTimeToIncident /= Config.instance.devConfig.game.dificultyConfig.GetDificulty(levelData.dificulty).divineTimeToNextIncident;

			// Picks uniformly between the scaled min and max and multiplies by 5. The divisor
			// comes from the difficulty, and a larger IncidentsMultiplier shortens both bounds.
			double rando = (minTimeToIncident + rng.NextDouble() * (maxTimeToIncident - minTimeToIncident)) * 5;
			if (showDebugLog)
			{
				Debug.LogFormat("459 oldsystem CalculateTimeToNextIncident {0} min = {1} {0} max = {2} {0} random {3}"
					, Environment.NewLine, minTimeToIncident, maxTimeToIncident, rando);
			}
			return rando;
		}

		/// <summary>
		/// ||| Calculate amount of incidents per duty: |||
		/// 1. Convert your careerPoints in savegame data - this variable wll always differ between each game brancz
		/// 2. If current career point < breakPoint then:   LinesCalculatedamountOfIncidentsPerDuty= \frac{4}{5}x + 4 
		/// 3. If current career point > breakPoint then:   LinesCalculatedamountOfIncidentsPerDuty=
		///						\frac{9}{10}x + 4 + \left(\frac{4}{5}\cdot115\ -\ \frac{9}{10}\cdot115\right)
		/// 4. Your variable from point 3) or 4) multiply by variable named (in config.json):
		/// "incidentsMultiplier"- this variable differ in each city, as default all city have 1, but  CityParkside have 0.66.
		/// ||| Sample answer |||
		/// Duty the game create 200 incidents
		/// </summary>
		/// <returns></returns>
		private float GetAmountOfIncidentsForDuty()
		{
			// By default X is the city's career points. The config flag adds the level's points on
			// top, and campaign play uses the campaign's starting points in place of the city's.
			float X = GameManager.instance.CityArea.CareerPoints;
			if (Config.instance.devConfig.incidents.calculateAmountOfIncidentByEarnedCP)
			{
				if (!LevelDataHelper.GetLevelData().campaignData.isCampaignPlay)
				{
					X = GameManager.instance.CityArea.CareerPoints + LevelDataHelper.GetLevelData().CareerPoints;
				}
				else
				{
					X = GameManager.instance.CarrerPointOnStartForCampane(LevelDataHelper.GetLevelData().campaignData.campaignCityName) + LevelDataHelper.GetLevelData().CareerPoints;
				}
			}

			float Y = 0;
			// For X at or above breakPoint, the second line is shifted so the two lines meet at
			// breakPoint. With first slope 0.8, base 4, second slope 0.9 and breakPoint 115, X =
			// 100 gives 84, X = 115 gives 96 and X = 215 gives 186.
			if (X < Config.instance.devConfig.incidents.breakPoint)
			{
				Y = FirstLine(X);
			}
			else
			{
				Y = SecondLine(X) + FirstLine(Config.instance.devConfig.incidents.breakPoint) - SecondLine(Config.instance.devConfig.incidents.breakPoint);
			}
			return Y * LevelDataHelper.GetLevelData().incidentsMultiplier * LevelDataHelper.GetLevelData().incidentsMultiplierSM;
		}

		private float GetAmountOfWaterIncidentsForDuty(float amountOfLandIncidents)
		{
			if (!GameManager.instance.CityArea.HasWater)
			{
				return 0f;
			}
			if (Config.instance.devConfig.game.waterConfig.waterIncidents.constIncidentsNumber > 0)
			{
				return Config.instance.devConfig.game.waterConfig.waterIncidents.constIncidentsNumber;
			}
			WaterArea waterArea = GameManager.instance.CityArea.WaterArea;
			// Only the shallow part of the water counts, meaning the total area minus the deep
			// area.
			var shallowWaterArea = waterArea.TotalAreaOfWater - waterArea.TotalAreaOfDeepWater;
			float X = Mathf.Log(shallowWaterArea, Config.instance.devConfig.game.waterConfig.waterIncidents.logarithmBase);
			// The log value is capped at minNumerator, and the result is floored at 4. For
			// example, 100 land incidents with a log of 3 and a cap of 5 give 2 × 100 × 3 / 100 =
			// 6.
			float Y = Mathf.Max(2 * amountOfLandIncidents * (Mathf.Min(X, Config.instance.devConfig.game.waterConfig.waterIncidents.minNumerator) / 100), 4);
			if (Config.instance.devConfig.game.waterConfig.waterIncidents.logInfo)
			{
				Debug.Log("≋≋≋ Amount of land incidents = " + amountOfLandIncidents);
				Debug.Log("≋≋≋ Logarithm = " + X);
				Debug.Log("≋≋≋ Amount of water incidents = " + Y);
			}
			// Applied after the floor of 4, so it can push the count below 4. For example, 6 with
			// a 0.5 ratio gives 3.
			if (DLCInfo.ZOMBIE && levelData.infectedsRatio > 0.0f)
			{
				Y *= 1.0f - levelData.infectedsRatio;
			}
			return Y;
		}

		private double NewSystemCalculateTimeToNextIncident(float amountOfIncidentsPerDuty, bool showDebugLog = false)
		{
			float timeOfDuty = TimeController.DutyTime;
			// The average gap is duty time split over the expected incident count, with the count
			// floored at 1. For example, 3600 s and 20 incidents at factor 1 give 180 s.
			float baseLine = timeOfDuty / Mathf.Max(1, amountOfIncidentsPerDuty * LevelDataHelper.GetLevelData().incidentFactor);
			// With a deviation of 0.25, the 180 s baseline becomes 135 to 225 s. A difficulty
			// divisor of 1.5 then narrows that to 90 to 150 s.
			float minTimeToIncident = (1 - Config.instance.devConfig.incidents.timeToIncidentDeviation) * baseLine;
			float maxTimeToIncident = (1 + Config.instance.devConfig.incidents.timeToIncidentDeviation) * baseLine;
			//divineTimeToNextIncident wprowadza inne procentowe modyfikacje incydentów
			minTimeToIncident /= Config.instance.devConfig.game.dificultyConfig.GetDificulty(levelData.dificulty).divineTimeToNextIncident;
			maxTimeToIncident /= Config.instance.devConfig.game.dificultyConfig.GetDificulty(levelData.dificulty).divineTimeToNextIncident;
			double random = minTimeToIncident + rng.NextDouble() * (maxTimeToIncident - minTimeToIncident);
			if (showDebugLog)
			{
				Debug.Log("464 newsystem CalculateTimeToNextIncident");
				Debug.Log("amountOfIncidentsPerDuty = " + amountOfIncidentsPerDuty);
				Debug.Log("minTimeToIncident = " + minTimeToIncident);
				Debug.Log("maxTimeToIncident = " + maxTimeToIncident);
				Debug.Log("random = " + random);
			}
			return random;

		}

		private double CalculateTimeToNextWaterIncident(float amountOfIncidentsPerDuty, float maxLowerLimit, float maxUpperLimit)
		{
			if (amountOfIncidentsPerDuty <= 0)
			{
				return 0;
			}
			// The result is the smaller of a random cap in the given range and the new-system gap.
			// A 400 s gap under a 700 s cap stays 400, while a 1200 s gap becomes the cap.
			float tmp = UnityEngine.Random.Range(maxLowerLimit, maxUpperLimit);
			double r = NewSystemCalculateTimeToNextIncident(amountOfIncidentsPerDuty);
			if (tmp < r)
			{
				return tmp;
			}
			return r;
		}

		private double CalculateTimeToNextIncident(float amountOfIncidentsPerDuty)
		{
			// Only calls made after SetForceToNewSystemCalculateTimeToNextIncident can pick the
			// old system.
			if (forceToNewSystemCalculateTimeToNextIncident != null)
			{
				if (forceToNewSystemCalculateTimeToNextIncident.Value == true)
				{
					return NewSystemCalculateTimeToNextIncident(amountOfIncidentsPerDuty, true);
				}
				else
				{
					return OldSystemCalculateTimeToNextIncident(true);
				}
			}
			return NewSystemCalculateTimeToNextIncident(amountOfIncidentsPerDuty, false);
		}

		/// <summary>
		/// linear option
		/// </summary>
		/// <param name="X"></param>
		/// <returns></returns>
		private float FirstLine(float X)
		{
			float Y = 0f;

			// The base amount is the value at zero career points.
			Y = Config.instance.devConfig.incidents.firstLineMultipier * X + Config.instance.devConfig.incidents.basicAmountOfIncidents;

			return Y;
		}

		/// <summary>
		/// linear option
		/// </summary>
		/// <param name="X"></param>
		/// <returns></returns>
		private float SecondLine(float X)
		{
			float Y = 0f;

			// Has no intercept. GetAmountOfIncidentsForDuty adds the offset that joins it to
			// FirstLine.
			Y = Config.instance.devConfig.incidents.secondLineMultipier * X;

			return Y;
		}

		public static void VerifyHandlers()
		{
			// Both events are static, so their subscribers outlive any spawner. Each is passed to
			// VerifyUnhooked under its name.
			VerifyEventHandlers.VerifyUnhooked(OnSearchSpawned, "OnSearchSpawned");
			VerifyEventHandlers.VerifyUnhooked(OnSceneSpawned, "OnSceneSpawned");
		}



		#endregion
	}
}
