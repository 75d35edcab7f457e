/*
 * Provides the developer and cheat console commands for the game. Each method tagged
 * CommandHandlerAttribute is exposed as a console command, and PublicCommandHandler marks the ones
 * registered through PublicCommandHandler's helpers. Awake registers the initial set, keeps the
 * returned ids and adds three click cursors to UpdateSystem; OnDestroy reverses all of it, so the
 * commands live only as long as this component. Most commands forward to game singletons
 * (GameManager, LevelDataHelper, Config, ScenarioEvent) or scan the scene with FindObjectsOfType,
 * while static methods ending in Autocomplete are named by string in AutocompleteAttribute to
 * supply argument suggestions. Some state is shared between commands: StartCall and ImportCalls
 * record what RetestCall replays, and the pathfinding test fields gather callback counts until the
 * expected total arrives.
 */
using Assets.Scripts.General;
using BeautifyEffect;
using Opencoding.CommandHandlerSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using com.drarezo.errorhandler;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.credits;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.audio;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.generator;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.notifications;
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.UI.totd;
using com.drarezo.operator112.units;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.utils.cursors;
using com.drarezo.utilities;
using com.drarezo.utilities.build;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.visual;
using com.drarezo.utilities.workshop.mods;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.traffic;
using com.drarezo.worldmaker.data.weather;
using LocalizationEditor;
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.drarezo.operator112.util
{
	/// <summary>
	/// The commands are private instance methods reached through their attributes, so many of them
	/// have no caller inside this class. A few call each other: SwitchCurrentDuty calls
	/// FinishDutyWithAddReputation, EndGame calls FinishDuty, and RetestCall calls ImportCalls and
	/// then StartCall.
	/// </summary>
	public class CommandManager : MonoBehaviourSingleton<CommandManager>
	{
		/// <summary>
		/// Appended directly to Application.streamingAssetsPath in ChangeLangTo. It begins and ends
		/// with a slash so that no separator has to be added when the two are joined.
		/// </summary>
		public static string languagesPath = "/Languages/";
		/// <summary>
		/// Command ids returned by the registration calls. Awake fills the list and EnableCheats
		/// appends to it. OnDestroy unregisters each id individually, so any id removed from the
		/// list is not unregistered again at teardown.
		/// </summary>
		private List<string> registeredHandlers;
		/// <summary>
		/// A single reused click cursor that adds the incident named in its incidentID field.
		/// SpawnIncidentCursor only changes that id, so at most one copy of this cursor is ever in
		/// the click handler list.
		/// </summary>
		private AddIncidentAtCursor INCIENT_ADDER = new AddIncidentAtCursor();
		/// <summary>
		/// Click cursor for starting fires. It is added to UpdateSystem in Awake but only receives
		/// clicks after FireBurnCursor adds it to the click handlers.
		/// </summary>
		private FireBurnCursor BURN_CURSOR = new FireBurnCursor();
		/// <summary>
		/// Assigned in Awake instead of inline because it is constructed with a new GameObject, and
		/// Unity does not allow creating GameObjects from a field initializer.
		/// </summary>
		private CameraSequenceCursor CAM_SEQ;
		/// <summary>
		/// The last call id passed to StartCall, StartCallFrom911 or StartCallTest. It is set even
		/// if the call then fails to start. While it is still null, RetestCall logs a hint and does
		/// nothing.
		/// </summary>
		private string retestCallId;
		/// <summary>
		/// The sheet that RetestCall reimports before restarting the call. It starts as
		/// "conversations" and is replaced by the argument of the most recent ImportCalls or
		/// ImportCalls911.
		/// </summary>
		private string retestCallSheet = "conversations";
		/// <summary>
		/// Snapshot of the GameObjects recorded by the remberAllGameObject option; the Show options
		/// report any current object that is not in this list. It is only ever appended to or
		/// cleared, never deduplicated.
		/// </summary>
		private List<GameObject> ODAllNewGameObjectSearcherHelpList = new List<GameObject>();
		/// <summary>
		/// Only the runtime type of each entry matters: ShowgameObjectNewOption2 calls GetType on
		/// each entry and skips objects whose chain has a component of that type. Being a public
		/// field, Unity serializes it, so it can be filled in the inspector.
		/// </summary>
		public List<MonoBehaviour> ODAllNewGameObjectSearcherListTypeToIgnore = new List<MonoBehaviour>();
		/// <summary>
		/// Static switch that ODListViewStopUpdate turns on. Nothing in this class ever sets it
		/// back to false.
		/// </summary>
		public static bool debugStopUpdateList;
		/// <summary>
		/// Started when ODPathFinderTest begins and stopped by the callback that completes the
		/// expected count, so the time it logs covers the whole batch of path requests.
		/// </summary>
		private System.Diagnostics.Stopwatch swODPathFinderTest;
		/// <summary>
		/// Number of path callbacks expected for one ODPathFinderTest run: the repeat count times
		/// the number of seekers, for example 5 × 20 = 100.
		/// </summary>
		private int countShoudBe;
		/// <summary>
		/// Callbacks received so far in the current pathfinding test. It is reset to zero when the
		/// next test starts.
		/// </summary>
		private int countODPathFinderTest;
		/// <summary>
		/// Guard that stops a second ODPathFinderTest from starting. Only the callback that brings
		/// the received count up to countShoudBe clears it.
		/// </summary>
		private bool startODPathFinderTest;
		/// <summary>
		/// Running sum of the node counts of all returned paths. It is logged and reset when the
		/// test completes.
		/// </summary>
		private int countHelpODPathFinderTestHelpFuncktion;
		/// <summary>
		/// Handle of the running path-flooding coroutine. It is static, so the single-run check
		/// holds across instances. The coroutine sets it back to null itself once it finishes.
		/// </summary>
		private static Coroutine cAStartForceToSearchPath;

		/// <summary>
		/// Registration happens before any command can run. The three cursors join UpdateSystem
		/// here, but they only act as click handlers once their own command adds them to
		/// userInput.ClickHandlers.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			// Keeps the returned ids so OnDestroy can unregister them; EnableCheats later extends
			// the same list.
			this.registeredHandlers = PublicCommandHandler.RegisterInitialHandlers<CommandManager>(this);
			this.CAM_SEQ = new CameraSequenceCursor(new GameObject("cam-tracker"));
			UpdateSystem.AddUpdateable(this.INCIENT_ADDER);
			UpdateSystem.AddUpdateable(this.BURN_CURSOR);
			UpdateSystem.AddUpdateable(this.CAM_SEQ);
		}

		/// <summary>
		/// Marked unlocked, so it is available before cheats are on. It registers every public
		/// handler whose unlocked flag is false, then removes itself so it cannot run a second
		/// time.
		/// </summary>
		[PublicCommandHandler(unlocked = true)]
		[CommandHandlerAttribute]
		private void EnableCheats()
		{
			List<string> commandList = PublicCommandHandler.RegisterPublicHandlers<CommandManager>(this, (a) => !a.unlocked);
			// Awake normally leaves a list here; the else branch adopts the new ids if no list
			// exists yet.
			if(this.registeredHandlers != null)
			{
				this.registeredHandlers.AddRange(commandList);
			}
			else
			{
				this.registeredHandlers = commandList;
			}
			UnityEngine.Debug.Log("Cheats enabled - have fun");
			// Unregisters itself by id and drops that id from the list, so OnDestroy does not try
			// to unregister it again.
			Opencoding.CommandHandlerSystem.CommandHandlers.UnregisterCommandHandler("EnableCheats");
			if(this.registeredHandlers != null)
			{
				this.registeredHandlers.Remove("EnableCheats");
			}
			// Marks the level as having used cheats. When GetLevelData returns null, for example
			// before a level exists, the flag is skipped but cheats stay enabled.
			LevelData levelData = LevelDataHelper.GetLevelData();
			if(levelData != null)
			{
				levelData.cheatsUsed = true;
			}
		}

		/// <summary>
		/// First removes the handlers bound to this instance, then every id collected in
		/// registeredHandlers, and finally detaches the three cursors from UpdateSystem. The null
		/// checks cover teardown of an instance whose Awake did not complete.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Opencoding.CommandHandlerSystem.CommandHandlers.UnregisterCommandHandlers(this);
			if(this.registeredHandlers != null)
			{
				foreach(string commandId in this.registeredHandlers)
				{
					Opencoding.CommandHandlerSystem.CommandHandlers.UnregisterCommandHandler(commandId);
				}
			}
			if(this.INCIENT_ADDER != null)
			{
				UpdateSystem.RemoveUpdateable(this.INCIENT_ADDER);
			}
			if(this.BURN_CURSOR != null)
			{
				UpdateSystem.RemoveUpdateable(this.BURN_CURSOR);
			}
			if(this.CAM_SEQ != null)
			{
				UpdateSystem.RemoveUpdateable(this.CAM_SEQ);
			}
		}

		[CommandHandlerAttribute]
		private void ShowIsKeyInputEnable()
		{
			UnityEngine.Debug.Log(InputManager.BlockKeyInput);
		}

		[CommandHandlerAttribute]
		private void ResetFireGrid()
		{
			GameManager.instance.GridsParent.ResetFireGrid();
		}

		[CommandHandlerAttribute]
		private void LogCityName()
		{
			UnityEngine.Debug.LogWarningFormat("City name: {0}", new object[] {
				LevelDataHelper.GetLevelData().campaignData.campaignCityName
			});
		}

		/// <summary>
		/// The coroutine runs on this component, so destroying it stops a call that is still
		/// starting. The id is stored for RetestCall.
		/// </summary>
		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void StartCall([AutocompleteAttribute(typeof(CommandManager), "CallsAutocomplete")]
		                       string callID)
		{
			StartCoroutine(GameManager.instance.incidentInfo.CallWindow.StartCall(callID, true, false, false));
			this.retestCallId = callID;
		}

		/// <summary>
		/// Follows the same path as StartCall. Only the autocomplete source differs: it lists the
		/// folders under Calls_911.
		/// </summary>
		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void StartCallFrom911([AutocompleteAttribute(typeof(CommandManager), "Calls911Autocomplete")]
		                              string callID)
		{
			StartCoroutine(GameManager.instance.incidentInfo.CallWindow.StartCall(callID, true, false, false));
			this.retestCallId = callID;
		}

		/// <summary>
		/// Differs from StartCall only in the third StartCall argument, which is true here. This
		/// command is not marked public.
		/// </summary>
		[CommandHandlerAttribute]
		private void StartCallTest([AutocompleteAttribute(typeof(CommandManager), "CallsAutocomplete")]
		                           string callID)
		{
			StartCoroutine(GameManager.instance.incidentInfo.CallWindow.StartCall(callID, true, true, false));
			this.retestCallId = callID;
		}

		/// <summary>
		/// Turns on the level's 911 flag and passes every 911 call id to the call generator. When
		/// no level data exists it logs a warning and changes nothing.
		/// </summary>
		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void Enable911Calls()
		{
			LevelData data = LevelDataHelper.GetLevelData();
			if(data == null)
			{
				UnityEngine.Debug.LogWarning("Enabling 911 calls failed");
				return;
			}
			UnityEngine.Debug.Log("Enabled 911 calls");
			data.are991CallsEnable = true;
			data.GetCallGenerator().AddCalls(ScenarioConversations.GetAllCallsIdsFrom911());
		}

		/// <summary>
		/// Only clears answerCalls on the level data. No call already in progress is touched here.
		/// </summary>
		[PublicCommandHandler]
		[CommandHandlerAttribute(Description = "Function disable receiving all calls. Note that it start from next duty.")]
		private void DisableCalls()
		{
			LevelData data = LevelDataHelper.GetLevelData();
			if(data == null)
			{
				UnityEngine.Debug.LogWarning("Calls disabling failed");
				return;
			}
			UnityEngine.Debug.Log("Calls disabled");
			data.answerCalls = false;
		}

		/// <summary>
		/// Ends the duty with every open incident treated as solved. GameOver passes the same type
		/// but sets the second argument to true.
		/// </summary>
		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void FinishDuty()
		{
			UnityEngine.Debug.Log("FinishDuty");
			GameManager.instance.ForceFinishDuty(ForceFinishType.SOLVE_ALL, false, string.Empty);
		}

		/// <summary>
		/// long.Parse throws FormatException on a non-numeric id before anything is created. The
		/// first graph is assumed to be a RoadGraph, and the cast throws if it is not. A matching
		/// node gets a 0.02-unit cube at its position; no match creates nothing.
		/// </summary>
		[CommandHandlerAttribute]
		private void ShowNode(string id)
		{
			long nodeId = long.Parse(id);
			AstarPath active = AstarPath.active;
			RoadGraph roadGraph = (RoadGraph) active.graphs[0];
			NavNode[] navNodes = roadGraph.GetNavNodes();
			NavNode navNode = navNodes.Where<NavNode>((x) => x.id == nodeId).FirstOrDefault<NavNode>();
			if(navNode != null)
			{
				GameObject gameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
				gameObject.transform.position = navNode.position;
				gameObject.transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
			}
		}

		[CommandHandlerAttribute]
		private void MakeAstarSearchesExplore()
		{
			MonoBehaviourSingleton<SeekerDrone>.instance.StartSearching();
		}

		/// <summary>
		/// Both ids go through long.Parse, so a non-numeric argument throws before the drone is
		/// told to search.
		/// </summary>
		[CommandHandlerAttribute]
		private void MakeAstarSearchesSpecific(string from, string to)
		{
			MonoBehaviourSingleton<SeekerDrone>.instance.StartSearchSpecificNodes(long.Parse(from), long.Parse(to));
		}

		/// <summary>
		/// Adds 1000 reputation and then finishes the duty the same way FinishDuty does.
		/// SwitchCurrentDuty uses it to advance one duty at a time.
		/// </summary>
		[CommandHandlerAttribute]
		private void FinishDutyWithAddReputation()
		{
			this.AddReputation(1000);
			GameManager.instance.ForceFinishDuty(ForceFinishType.SOLVE_ALL, false, string.Empty);
		}

		/// <summary>
		/// IGNORE_ALL rather than SOLVE_ALL: the duty ends without crediting the open incidents as
		/// solved.
		/// </summary>
		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void SkipDuty()
		{
			GameManager.instance.ForceFinishDuty(ForceFinishType.IGNORE_ALL, false, string.Empty);
		}

		/// <summary>
		/// Toggles whether the debug object is visible. It sets printActiveStoryModules to true and
		/// prints on every call, whichever way the toggle went.
		/// </summary>
		[CommandHandlerAttribute]
		private void ToggleActiveSMText()
		{
			MonoBehaviourSingleton<DebugStoryModules>.instance.gameObject.SetActive(!MonoBehaviourSingleton<DebugStoryModules>.instance.gameObject.activeSelf);
			Singleton<Config>.instance.devConfig.storyModulesConfig.printActiveStoryModules = true;
			MonoBehaviourSingleton<DebugStoryModules>.instance.PrintActiveSM();
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void GameOver()
		{
			GameManager.instance.ForceFinishDuty(ForceFinishType.SOLVE_ALL, true, string.Empty);
		}

		[CommandHandlerAttribute]
		private void SpeedTheGame()
		{
			TimeController.SetTimeSpeed5();
		}

		/// <summary>
		/// The CoroutineResponse is created only to satisfy the signature; the spawned incident is
		/// not read back here.
		/// </summary>
		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void SpawnIncident([AutocompleteAttribute(typeof(CommandManager), "IncidentAutocomplete")]
		                           string incidentID)
		{
			StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncident(incidentID, new CoroutineResponse<Incident>()));
		}

		/// <summary>
		/// Reads the water incident list straight from StreamingAssets/Incidents and starts one
		/// spawn coroutine for each entry, all in the same frame.
		/// </summary>
		[CommandHandlerAttribute]
		private void SpawnAllWaterIncidents()
		{
			XmlSerializer waterIncidents = com.drarezo.utilities.Serializer.GetVerboseXmlParser(typeof(IncidentTypeList), "water_incidents.xml");
			// The file text is re-encoded as UTF-8 into a MemoryStream for the XmlSerializer. If
			// the file is missing, File.ReadAllText throws before any spawn begins.
			MemoryStream waterIncidentsStream = new MemoryStream(Encoding.UTF8.GetBytes(File.ReadAllText(Application.streamingAssetsPath + "/Incidents/water_incidents.xml")));
			IncidentTypeList waterIncidentsList = waterIncidents.Deserialize(waterIncidentsStream) as IncidentTypeList;
			foreach (IncidentType current in waterIncidentsList.items)
			{
				StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncident(current.id, new CoroutineResponse<Incident>()));
			}
		}

		/// <summary>
		/// Starts twenty spawn coroutines for the same id in the same frame.
		/// </summary>
		[CommandHandlerAttribute]
		private void SpawnIncident20Time([AutocompleteAttribute(typeof(CommandManager), "IncidentAutocomplete")]
		                                 string incidentID)
		{
			for(int i = 0; i < 20; i++)
			{
				StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncident(incidentID, new CoroutineResponse<Incident>()));
			}
		}

		/// <summary>
		/// Split with an empty separator array splits on whitespace, so "ve_a ve_b" unlocks two
		/// vehicles in one call.
		/// </summary>
		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void UnlockVehicle([AutocompleteAttribute(typeof(CommandManager), "VehicleAutocomplete")]
		                           string vehicleId)
		{
			LevelDataHelper.GetLevelData().progressData.UnlockVehicles(vehicleId.Split(new char[0]));
		}

		/// <summary>
		/// Reads statistics from the last dutysToComplete duties and logs, at error level, how many
		/// of the given vehicle were bought.
		/// </summary>
		[CommandHandlerAttribute]
		private void CheckUnitBought([AutocompleteAttribute(typeof(CommandManager), "VehicleAutocomplete")]
		                             string vehicleId, int dutysToComplete)
		{
			Statistics statistics = LevelDataHelper.GetStatsFromLastDuties(dutysToComplete, true);
			UnityEngine.Debug.LogError(statistics.GetBoughtUnitsCount(vehicleId));
		}

		/// <summary>
		/// Unlocks each id from VehicleAutocomplete through the same whitespace split as
		/// UnlockVehicle, one UnlockVehicles call per id.
		/// </summary>
		[CommandHandlerAttribute]
		private void UnlockAllVehicle()
		{
			foreach(string current in VehicleAutocomplete())
			{
				LevelDataHelper.GetLevelData().progressData.UnlockVehicles(current.Split(new char[0]));
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void UnlockAllGears()
		{
			// Unlike UnlockAllVehicle, this passes the whole gear id list in a single call.
			LevelDataHelper.GetLevelData().progressData.UnlockGears(GearAutocomplete());
		}

		[CommandHandlerAttribute]
		private void SpawnRandom10ProcentAllIncident()
		{
			StartCoroutine(SpawnRandom10ProcentAllIncidentHelp());
		}

		/// <summary>
		/// Picks a step i from 1 to 9, since the int Random.Range excludes its maximum, and spawns
		/// every i-th incident id. For example, with i = 3 and 30 ids it spawns the 3rd, 6th and so
		/// on, 10 in all; i = 1 spawns every id. Each spawn waits 0.1 s first. After 500 ids it
		/// logs an error for each further id but keeps going.
		/// </summary>
		private IEnumerator SpawnRandom10ProcentAllIncidentHelp()
		{
			yield return new WaitForSeconds(0.1f);
			int count = 0;
			int i = UnityEngine.Random.Range(1, 10);
			foreach(string incidentID in IncidentAutocomplete())
			{
				count++;
				if(count%i == 0)
				{
					yield return new WaitForSeconds(0.1f);
					StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncident(incidentID, new CoroutineResponse<Incident>()));
				}
				if(count > 500)
				{
					UnityEngine.Debug.LogError("to much");
				}
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void SpawnIncidentAt([AutocompleteAttribute(typeof(CommandManager), "IncidentAutocomplete")]
		                             string incidentID, [AutocompleteAttribute(typeof(CommandManager), "DistrictsAutocomplete")]
		                             string districtName)
		{
			// The district name is passed on as typed; how an unknown name is handled is left to
			// SpawnIncidentAt.
			StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncidentAt(incidentID, districtName));
		}

		[CommandHandlerAttribute]
		private void SpawnIncidentCursor([AutocompleteAttribute(typeof(CommandManager), "IncidentAutocomplete")]
		                                 string incidentID)
		{
			// The id always changes, but the cursor is added to ClickHandlers only once. Calling
			// the command again while the cursor is active just switches which incident the next
			// click adds.
			this.INCIENT_ADDER.incidentID = incidentID;
			if(!GameManager.instance.userInput.ClickHandlers.Contains(this.INCIENT_ADDER))
			{
				UnityEngine.Debug.LogFormat("Click RMB on map to add '{0}' incident, ESC to stop", new object[] {
					incidentID
				});
				GameManager.instance.userInput.ClickHandlers.Add(this.INCIENT_ADDER);
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void FireBurnCursor()
		{
			// Repeated calls do nothing while the burn cursor is already registered; the log text
			// describes its controls.
			if(!GameManager.instance.userInput.ClickHandlers.Contains(this.BURN_CURSOR))
			{
				UnityEngine.Debug.Log("Fire burn cursor - RMB to start, double click for extra fire, ESC to stop");
				GameManager.instance.userInput.ClickHandlers.Add(this.BURN_CURSOR);
			}
		}

		/// <summary>
		/// This and the next three placement commands return silently when DLCInfo.FACILITIES is
		/// false.
		/// </summary>
		[CommandHandlerAttribute]
		private void FacilitiesPoiCreateCursor()
		{
			if(!DLCInfo.FACILITIES)
			{
				return;
			}
			GameManager.instance.FacilitiesManager.StartPlacingPoi(PoiType.FIRE_STATION);
		}

		[CommandHandlerAttribute]
		private void SpawnSpeedCamera()
		{
			if(!DLCInfo.FACILITIES)
			{
				return;
			}
			GameManager.instance.FacilitiesManager.StartPlacingFacilitiesObj(FacilitiesManager.FacilitiesObjectType.SPEED_CAMERA);
		}

		[CommandHandlerAttribute]
		private void SpawnCcTv()
		{
			if(!DLCInfo.FACILITIES)
			{
				return;
			}
			GameManager.instance.FacilitiesManager.StartPlacingFacilitiesObj(FacilitiesManager.FacilitiesObjectType.CCTV);
		}

		[CommandHandlerAttribute]
		private void SpawnDrone()
		{
			if(!DLCInfo.FACILITIES)
			{
				return;
			}
			GameManager.instance.FacilitiesManager.StartPlacingFacilitiesObj(FacilitiesManager.FacilitiesObjectType.DRONE);
		}

		[CommandHandlerAttribute]
		private void CameraSequenceCursor()
		{
			// Adds the camera sequence cursor once. Later calls leave the existing registration in
			// place.
			if(!GameManager.instance.userInput.ClickHandlers.Contains(this.CAM_SEQ))
			{
				UnityEngine.Debug.Log("Camera sequence cursor - RMB to set point, Z/X/C/V to move through sequence");
				GameManager.instance.userInput.ClickHandlers.Add(this.CAM_SEQ);
			}
		}

		/// <summary>
		/// Clears the highlight on every district first, so at most one district stays highlighted.
		/// An unknown name leaves all of them cleared.
		/// </summary>
		[CommandHandlerAttribute]
		private void HighlightDistrict([AutocompleteAttribute(typeof(CommandManager), "DistrictsAutocomplete")]
		                               string districtName)
		{
			foreach(District current in GameManager.instance.CityArea.Districts)
			{
				current.SetHighlightArea(false, true);
			}
			District areaByName = GameManager.instance.CityArea.GetAreaByName(districtName);
			if(areaByName != null)
			{
				areaByName.SetHighlightArea(true, true);
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void SolveAllIncidents()
		{
			GameManager.instance.FinishAllIncidents(ForceFinishType.SOLVE_ALL);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void GiveMeTheMoney()
		{
			// Adds 10,000,000 directly; RemoveMeTheMoney subtracts the same amount through the
			// same call.
			LevelDataHelper.AddMoney(10000000);
		}

		[CommandHandlerAttribute]
		private void TurnOffSteamDeckCode(bool steamDeckStatic)
		{
			// Stores the argument unchanged in the static flag on UserInput.
			UserInput.steamDeckStatic = steamDeckStatic;
		}

		[CommandHandlerAttribute]
		private void TurnOffSteamDeckCodeMoveDistance(float _moveDistance)
		{
			GameCamera.moveDistance = _moveDistance;
		}

		[CommandHandlerAttribute]
		private void GiveMeTheMoneyFromMission()
		{
			// Goes through AddMoneyReward instead of AddMoney, so the 1000 is applied as a mission
			// reward. RemoveMeTheMoneyFromMission passes -1000 the same way.
			LevelDataHelper.AddMoneyReward(1000);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void RemoveMeTheMoney()
		{
			LevelDataHelper.AddMoney(-10000000);
		}

		[CommandHandlerAttribute]
		private void RemoveMeTheMoneyFromMission()
		{
			LevelDataHelper.AddMoneyReward(-1000);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void AddCareerPoints(int amount)
		{
			// Logs the career points as they were before this call adds to them.
			UnityEngine.Debug.Log("LevelDataHelper.GetLevelData().CareerPoints=" + LevelDataHelper.GetLevelData().CareerPoints);
			LevelDataHelper.AddCareerPoints(amount);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void RemoveCareerPoints(int amount)
		{
			LevelDataHelper.RemoveCareerPoints(amount);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void AddReputation(int amount)
		{
			// Tagged with the debug reason. FinishDutyWithAddReputation also reaches this method
			// to add its 1000.
			LevelDataHelper.AddReputation(amount, ReputationInfo.Reason.debug, null);
		}

		[CommandHandlerAttribute]
		private void ToggleGrid()
		{
			// Toggles the grid and then paints every cell translucent cyan (alpha 0.3). The paint
			// is reapplied on every toggle, including the one that hides the grid.
			GameManager.instance.GridsParent.TileDebugGrid.ToggleMapGrid();
			GameManager.instance.GridsParent.TileDebugGrid.Colorize((int i, int j) => new Color(0f, 1f, 1f, 0.3f));
		}

		[CommandHandlerAttribute]
		private void ToggleGridFire()
		{
			StartCoroutine(this.ToggleFireGridCoroutine());
		}

		/// <summary>
		/// Builds the fire debug grid on first use with 16 cells per tile and stores it on
		/// GridsParent, so later toggles reuse it. The work is spread over several frames with
		/// yield return null.
		/// </summary>
		private IEnumerator ToggleFireGridCoroutine()
		{
			if(GameManager.instance.GridsParent.FireTileDebugGrid == null)
			{
				MapGridGenerator fireTileDebugGrid = new MapGridGenerator.Builder().SetCellsPerTile(16).Build();
				fireTileDebugGrid.Init(GameManager.instance.GridsParent.transform, GameManager.instance.cityGameObject, true, true, "tileFireDebug");
				fireTileDebugGrid.EnableSprites();
				GameManager.instance.GridsParent.FireTileDebugGrid = fireTileDebugGrid;
			}
			yield return null;
			GeoTile topLeftTile = GameManager.instance.cityGameObject.topLeftTileDebug;
			yield return null;
			GameManager.instance.GridsParent.FireTileDebugGrid.ToggleMapGrid();
			GameManager.instance.GridsParent.FireTileDebugGrid.Colorize((int i, int j) => new Color(0f, 1f, 1f, 0.3f));
			yield return null;
			// Converts the top-left tile to global cell coordinates. Each label then shows tile ×
			// 16 plus the local cell; for example, tile (10, 4) with cell (3, 5) shows 163 and 69.
			long tx = topLeftTile.tx * 16L;
			long ty = topLeftTile.ty * 16L;
			yield return null;
			GameManager.instance.GridsParent.FireTileDebugGrid.UpdateValuesText((int x, int y) => string.Format("{0}\n{1}", tx + (long) x, ty + (long) y));
			yield return null;
			yield break;
		}

		/// <summary>
		/// Marked unlocked, so it works without cheats. Setting CurrentLocSet does the switch; any
		/// exception it throws is caught and logged as a failed load.
		/// </summary>
		[PublicCommandHandler(unlocked = true)]
		[CommandHandlerAttribute]
		private void ChangeLangTo(string lang)
		{
			string filePath = Application.streamingAssetsPath + CommandManager.languagesPath;
			UnityEngine.Debug.Log("CHANGING LANGUAGE TO " + lang);
			try
			{
				LEManager.CurrentLocSet = lang;
			}
			catch(Exception)
			{
				UnityEngine.Debug.Log("Can't load language file");
			}
		}

		private static IEnumerable<string> IncidentAutocomplete()
		{
			return GameManager.instance.IncidentTypes.GetIncidentTypeIds();
		}

		/// <summary>
		/// Suggests the public field names of ShopTeamMembersAvailability;
		/// ModifyMembersAvailability passes the chosen name on as its type.
		/// </summary>
		private static IEnumerable<string> MembersAutocomplete()
		{
			FieldInfo[] fields = typeof(ShopTeamMembersAvailability).GetFields();
			return fields.Select((FieldInfo f) => f.Name);
		}

		/// <summary>
		/// Also used directly by UnlockAllVehicle, so this list defines what that command unlocks.
		/// </summary>
		private static IEnumerable<string> VehicleAutocomplete()
		{
			List<string> result = new List<string>();
			foreach(VehicleType current in Singleton<GameContent>.instance.GetAllVehicles())
			{
				result.Add(current.Id);
			}
			return result.AsEnumerable<string>();
		}

		/// <summary>
		/// UnlockAllGears hands this list over as a whole.
		/// </summary>
		private static IEnumerable<string> GearAutocomplete()
		{
			List<string> result = new List<string>();
			foreach(GearType current in Singleton<GameContent>.instance.GetAllGears())
			{
				result.Add(current.Id);
			}
			return result.AsEnumerable<string>();
		}

		private static IEnumerable<string> StoryModulesAutocomplete()
		{
			return GameManager.instance.levelData.GetStoryModulesIds();
		}

		private static IEnumerable<string> EventAutocomplete()
		{
			return ScenarioEvent.eventsIds;
		}

		/// <summary>
		/// Suggests display names, which HighlightDistrict, SpawnIncidentAt and SetDistrictColor
		/// look up again by name.
		/// </summary>
		private static IEnumerable<string> DistrictsAutocomplete()
		{
			IEnumerable<District> allDistricts = GameManager.instance.CityArea.GetAllDistricts();
			return allDistricts.Select((District d) => d.DistrictName);
		}

		[CommandHandlerAttribute]
		private void ExtinguishFire(int px, int py)
		{
			// The coordinates are fire grid cell indices, not world positions.
			GameManager.instance.GridsParent.FireGrid.StartExtinguishingCell(new Vector2Int(px, py));
		}

		[CommandHandlerAttribute]
		private void AssignDispatcher([AutocompleteAttribute(typeof(CommandManager), "DispatchersAutocomplete")]
		                              string dispatcherName, [AutocompleteAttribute(typeof(CommandManager), "AreasAutocomplete")]
		                              string areaName)
		{
			// Matches the dispatcher by appearance.FullName; First throws
			// InvalidOperationException when no name matches. The area found by name is passed to
			// AssignToArea without a check.
			GameManager.instance.levelData.dispatchers.Where((Dispatcher d) => d.appearance.FullName == dispatcherName).First<Dispatcher>().AssignToArea(GameManager.instance.CityArea.GetAreaByName(areaName));
		}

		[CommandHandlerAttribute]
		private void RemoveCutsceneScene()
		{
			// Starts an asynchronous unload of the scene SceneLoader holds for cutscenes. The
			// returned operation is not awaited.
			UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(SceneLoader.instance.ScenCutScene.Value);
		}

		[CommandHandlerAttribute]
		private void UnloadUnusedAssets()
		{
			Resources.UnloadUnusedAssets();
		}

		[CommandHandlerAttribute]
		private void MailsSetsendAlwaysMails(bool value)
		{
			Singleton<Config>.instance.devConfig.mailConfig.sendAlwaysMails = value;
		}

		[CommandHandlerAttribute]
		private void SendMail([AutocompleteAttribute(typeof(CommandManager), "MailsAutocomplete")]
		                      string type)
		{
			// Each recognised key builds one mail from the matching Mails factory. An unknown key
			// matches no branch and sends nothing. "wife" is accepted here, though
			// MailsAutocomplete does not offer it.
			LevelData levelData = GameManager.instance.levelData;
			if(type == "welcome")
			{
				LevelDataHelper.AddMail(Mails.Campaign.WelcomeMail(levelData));
			}
			else if(type == "wife")
			{
				LevelDataHelper.AddMail(Mails.Campaign.WifeSchoolVisitMail(levelData));
			}
			else if(type == "joke")
			{
				LevelDataHelper.AddMail(Mails.Joke(levelData));
			}
			else if(type == "beer")
			{
				LevelDataHelper.AddMail(Mails.Beer(levelData));
			}
			else if(type == "beer2")
			{
				LevelDataHelper.AddMail(Mails.BeerRE(levelData));
			}
			else if(type == "fakebomb")
			{
				LevelDataHelper.AddMail(Mails.FakeBomb());
			}
			else if(type == "placeHolder")
			{
				LevelDataHelper.AddMail(Mails.PlaceHolder());
			}
		}

		[CommandHandlerAttribute]
		private void SendMail2(string id)
		{
			// Free-form id with no suggestions; Mails.ForCheat decides what mail the id produces.
			LevelDataHelper.AddMail(Mails.ForCheat(id));
		}

		[CommandHandlerAttribute]
		private void StartTutorial([AutocompleteAttribute(typeof(CommandManager), "TutorialsAutocomplete")]
		                           string id)
		{
			MonoBehaviourSingleton<TutorialManager>.instance.StartTutorialFromConsole(id);
		}

		[CommandHandlerAttribute]
		private void Promote()
		{
			// Does nothing unless both the GameManager singleton and its level data exist.
			if(MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.levelData != null)
			{
				LevelDataHelper.Promote();
			}
		}

		[CommandHandlerAttribute]
		private void AddInjuredMember(int amount)
		{
			// Returns quietly when no level is loaded. Zero or a negative amount adds nobody but
			// still refreshes the injured list below.
			LevelData levelData = LevelDataHelper.GetLevelData();
			if(levelData == null)
			{
				return;
			}
			for(int i = 0; i < amount; i++)
			{
				// Each new member is a fresh Fireman with random hp from 10 to 79; the int Range
				// excludes 80.
				TeamMember teamMember = new Fireman();
				teamMember.InitNew(new PersonDetails.Builder());
				teamMember.hp = UnityEngine.Random.Range(10, 80);
				teamMember.injured = true;
				// The duty number is cast to byte, so values above 255 wrap around; duty 260 is
				// stored as 4.
				teamMember.injuredOnDutyNumber = (byte) LevelDataHelper.GetLevelData().dutyNumber;
				levelData.injuredMembers.Add(teamMember);
				// Records each injury in the statistics and raises an INJURED team member event,
				// as a real injury would.
				levelData.activeStatistics.SumInjuredMember(1);
				levelData.activeStatistics.NotifyTeamMemberEvent(teamMember, TeamMemberEvent.TeamMemberEventType.INJURED);
			}
			// Refreshes the injured list once, after all members are added.
			LevelDataHelper.UpdateInjuredMembersList();
		}

		[CommandHandlerAttribute]
		private void LogPlayerName()
		{
			// Wraps the name in a rich-text color tag so it shows red in the console.
			UnityEngine.Debug.LogFormat("<color=red>{0}</color>", new object[] {
				LevelDataHelper.GetLevelData().player.fullName
			});
		}

		[CommandHandlerAttribute]
		private void ShowCredits()
		{
			MonoBehaviourSingleton<CreditsManager>.instance.ShowCreditsAsNewScene();
		}

		[CommandHandlerAttribute]
		private void EndGame()
		{
			// The flag is on only for the duration of the synchronous FinishDuty call and is reset
			// straight after. It therefore affects only code that reads it during ForceFinishDuty.
			Singleton<Config>.instance.devConfig.game.finishGameAfterDuty = true;
			this.FinishDuty();
			Singleton<Config>.instance.devConfig.game.finishGameAfterDuty = false;
		}

		[CommandHandlerAttribute]
		private void GoToDuty(int number)
		{
			// The number of duties to advance; going to duty 7 from duty 4 gives 3. Zero or a
			// negative result is refused.
			int dutiesForward = number - LevelDataHelper.GetLevelData().dutyNumber;
			if(dutiesForward <= 0)
			{
				UnityEngine.Debug.LogWarning("You can't go back in time");
				return;
			}
			// Runs on SceneLoader instead of this component, so destroying this component does not
			// stop the loop.
			SceneLoader.instance.StartCoroutine(this.SwitchDuties(dutiesForward, number));
		}

		/// <summary>
		/// Loops until the level's duty number equals the target, finishing one duty per pass.
		/// Every pass except the one that lands on the target skips management. For example, from 4
		/// to 7, the passes at duties 4 and 5 skip it and the pass at 6 stops in management.
		/// </summary>
		private IEnumerator SwitchDuties(int number, int dutyToGo)
		{
			while(dutyToGo != LevelDataHelper.GetLevelData().dutyNumber)
			{
				yield return this.SwitchCurrentDuty(dutyToGo != LevelDataHelper.GetLevelData().dutyNumber + 1);
			}
			yield break;
		}

		/// <summary>
		/// Drives the end-of-duty screens with fixed waits. It finishes the duty, waits 4 s, closes
		/// the summary and waits 4 s. If the districts view is open it then presses that view's
		/// start action, waits 4 s, polls every frame until the tips start button is interactable,
		/// presses it and waits 1 s.
		/// </summary>
		private IEnumerator SwitchCurrentDuty(bool skipManagement)
		{
			this.FinishDutyWithAddReputation();
			yield return new WaitForSeconds(4f);
			MonoBehaviourSingleton<DutySummary>.instance.CloseSummary();
			yield return new WaitForSeconds(4f);
			DistrictsViewAddPanel dvap = UnityEngine.Object.FindObjectOfType<DistrictsViewAddPanel>();
			DistrictsViewPanel dvp = UnityEngine.Object.FindObjectOfType<DistrictsViewPanel>();
			if(dvp != null && dvp.IsActive)
			{
				UnityEngine.Debug.LogError("Invoked add panel");
				dvp.InvokeStartActionStartBtn();
				yield return new WaitForSeconds(4f);
				while(!MonoBehaviourSingleton<TipsManager>.instance.IsStartButtonCanvasGroupInteractable)
				{
					UnityEngine.Debug.Log("Waiting for button to show");
					yield return null;
				}
				UnityEngine.Debug.LogError("Start button action");
				SceneLoader.instance.TipsLoader.StartButtonAction();
				yield return new WaitForSeconds(1f);
			}
			// Starts the next duty immediately only when management is skipped; otherwise control
			// stays in the management screen.
			if(skipManagement)
			{
				MonoBehaviourSingleton<ManagementController>.instance.StartDuty();
			}
			yield break;
		}

		[CommandHandlerAttribute]
		private void SetDistrictColor([AutocompleteAttribute(typeof(CommandManager), "DistrictsAutocomplete")]
		                              string districtName, string colorHex)
		{
			District areaByName = GameManager.instance.CityArea.GetAreaByName(districtName);
			if(areaByName != null)
			{
				Color value;
				// Anything TryParseHtmlString rejects clears the colour by passing null. Both
				// "#FF0000" and a named colour such as "red" set it.
				if(ColorUtility.TryParseHtmlString(colorHex, out value))
				{
					areaByName.SetAreaColor(new Color?(value));
				}
				else
				{
					areaByName.SetAreaColor(null);
				}
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void AddRandomSquad([AutocompleteAttribute(typeof(CommandManager), "SquadsAutocomplete")]
		                            string type, int amount = 1)
		{
			// An unrecognised type string leaves ObjectType.NONE and passes it on unchanged.
			ManagementObject.ObjectType objectType = ManagementObject.ObjectType.NONE;
			switch(type)
			{
				case "police":
					objectType = ManagementObject.ObjectType.POLICE;
					break;
				case "fire":
					objectType = ManagementObject.ObjectType.FIRE;
					break;
				case "medical":
					objectType = ManagementObject.ObjectType.MEDICAL;
					break;
				case "army":
					objectType = ManagementObject.ObjectType.ARMY;
					break;
			}
			int addedCount = 0;
			// Zero or a negative amount adds nothing and logs 0.
			for(int i = 0; i < amount; i++)
			{
				Squad squad = null;
				// Army squads are generated with the fixed vehicle id "ve_armyvan" and counted as
				// added without checking the result; other types count only when AddRandomSquad
				// returns a squad.
				if(objectType == ManagementObject.ObjectType.ARMY)
				{
					InitialSquadGenerator initialSquadGenerator = new InitialSquadGenerator();
					Squad squad2 = initialSquadGenerator.GenerateRandom(LevelDataHelper.GetLevelData(), "ve_armyvan", objectType);
					LevelDataHelper.AddSquad(squad2, null);
					addedCount++;
				}
				else
				{
					squad = LevelDataHelper.AddRandomSquad(objectType);
				}
				if(squad != null)
				{
					addedCount++;
				}
			}
			UnityEngine.Debug.LogFormat("Added {0} units", new object[] {
				addedCount
			});
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void AddRandomSquadWithVehicle([AutocompleteAttribute(typeof(CommandManager), "VehicleTypesAutocomplete")]
		                                       string vehType)
		{
			// The squad is added only when the generator returns one for the given vehicle id.
			InitialSquadGenerator initialSquadGenerator = new InitialSquadGenerator();
			Squad squad = initialSquadGenerator.GenerateRandom(LevelDataHelper.GetLevelData(), vehType);
			if(squad != null)
			{
				LevelDataHelper.AddSquad(squad, null);
			}
		}

		private static IEnumerable<string> VehicleTypesAutocomplete()
		{
			List<VehicleType> allVehicles = Singleton<GameContent>.instance.GetAllVehicles();
			return allVehicles.Select((VehicleType v) => v.Id);
		}

		[CommandHandlerAttribute]
		private void SelectedUnitsTellOnRadio([AutocompleteAttribute(typeof(CommandManager), "RadioMassageAutocomplete")]
		                                      string radio_massage)
		{
			// Each selected unit broadcasts the message looked up by id in the radio message
			// library.
			foreach(Unit current in GameManager.instance.selectedUnits)
			{
				current.TellOnRadio(MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.GetMessage(radio_massage), false, null, false);
			}
		}

		[CommandHandlerAttribute]
		private void KillRandomSquad()
		{
			LevelDataHelper.Squads.RandomElement<Squad>().MakeDead();
		}

		[CommandHandlerAttribute]
		private void DealDamageToOnSiteMembers(int amount)
		{
			// Acts only through the first selected unit, so a unit must be selected. If that unit
			// has no onsite scene the command logs an error and returns. The next two commands
			// follow the same rule.
			if(GameManager.instance.selectedUnits[0].atOnsite == null)
			{
				UnityEngine.Debug.LogError("Selected unit, don't have assigned onSite'");
				return;
			}
			GameManager.instance.selectedUnits[0].atOnsite.DealDamageToAllMembersOnSite(amount);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void DealDamageToOnSiteSuspects(int amount)
		{
			if(GameManager.instance.selectedUnits[0].atOnsite == null)
			{
				UnityEngine.Debug.LogError("Selected unit, don't have assigned onSite'");
				return;
			}
			GameManager.instance.selectedUnits[0].atOnsite.DealDamageToAllSuspectOnSite(amount);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void KillAllSuspectsOnSite()
		{
			if(GameManager.instance.selectedUnits[0].atOnsite == null)
			{
				UnityEngine.Debug.LogError("Selected unit, don't have assigned onSite'");
				return;
			}
			GameManager.instance.selectedUnits[0].atOnsite.KillAllSuspectOnSite();
		}

		[PublicCommandHandler(unlocked = true)]
		[CommandHandlerAttribute]
		private void ReportError()
		{
			// Marked unlocked so the report screen can be opened without cheats.
			MonoBehaviourSingleton<ErrorHandler>.instance.ShowReport();
		}

		[CommandHandlerAttribute]
		private void ResetConfig()
		{
			Singleton<Config>.instance.Reset();
		}

		private static IEnumerable<string> CutsceneAutocomplete()
		{
			return new string[]
			{
				"cutscene_walkin",
				"cutscene_walkin_2",
				"cutscene_walkin_short",
				"cutscene_planecrash",
				"cutscene_earthquake",
				"cutscene_blackout",
				"cutscene_dance",
				"cutscene_newyear",
				"cutscene_endgame",
				"cutscene_last"
			};
		}

		private static IEnumerable<string> CurrentIncidentAutocomplete()
		{
			// Suggests incident names, which AddGizmoSphereToScene and MakeOnSiteSuspectsImmortal
			// match with Equals.
			List<Incident> incidentList = MonoBehaviourSingleton<GameManager>.instance.incidentList;
			return incidentList.Select((Incident i) => i.name);
		}

		private static IEnumerable<string> AllSquads()
		{
			List<Unit> unitList = MonoBehaviourSingleton<GameManager>.instance.unitList;
			// Yields one squad name per unit, so RemoveSquad can match by name.
			return unitList.Select((Unit u) => u.Squad.Name);
		}

		private static IEnumerable<string> TutorialsAutocomplete()
		{
			List<GenericTutorial> tutorials = MonoBehaviourSingleton<TutorialManager>.instance.GetTutorials;
			// ToArray copies the ids, so the suggestion list does not change if the tutorial list
			// changes afterwards.
			return tutorials.Select((GenericTutorial x) => x.Id).ToArray<string>();
		}

		private static IEnumerable<string> MailsAutocomplete()
		{
			return new string[]
			{
				"welcome",
				"joke",
				"beer",
				"beer2",
				"fakebomb",
				"placeHolder"
			};
		}

		private static IEnumerable<string> DispatchersAutocomplete()
		{
			List<Dispatcher> dispatchers = MonoBehaviourSingleton<GameManager>.instance.levelData.dispatchers;
			return dispatchers.Select((Dispatcher d) => d.appearance.FullName);
		}

		private static IEnumerable<string> AreasAutocomplete()
		{
			return MonoBehaviourSingleton<GameManager>.instance.CityArea.GetAreasNames();
		}

		private static IEnumerable<string> CallsAutocomplete()
		{
			// Each subfolder under StreamingAssets/Calls counts as a call id, because
			// Path.GetFileName on a folder path returns the last folder name. Folders starting
			// with "c_op_" are dropped, and the keys of CustomCalls.calls are appended.
			IEnumerable<string> directoryCalls = Directory.GetDirectories(Application.streamingAssetsPath + "/Calls").Select(new Func<string, string>(System.IO.Path.GetFileName)).Where((string x) => x != null && !x.StartsWith("c_op_"));
			return directoryCalls.Concat(CustomCalls.calls.Keys);
		}

		private static IEnumerable<string> Calls911Autocomplete()
		{
			// Same folder scan as CallsAutocomplete but over Calls_911, with nothing appended.
			IEnumerable<string> directoryCalls = Directory.GetDirectories(Application.streamingAssetsPath + "/Calls_911").Select(new Func<string, string>(System.IO.Path.GetFileName)).Where((string x) => x != null && !x.StartsWith("c_op_"));
			return directoryCalls;
		}

		private static IEnumerable<string> SquadsAutocomplete()
		{
			// These four strings are exactly the ones AddRandomSquad's switch maps to squad types.
			return new string[]
			{
				"police",
				"fire",
				"medical",
				"army"
			};
		}

		private static IEnumerable<string> RadioMassageAutocomplete()
		{
			List<RadioMessage> messages = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.radioMessageLibrary.radioMessages;
			return messages.Select((RadioMessage m) => m.id);
		}

		/// <summary>
		/// Marked unlocked so saving works without cheats.
		/// </summary>
		[PublicCommandHandler(unlocked = true)]
		[CommandHandlerAttribute]
		private void SaveGame(string fileName)
		{
			GameSaves.Save(fileName, false, null);
		}

		/// <summary>
		/// Modes for ODAllNewGameObjectSearcher: record a snapshot, clear it, or list what appeared
		/// since the snapshot, optionally filtered.
		/// </summary>
		private enum HelpEnum
		{
			remberAllGameObject,
			clearAllGameObject,
			ShowgameObjectNew,
			ShowgameObjectNewWithOutOption1,
			ShowgameObjectNewOption2
		}

		[CommandHandlerAttribute]
		private void SaveGameOnSlot(int slot)
		{
			GameSaves.Save(GameSaves.GetSaveFileFromSlot(slot), false, null);
		}

		[CommandHandlerAttribute]
		private void SpawnAndSolve([AutocompleteAttribute(typeof(CommandManager), "IncidentAutocomplete")]
		                           string incidentID)
		{
			// Uses the shared IncidentSolver instance with a single police car.
			StartCoroutine(IncidentSolver.instance.SpawnAndSolve(incidentID, new string[]
			{
				"ve_polcar"
			}));
		}

		[CommandHandlerAttribute]
		private void TestSpawnAndSolve([AutocompleteAttribute(typeof(CommandManager), "IncidentAutocomplete")]
		                               string incidentID)
		{
			// Fills every district's POIs for testing, makes sure GameManager carries an
			// IncidentSolver and presses the speed-4 button. It then queues one scenario with
			// three each of police cars, medical vans and fire trucks. RunSpawn and running are
			// set last, after the scenario list is in place.
			foreach(District current in GameManager.instance.CityArea.Districts)
			{
				current.FillAllPoisForTest();
			}
			if(GameManager.instance.gameObject.GetComponent<IncidentSolver>() == null)
			{
				GameManager.instance.gameObject.AddComponent<IncidentSolver>();
			}
			IncidentSolver incidentSolver = GameManager.instance.gameObject.GetComponent<IncidentSolver>();
			GameManager.instance.InGameUI.speed4Button.onClick.Invoke();
			incidentSolver.SetTest(new List<IncidentSolverScenario>
			{
				new IncidentSolverScenario
				{
					incidentId = incidentID,
					squads = new string[]
					{
						"ve_polcar",
						"ve_polcar",
						"ve_polcar",
						"ve_medvan",
						"ve_medvan",
						"ve_medvan",
						"ve_firetruck",
						"ve_firetruck",
						"ve_firetruck"
					}
				}
			});
			incidentSolver.RunSpawn = true;
			incidentSolver.running = true;
		}

		[CommandHandlerAttribute]
		private void SpawnAndSolveVehicles([AutocompleteAttribute(typeof(CommandManager), "IncidentAutocomplete")]
		                                   string incidentID, string vehicles)
		{
			// Vehicle ids are separated by semicolons, as in "ve_polcar;ve_medvan".
			StartCoroutine(IncidentSolver.instance.SpawnAndSolve(incidentID, vehicles.Split(new char[]
			{
				';'
			})));
		}

		[CommandHandlerAttribute]
		private void SetConfig(string path, string value)
		{
			OperatorExpressions opExpressions = new OperatorExpressions();
			// Builds an assignment expression "path = value" and runs it against Config. For
			// example, path devConfig.incidents.skipSpeed with value 4 runs
			// "devConfig.incidents.skipSpeed = 4". The result is then saved through
			// Save__DeveloperUseOnly.
			opExpressions.Run(Singleton<Config>.instance, string.Format("{0} = {1}", path, value), true);
			Singleton<Config>.instance.Save__DeveloperUseOnly();
		}

		[CommandHandlerAttribute]
		private void ImportCalls(string sheetName)
		{
			// Uses the spreadsheet id from the dev config when it is set, otherwise the built-in
			// calls sheet id.
			string spreadSheetId = GoogleSheetXmlImporter.CALLS_112_SHEET_ID;
			if(!string.IsNullOrEmpty(Singleton<Config>.instance.devConfig.incidents.callsImportSpreadSheetId))
			{
				spreadSheetId = Singleton<Config>.instance.devConfig.incidents.callsImportSpreadSheetId;
			}
			GoogleSheetXmlImporter.Importer importer = new GoogleSheetXmlImporter.Importer(GoogleSheetXmlImporter.CALLS_EXPORT_PATH, spreadSheetId)
			{
				RootElement = GoogleSheetXmlImporter.CALLS_ROOT_ELEMENT,
				NestingElements = GoogleSheetXmlImporter.CALLS_NESTING_ELEMENTS,
				CreateSubfolders = true,
				ExportLocPath = LEManager.LOC_PATH,
				MergeFilePrefix = string.Empty,
				WrapperTag = "data",
				processLocKey = delegate(List<string> v)
				{
					// Inserts "incident" at the front of each localisation key path, so every
					// imported key gets that extra leading segment.
					v.Insert(0, "incident");
				},
				Filter = ((SheetProperties s) => s.title == sheetName)
			};
			importer.DoImportWithNotification();
			// Remembered so that RetestCall reimports this sheet.
			this.retestCallSheet = sheetName;
		}

		[CommandHandlerAttribute]
		private void ImportCalls911(string sheetName)
		{
			// Same as ImportCalls except for the export path. The sheet name is still stored, and
			// RetestCall reimports it through ImportCalls, which uses the 112 export path.
			string spreadSheetId = GoogleSheetXmlImporter.CALLS_112_SHEET_ID;
			if(!string.IsNullOrEmpty(Singleton<Config>.instance.devConfig.incidents.callsImportSpreadSheetId))
			{
				spreadSheetId = Singleton<Config>.instance.devConfig.incidents.callsImportSpreadSheetId;
			}
			GoogleSheetXmlImporter.Importer importer = new GoogleSheetXmlImporter.Importer(GoogleSheetXmlImporter.CALLS_911_EXPORT_PATH, spreadSheetId)
			{
				RootElement = GoogleSheetXmlImporter.CALLS_ROOT_ELEMENT,
				NestingElements = GoogleSheetXmlImporter.CALLS_NESTING_ELEMENTS,
				CreateSubfolders = true,
				ExportLocPath = LEManager.LOC_PATH,
				MergeFilePrefix = string.Empty,
				WrapperTag = "data",
				processLocKey = delegate(List<string> v)
				{
					v.Insert(0, "incident");
				},
				Filter = ((SheetProperties s) => s.title == sheetName)
			};
			importer.DoImportWithNotification();
			this.retestCallSheet = sheetName;
		}

		[CommandHandlerAttribute]
		private void ImportIncidents()
		{
			// Writes into StreamingAssets/Incidents, skips the configured unexported elements and
			// imports only the sheet titled "general".
			GoogleSheetXmlImporter.Importer importer = new GoogleSheetXmlImporter.Importer(Application.streamingAssetsPath + "/Incidents", GoogleSheetXmlImporter.INCIDENTS_SHEET_ID)
			{
				RootElement = GoogleSheetXmlImporter.INCIDENTS_ROOT_ELEMENT,
				NestingElements = GoogleSheetXmlImporter.INCIDENTS_NESTING_ELEMENTS,
				ignoredElements = GoogleSheetXmlImporter.INCIDENTS_NOTEXPORTED_ELEMENTS,
				CreateSubfolders = false,
				ExportLocPath = LEManager.LOC_PATH,
				MergeFilePrefix = string.Empty,
				processLocKey = delegate(List<string> v)
				{
					// Overwrites the first key segment with "incident" instead of inserting it as
					// the call imports do, so the key keeps its length.
					v[0] = "incident";
				},
				Filter = ((SheetProperties s) => s.title == "general")
			};
			importer.DoImportWithNotification();
		}

		[CommandHandlerAttribute]
		private void ActivateStoryModule([AutocompleteAttribute(typeof(CommandManager), "StoryModulesAutocomplete")]
		                                 string smId)
		{
			LevelDataHelper.ActivateStoryModule(smId);
		}

		[CommandHandlerAttribute]
		private void ToggleDragAndDrop()
		{
			// Flips the player setting and saves the player config right away.
			Singleton<Config>.instance.playerConfig.isDragAndDropEnable = !Singleton<Config>.instance.playerConfig.isDragAndDropEnable;
			Singleton<Config>.instance.SavePlayerConfig();
		}

		[CommandHandlerAttribute]
		private void ActivateAllStoryModule()
		{
			// Activates every id the level reports; these are the same ids
			// StoryModulesAutocomplete offers.
			foreach(string current in StoryModulesAutocomplete())
			{
				LevelDataHelper.ActivateStoryModule(current);
			}
		}

		[CommandHandlerAttribute]
		private void LoadRandomDistrict()
		{
			MonoBehaviourSingleton<GameStateManager>.instance.SetState(new LoadRandomDistrictState());
		}

		[CommandHandlerAttribute]
		private void LoadStoryModules()
		{
			// Loads the list from a Resources text asset named "storyModules" and replaces the
			// level's current story module list. The next two commands load from StreamingAssets
			// paths in the config instead.
			TextAsset storyModulesTextAssets = Resources.Load<TextAsset>("storyModules");
			StoryModuleListData storyModuleData = StoryModuleListData.FromXml(storyModulesTextAssets.text, "storyModules");
			LevelDataHelper.GetLevelData().storyModulesList = storyModuleData.storyModules.ToList<StoryModule>();
		}

		[CommandHandlerAttribute]
		private void LoadAlphaStoryModules()
		{
			StoryModuleListData storyModuleData = StoryModuleListData.FromStreamingAssets(Singleton<Config>.instance.devConfig.storyModulesConfig.campaign.StoryModulesPath);
			LevelDataHelper.GetLevelData().storyModulesList = storyModuleData.storyModules.ToList<StoryModule>();
		}

		[CommandHandlerAttribute]
		private void LoadFreegameStoryModules()
		{
			StoryModuleListData storyModuleData = StoryModuleListData.FromStreamingAssets(Singleton<Config>.instance.devConfig.storyModulesConfig.freegame.StoryModulesPath);
			LevelDataHelper.GetLevelData().storyModulesList = storyModuleData.storyModules.ToList<StoryModule>();
		}

		[CommandHandlerAttribute]
		private void RetestCall()
		{
			// Requires a call to have been started first. It then reimports the remembered sheet
			// and starts the remembered call again, so edits to the sheet show up without retyping
			// the id.
			if(this.retestCallId == null)
			{
				UnityEngine.Debug.Log("No call to retest, use StartCall().");
				return;
			}
			UnityEngine.Debug.LogFormat("Retesting call {0} from sheet {1}.", new object[] {
				this.retestCallId,
				this.retestCallSheet
			});
			this.ImportCalls(this.retestCallSheet);
			this.StartCall(this.retestCallId);
		}

		[PublicCommandHandler(unlocked = true)]
		[CommandHandlerAttribute]
		private void Save()
		{
			GameSaves.Save(null, false, null);
		}

		[CommandHandlerAttribute]
		private void ShowCurrentWeatherTags(int time)
		{
			// Logs only the tag keys for the given time, not their float weights.
			foreach(KeyValuePair<IncidentTagType, float> current in LevelDataHelper.GetCurrentWeatherConditions(time))
			{
				UnityEngine.Debug.LogWarning(current.Key);
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void SetWeather(float temperature, float precipitation, float windSpeed)
		{
			// Fills each forecast series with one constant value. Rain becomes snow only strictly
			// below zero, so -2 gives snow and 0 does not. The forecast is then reapplied and the
			// weather time reset to 0; the three commands that follow use the same pattern.
			WeatherForecast weatherData = LevelDataHelper.GetLevelData().weatherData;
			weatherData.temperature.Fill(temperature);
			weatherData.precipitation.Fill(precipitation);
			weatherData.windSpeed.Fill(windSpeed);
			weatherData.changeRainToSnow = (temperature < 0f);
			LevelDataHelper.UpdateWeatherForecast(weatherData);
			LevelDataHelper.UpdateWeatherTime(0);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void SetTemperature(float temperature)
		{
			WeatherForecast weatherData = LevelDataHelper.GetLevelData().weatherData;
			weatherData.temperature.Fill(temperature);
			weatherData.changeRainToSnow = (temperature < 0f);
			LevelDataHelper.UpdateWeatherForecast(weatherData);
			LevelDataHelper.UpdateWeatherTime(0);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void SetPrecipitation(float amount)
		{
			WeatherForecast weatherData = LevelDataHelper.GetLevelData().weatherData;
			// Leaves changeRainToSnow as it was, so the existing temperature still decides rain or
			// snow.
			weatherData.precipitation.Fill(amount);
			LevelDataHelper.UpdateWeatherForecast(weatherData);
			LevelDataHelper.UpdateWeatherTime(0);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void SetWind(float speed, float direction)
		{
			WeatherForecast weatherData = LevelDataHelper.GetLevelData().weatherData;
			weatherData.windSpeed.Fill(speed);
			weatherData.windDir.Fill(direction);
			LevelDataHelper.UpdateWeatherForecast(weatherData);
			LevelDataHelper.UpdateWeatherTime(0);
		}

		[CommandHandlerAttribute]
		private void ReloadConfig()
		{
			Singleton<Config>.instance.Reload();
		}

		[CommandHandlerAttribute]
		private void LoadScene(int idx)
		{
			// Loads by build index through SceneLoader.
			SceneLoader.instance.LoadScene(idx);
		}

		[CommandHandlerAttribute]
		private void StartEvent([AutocompleteAttribute(typeof(CommandManager), "EventAutocomplete")]
		                        string eventId)
		{
			// Finds positions and checks prerequisites first; if the checks fail, nothing runs.
			// The id is removed from InitializedScenarioEvents before RunScenarioEvent is called.
			ScenarioEvent scenarioEvent = ScenarioEvent.GetEventById(eventId, null);
			scenarioEvent.FindPositions();
			if(scenarioEvent.CheckPrerequisites())
			{
				scenarioEvent.StartEvent();
				ScenarioEvent.InitializedScenarioEvents.Remove(eventId);
				scenarioEvent.RunScenarioEvent();
			}
		}

		[CommandHandlerAttribute]
		private void StartEventEventZone(float _x = 10f, float _z = -11f, string howMany = "howmany_50", string citizens = "citizens_50")
		{
			ScenarioEvent scenarioEvent = ScenarioEvent.GetEventById("event_zone", null);
			scenarioEvent.InitParams(new EventParam[]
			{
				new EventParam
				{
					name = "location",
					x = _x,
					y = _z
				},
				new EventParam
				{
					name = "howmany",
					value = howMany
				},
				new EventParam
				{
					name = "citizens",
					value = citizens
				}
			});
			ScenarioEvent.InitializedScenarioEvents.Remove("event_zone");
			scenarioEvent.RunScenarioEvent();
		}

		[CommandHandlerAttribute]
		private void StartPlaneCrashEventTest()
		{
			ScenarioEvent scenarioEvent = ScenarioEvent.GetEventById("event_planecrash", null);
			// Runs with fixed position parameters and no parameter name. The protest command below
			// uses the same pair.
			scenarioEvent.InitParams(new EventParam[]
			{
				new EventParam
				{
					x = 146359f,
					y = 86333f
				}
			});
			ScenarioEvent.InitializedScenarioEvents.Remove("event_planecrash");
			scenarioEvent.RunScenarioEvent();
		}

		[CommandHandlerAttribute]
		private void StartCampaignBigfireEventTest()
		{
			ScenarioEvent scenarioEvent = ScenarioEvent.GetEventById("campaign_bigfire", null);
			// Passes a named "cell" position and the call id "c_sm_areafire" to the event.
			scenarioEvent.InitParams(new EventParam[]
			{
				new EventParam
				{
					name = "cell",
					x = 146408f,
					y = 86355f
				},
				new EventParam
				{
					name = "call",
					value = "c_sm_areafire"
				}
			});
			ScenarioEvent.InitializedScenarioEvents.Remove("campaign_bigfire");
			scenarioEvent.RunScenarioEvent();
		}

		[CommandHandlerAttribute]
		private void StartCampaignProtest()
		{
			ScenarioEvent scenarioEvent = ScenarioEvent.GetEventById("event_protest", null);
			scenarioEvent.InitParams(new EventParam[]
			{
				new EventParam
				{
					x = 146359f,
					y = 86333f
				}
			});
			ScenarioEvent.InitializedScenarioEvents.Remove("event_protest");
			scenarioEvent.RunScenarioEvent();
		}

		[CommandHandlerAttribute]
		private void ShowNotification(string text, string type, float quitTime)
		{
			// Enum.Parse is case-sensitive, so a type name that does not match a NotificationType
			// member throws ArgumentException.
			MonoBehaviourSingleton<Notifications>.instance.Show(text, (NotificationType) Enum.Parse(typeof(NotificationType), type), quitTime);
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void AddExperienceToAllMembers(float value)
		{
			// Adds the same experience to every member of every squad the level holds.
			foreach(Squad current in LevelDataHelper.Squads)
			{
				foreach(TeamMember current2 in current.members)
				{
					current2.AddExperience(value);
				}
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void AddExperienceToSelectedMember(float value)
		{
			LevelDataHelper.SelectedMember.AddExperience(value);
		}

		[CommandHandlerAttribute]
		private void ShowTotalCostAllDistrict()
		{
			// Works only while a DistrictsViewPanel exists in the scene; otherwise it logs an
			// error.
			DistrictsViewPanel districtsViewPanel = UnityEngine.Object.FindObjectOfType<DistrictsViewPanel>();
			if(districtsViewPanel != null)
			{
				UnityEngine.Debug.Log("AllDistrictPrice=" + districtsViewPanel.CalculateAllDistrictPrice());
			}
			else
			{
				UnityEngine.Debug.LogError("need DistrictsViewPanel to work");
			}
		}

		[CommandHandlerAttribute]
		private void SetForceToNewSystemCalculateTimeToNextIncident(bool _value)
		{
			GameManager.instance.IncidentSpawner.SetForceToNewSystemCalculateTimeToNextIncident(_value);
		}

		[CommandHandlerAttribute]
		private void HowMuchIncidentsInSumary()
		{
			IncidentLabelList incidentLabelList = UnityEngine.Object.FindObjectOfType<IncidentLabelList>();
			if(incidentLabelList != null)
			{
				UnityEngine.Debug.Log(incidentLabelList.HowMuchElemnts());
			}
			else
			{
				UnityEngine.Debug.LogError("IncidentLabelList==null");
			}
		}

		[CommandHandlerAttribute]
		private void DebugFieldLevelData(string fieldName)
		{
			LevelData levelData = LevelDataHelper.GetLevelData();
			// GetField without binding flags finds only public instance and static fields, matched
			// by exact name.
			FieldInfo field = levelData.GetType().GetField(fieldName);
			if(field != null)
			{
				UnityEngine.Debug.Log(field.GetValue(levelData).ToString());
			}
			else
			{
				UnityEngine.Debug.LogError("field not exists");
			}
		}

		[CommandHandlerAttribute]
		private void DebugSetFieldLevelDataInt(string fieldName, int value)
		{
			LevelData levelData = LevelDataHelper.GetLevelData();
			FieldInfo field = levelData.GetType().GetField(fieldName);
			// Writes only int fields, logging the value before and after. Other field types, and
			// names that match nothing, log an error and change nothing.
			if(field != null && field.FieldType == typeof(int))
			{
				UnityEngine.Debug.Log("Before =" + field.GetValue(levelData).ToString());
				field.SetValue(levelData, value);
				UnityEngine.Debug.Log("After =" + field.GetValue(levelData).ToString());
			}
			else if(field != null && field.FieldType != typeof(int))
			{
				UnityEngine.Debug.LogError("field is not int");
			}
			else
			{
				UnityEngine.Debug.LogError("field not exists");
			}
		}

		[CommandHandlerAttribute]
		private void ThrowError()
		{
			throw new Exception("Your wish is my command");
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void MissionSuccess([AutocompleteAttribute(typeof(CommandManager), "ObjectiveAutocomplete")]
		                            string objId)
		{
			LevelDataHelper.FinishMission(objId);
		}

		private static IEnumerable<string> ObjectiveAutocomplete()
		{
			List<GenericObjective> objectives = MonoBehaviourSingleton<GameManager>.instance.levelData.allObjectives;
			return objectives.Select((GenericObjective o) => o.Id);
		}

		[CommandHandlerAttribute]
		private void AddGizmoSphereToScene([AutocompleteAttribute(typeof(CommandManager), "CurrentIncidentAutocomplete")]
		                                   string incidentId, float radius)
		{
			// Prefers the incident's scene whose onMove is true and falls back to the first scene,
			// then attaches a GizmoSphere with the given radius there.
			Incident incident = MonoBehaviourSingleton<GameManager>.instance.incidentList.FirstOrDefault((Incident i) => i.name.Equals(incidentId));
			Scene scene = incident.scenes.FirstOrDefault((Scene s) => s.onMove == true);
			if(scene == null)
			{
				scene = incident.scenes[0];
			}
			GizmoSphere gizmoSphere = scene.gameObject.AddComponent<GizmoSphere>();
			gizmoSphere.Radius = radius;
		}

		[CommandHandlerAttribute]
		private void MakeOnSiteSuspectsImmortal([AutocompleteAttribute(typeof(CommandManager), "CurrentIncidentAutocomplete")]
		                                        string incidentId)
		{
			Incident incident = MonoBehaviourSingleton<GameManager>.instance.incidentList.FirstOrDefault((Incident i) => i.name.Equals(incidentId));
			// Makes every suspect in every scene of the matched incident immortal.
			foreach(Scene current in incident.scenes)
			{
				foreach(SuspectObject current2 in OnsiteLogic.GetSuspects(current.Onsite))
				{
					current2.SetImmortal();
				}
			}
		}

		[CommandHandlerAttribute]
		private void RemoveSquad([AutocompleteAttribute(typeof(CommandManager), "AllSquads")]
		                         string squadName)
		{
			// Removes only the first unit whose squad name matches, then returns. No match logs a
			// message.
			foreach(Unit current in MonoBehaviourSingleton<GameManager>.instance.unitList)
			{
				if(current.Squad.Name == squadName)
				{
					LevelDataHelper.RemoveSquad(current.Squad, true);
					return;
				}
			}
			UnityEngine.Debug.Log("Cant find squad with name: " + squadName);
		}

		[CommandHandlerAttribute]
		private void LEManagerToggleShowKey()
		{
			// The LEM commands below flip or set static debug fields on LEManager; LEMNameKeyReset
			// clears both highlight fields.
			LEManager.debugShowKey = !LEManager.debugShowKey;
		}

		[CommandHandlerAttribute]
		private void LEMToggleShowShortKey()
		{
			LEManager.debugShowShortKey = !LEManager.debugShowShortKey;
		}

		[CommandHandlerAttribute]
		private void LEMSetTranslateRed()
		{
			LEManager.debugTextRed = !LEManager.debugTextRed;
		}

		[CommandHandlerAttribute]
		private void LEMNameToYellow(string key)
		{
			LEManager.nameToYelow = key;
		}

		[CommandHandlerAttribute]
		private void LEMKeyToYellow(string name)
		{
			LEManager.keyToYelow = name;
		}

		[CommandHandlerAttribute]
		private void LEMNameKeyReset()
		{
			LEManager.keyToYelow = null;
			LEManager.nameToYelow = null;
		}

		[CommandHandlerAttribute]
		private void LEMStaticTranslateGrean()
		{
			// Recolours every active StaticTranslateText green. The two commands that follow
			// colour only matches: cyan by key, magenta by displayed text.
			StaticTranslateText[] array = UnityEngine.Object.FindObjectsOfType<StaticTranslateText>();
			for(int i = 0; i < array.Length; i++)
			{
				StaticTranslateText staticTranslateText = array[i];
				staticTranslateText.translateText.color = Color.green;
			}
		}

		[CommandHandlerAttribute]
		private void LEMStaticTranslateFindByKey(string key)
		{
			StaticTranslateText[] array = UnityEngine.Object.FindObjectsOfType<StaticTranslateText>();
			for(int i = 0; i < array.Length; i++)
			{
				StaticTranslateText staticTranslateText = array[i];
				if(staticTranslateText.key == key)
				{
					staticTranslateText.translateText.color = Color.cyan;
				}
			}
		}

		[CommandHandlerAttribute]
		private void LEMTranslateFindByName(string name)
		{
			StaticTranslateText[] array = UnityEngine.Object.FindObjectsOfType<StaticTranslateText>();
			for(int i = 0; i < array.Length; i++)
			{
				StaticTranslateText staticTranslateText = array[i];
				if(staticTranslateText.translateText.text == name)
				{
					staticTranslateText.translateText.color = Color.magenta;
				}
			}
		}

		[CommandHandlerAttribute]
		private void LEMRefresh()
		{
			LEManager.LanguageChanged();
		}

		[CommandHandlerAttribute]
		private void LEMGetKey(string key)
		{
			UnityEngine.Debug.Log("LEManager.Get(" + key + ")=" + LEManager.Get(key));
		}

		[CommandHandlerAttribute]
		private void ODCountLoadedClip()
		{
			UnityEngine.Debug.Log("CountLoadedClip" + ResourcesLoader.CountLoadedClip());
			UnityEngine.Debug.Log("CountLoadedClipsOnEndDuty" + ResourcesLoader.CountLoadedClipsOnEndDuty());
		}

		[CommandHandlerAttribute]
		private void ODClearNoCacheClip()
		{
			ResourcesLoader.ClearNoCacheClip();
		}

		[CommandHandlerAttribute]
		private void ODGCCollect()
		{
			// Forces a full managed garbage collection on demand.
			System.GC.Collect();
		}

		[CommandHandlerAttribute]
		private void ODAllNewGameObjectSearcher(CommandManager.HelpEnum helpEnum)
		{
			// Record a snapshot first, then use a Show option later to list objects created since.
			// The record option appends without clearing, so run clearAllGameObject first to start
			// fresh. FindObjectsOfType skips inactive objects, so objects that were inactive at
			// either time are missed. List.Contains is linear, so the diff costs snapshot size
			// times current object count.
			if(helpEnum == CommandManager.HelpEnum.remberAllGameObject)
			{
				Transform[] objectsOfTypeTransform = UnityEngine.Object.FindObjectsOfType<Transform>();
				for(int i = 0; i < objectsOfTypeTransform.Length; i++)
				{
					Transform transform = objectsOfTypeTransform[i];
					this.ODAllNewGameObjectSearcherHelpList.Add(transform.gameObject);
				}
			}
			else if(helpEnum == CommandManager.HelpEnum.clearAllGameObject)
			{
				this.ODAllNewGameObjectSearcherHelpList.Clear();
			}
			else if(helpEnum == CommandManager.HelpEnum.ShowgameObjectNew)
			{
				UnityEngine.Debug.LogError("helpEnum == HelpEnum.ShowgameObjectNew");
				Transform[] array = UnityEngine.Object.FindObjectsOfType<Transform>();
				int newCount = 0;
				for(int j = 0; j < array.Length; j++)
				{
					Transform transform2 = array[j];
					if(!this.ODAllNewGameObjectSearcherHelpList.Contains(transform2.gameObject))
					{
						newCount++;
						UnityEngine.Debug.LogError("newObjectdetected=" + transform2.gameObject.name, transform2.gameObject);
					}
				}
				UnityEngine.Debug.LogError("!!!!!newObjectdetected count=" + newCount);
			}
			else if(helpEnum == CommandManager.HelpEnum.ShowgameObjectNewWithOutOption1)
			{
				UnityEngine.Debug.LogError("helpEnum == HelpEnum.ShowgameObjectNewWithOutOption1");
				Transform[] objectsOfTypeTransform2 = UnityEngine.Object.FindObjectsOfType<Transform>();
				int newCount = 0;
				for(int k = 0; k < objectsOfTypeTransform2.Length; k++)
				{
					Transform transform3 = objectsOfTypeTransform2[k];
					if(!this.ODAllNewGameObjectSearcherHelpList.Contains(transform3.gameObject))
					{
						// Walks up at most 30 ancestors and suppresses objects that have an
						// ancestor named "PrefabsDatabase". The object's own name is not checked.
						bool shouldReport = true;
						Transform transform4 = transform3;
						for(int l = 0; l < 30; l++)
						{
							if(transform4.parent != null)
							{
								transform4 = transform4.parent;
								if(transform4.gameObject.name == "PrefabsDatabase")
								{
									shouldReport = false;
									break;
								}
							}
							else
							{
								break;
							}
						}
						if(shouldReport)
						{
							newCount++;
							UnityEngine.Debug.LogError("newObjectdetected=" + transform3.gameObject.name, transform3.gameObject);
						}
					}
				}
				UnityEngine.Debug.LogError("!!!!!newObjectdetected count=" + newCount);
			}
			else if(helpEnum == CommandManager.HelpEnum.ShowgameObjectNewOption2)
			{
				UnityEngine.Debug.LogError("helpEnum == HelpEnum.ShowgameObjectNewWithOutOption2");
				Transform[] objectsOfTypeTransform3 = UnityEngine.Object.FindObjectsOfType<Transform>();
				int newCount = 0;
				for(int m = 0; m < objectsOfTypeTransform3.Length; m++)
				{
					Transform transform5 = objectsOfTypeTransform3[m];
					if(!this.ODAllNewGameObjectSearcherHelpList.Contains(transform5.gameObject))
					{
						// Checks the object itself and then each ancestor, skipping when the name
						// is "PrefabsDatabase" or an ignored type is present. A transform is
						// tested only while it still has a parent, so the topmost ancestor of each
						// chain is never tested.
						bool shouldReport = true;
						Transform transform6 = transform5;
						for(int n = 0; n < 30; n++)
						{
							if(transform6.parent != null)
							{
								if(transform6.gameObject.name == "PrefabsDatabase")
								{
									shouldReport = false;
									break;
								}
								for(int typeIndex = 0; typeIndex < this.ODAllNewGameObjectSearcherListTypeToIgnore.Count; typeIndex++)
								{
									Type systemTypeInstance = this.ODAllNewGameObjectSearcherListTypeToIgnore[typeIndex].GetType();
									Component component = transform6.gameObject.GetComponent(systemTypeInstance);
									if(component != null)
									{
										shouldReport = false;
										break;
									}
								}
								if(!shouldReport)
								{
									break;
								}
								transform6 = transform6.parent;
							}
							else
							{
								break;
							}
						}
						if(shouldReport)
						{
							newCount++;
							UnityEngine.Debug.LogError("newObjectdetected=" + transform5.gameObject.name, transform5.gameObject);
						}
					}
				}
				UnityEngine.Debug.LogError("!!!!!newObjectdetected count=" + newCount);
			}
		}

		[CommandHandlerAttribute]
		private void AddNeighbersCheat(int addDistrict)
		{
			DistrictsViewPanel districtsViewPanel = UnityEngine.Object.FindObjectOfType<DistrictsViewPanel>();
			// Needs a DistrictsViewPanel in the scene.
			districtsViewPanel.AddNeighbersCheat(addDistrict);
		}

		[CommandHandlerAttribute]
		private void ODIncidentListTagOptymaliz()
		{
			// Disables every VerticalLayoutGroup and ContentSizeFitter on each tag and its
			// children. GetComponentsInChildren includes the tag's own object, so the layout stays
			// frozen as it is.
			IncidentListTag[] objectsOfTypeIncidentListTag = UnityEngine.Object.FindObjectsOfType<IncidentListTag>();
			for(int i = 0; i < objectsOfTypeIncidentListTag.Length; i++)
			{
				IncidentListTag incidentListTag = objectsOfTypeIncidentListTag[i];
				VerticalLayoutGroup componentVerticalLayoutGroup = incidentListTag.GetComponent<VerticalLayoutGroup>();
				componentVerticalLayoutGroup.enabled = false;
				ContentSizeFitter componentContentSizeFitter = incidentListTag.GetComponent<ContentSizeFitter>();
				componentContentSizeFitter.enabled = false;
				VerticalLayoutGroup[] componentsInChildrenVerticalLayoutGroup = incidentListTag.GetComponentsInChildren<VerticalLayoutGroup>();
				VerticalLayoutGroup[] array = componentsInChildrenVerticalLayoutGroup;
				for(int j = 0; j < array.Length; j++)
				{
					VerticalLayoutGroup verticalLayoutGroup = array[j];
					verticalLayoutGroup.enabled = false;
				}
				ContentSizeFitter[] componentsInChildrenContentSizeFitter = incidentListTag.GetComponentsInChildren<ContentSizeFitter>();
				ContentSizeFitter[] array2 = componentsInChildrenContentSizeFitter;
				for(int k = 0; k < array2.Length; k++)
				{
					ContentSizeFitter contentSizeFitter = array2[k];
					contentSizeFitter.enabled = false;
				}
			}
		}

		[CommandHandlerAttribute]
		private void ODShowToolTipIdDistrictId()
		{
			DistrictDataTag.forCheatShowIDDistrict = true;
		}

		[CommandHandlerAttribute]
		private void ODShowCountChldren(string name)
		{
			// GameObject.Find matches only active objects by name; nothing is logged when none is
			// found.
			GameObject gameObject = GameObject.Find(name);
			if(gameObject != null)
			{
				UnityEngine.Debug.Log("go.transform.childCount=" + gameObject.transform.childCount);
			}
		}

		[CommandHandlerAttribute]
		private void ODAddCanvasToUnitListInfo()
		{
			// Adds a Canvas component to every active UnitListInfo object.
			UnitListInfo[] objectsOfTypeUnitListInfo = UnityEngine.Object.FindObjectsOfType<UnitListInfo>();
			for(int i = 0; i < objectsOfTypeUnitListInfo.Length; i++)
			{
				UnitListInfo unitListInfo = objectsOfTypeUnitListInfo[i];
				Canvas canvas = unitListInfo.gameObject.AddComponent<Canvas>();
			}
		}

		[CommandHandlerAttribute]
		private void ODListViewStopUpdate()
		{
			CommandManager.debugStopUpdateList = true;
		}

		[CommandHandlerAttribute]
		private void AddDispatchersToAllDistrict()
		{
			// Creates one random dispatcher for each District found, registers its controller with
			// the dispatchers manager and assigns it to that district.
			District[] objectsOfTypeDistrict = UnityEngine.Object.FindObjectsOfType<District>();
			District[] array = objectsOfTypeDistrict;
			for(int i = 0; i < array.Length; i++)
			{
				District district = array[i];
				Dispatcher dispatcher = null;
				dispatcher = Dispatcher.RandomDispatcher();
				MonoBehaviourSingleton<GameManager>.instance.DispatchersManager.AddDispatcher(dispatcher.DispatcherController);
				dispatcher.AssignToArea(district);
			}
		}

		[CommandHandlerAttribute]
		private void ODRemoveBeautify()
		{
			// Destroys the Beautify components themselves; their GameObjects stay.
			Beautify[] objectsBeautify = UnityEngine.Object.FindObjectsOfType<Beautify>();
			Beautify[] array = objectsBeautify;
			for(int i = 0; i < array.Length; i++)
			{
				Beautify beautify = array[i];
				UnityEngine.Object.Destroy(beautify);
			}
		}

		[CommandHandlerAttribute]
		private void ODChangeMpbTransfrom(float epsilon)
		{
			MpbTransform.epsilonStopSetMaterial = epsilon;
		}

		[CommandHandlerAttribute]
		private void ODPoiTypeCountCityArea(PoiType poiType)
		{
			// Sums the number of entries for the given POI type across all CityArea spawn point
			// maps. Areas without the type are skipped.
			CityArea[] objectsOfTypeCityArea = UnityEngine.Object.FindObjectsOfType<CityArea>();
			int count = 0;
			for(int i = 0; i < objectsOfTypeCityArea.Length; i++)
			{
				CityArea cityArea = objectsOfTypeCityArea[i];
				if(cityArea.SpawnPoints.TypeToArrayMap.ContainsKey(poiType))
				{
					count += cityArea.SpawnPoints.TypeToArrayMap[poiType].Length;
				}
			}
			UnityEngine.Debug.Log(string.Concat(new object[]
			{
				"poiType=",
				poiType,
				"count=",
				count.ToString()
			}));
		}

		[CommandHandlerAttribute]
		private void ODPoiTypeCountDistrict(PoiType poiType)
		{
			District[] objectsOfTypeDistrict = UnityEngine.Object.FindObjectsOfType<District>();
			int count = 0;
			for(int i = 0; i < objectsOfTypeDistrict.Length; i++)
			{
				District district = objectsOfTypeDistrict[i];
				if(district.POI.TypeToArrayMap.ContainsKey(poiType))
				{
					count += district.POI.TypeToArrayMap[poiType].Length;
				}
			}
			UnityEngine.Debug.Log(string.Concat(new object[]
			{
				"poiType=",
				poiType,
				"count=",
				count.ToString()
			}));
		}

		[CommandHandlerAttribute]
		private void ODPoiTypeTest(int countTimeSearch)
		{
			// Times countTimeSearch passes over all districts with the nearest-address lookup from
			// the origin. The logged count is passes × districts, for example 100 × 12 = 1200.
			DateTime dt = DateTime.Now;
			District[] objectsOfTypeDistrict = UnityEngine.Object.FindObjectsOfType<District>();
			for(int i = 0; i < countTimeSearch; i++)
			{
				for(int j = 0; j < objectsOfTypeDistrict.Length; j++)
				{
					District district = objectsOfTypeDistrict[j];
					district.POI.GetNearestAddress1(Vector3.zero);
				}
			}
			double ms = (DateTime.Now - dt).TotalMilliseconds;
			UnityEngine.Debug.Log("count=" + (countTimeSearch*objectsOfTypeDistrict.Length).ToString() + "time TotalMilliseconds=" + ms);
		}

		[CommandHandlerAttribute]
		private void ODPoiTypeFastTest(int countTimeSearch)
		{
			// Uses a Stopwatch for timing. The random index is drawn from 0 up to the number of
			// districts and used on each district's road POI array, so every district needs more
			// road POIs than there are districts.
			System.Diagnostics.Stopwatch dt = System.Diagnostics.Stopwatch.StartNew();
			District[] objectsOfTypeDistrict = UnityEngine.Object.FindObjectsOfType<District>();
			for(int i = 0; i < countTimeSearch; i++)
			{
				for(int j = 0; j < objectsOfTypeDistrict.Length; j++)
				{
					District district = objectsOfTypeDistrict[j];
					IObjectOnMap[] pois = district.POI.GetPoisOfType(PoiType.ROAD);
					int ri = UnityEngine.Random.Range(0, objectsOfTypeDistrict.Length);
					district.POI.GetNearestAddress1Fast(pois[ri].GetPoint());
				}
			}
			dt.Stop();
			double ms = dt.Elapsed.TotalMilliseconds;
			UnityEngine.Debug.Log("count=" + (countTimeSearch*objectsOfTypeDistrict.Length).ToString() + "time TotalMilliseconds=" + ms);
		}

		[CommandHandlerAttribute]
		private void ODPoiType(Vector3 point)
		{
			District[] objectsOfTypeDistrict = UnityEngine.Object.FindObjectsOfType<District>();
			for(int i = 0; i < objectsOfTypeDistrict.Length; i++)
			{
				District district = objectsOfTypeDistrict[i];
				// Runs the fast lookup and, where it finds an address, the fast and old lookups
				// again. The results stay in locals and are not logged.
				string address1Fast = district.POI.GetNearestAddress1Fast(point);
				if(!string.IsNullOrEmpty(address1Fast))
				{
					address1Fast = district.POI.GetNearestAddress1Fast(point);
					string address1OldSystem = district.POI.GetNearestAddress1(point);
				}
			}
		}

		[CommandHandlerAttribute]
		private void ODGetPOIFromAddres(string addres)
		{
			District[] objectsOfTypeDistrict = UnityEngine.Object.FindObjectsOfType<District>();
			for(int i = 0; i < objectsOfTypeDistrict.Length; i++)
			{
				District district = objectsOfTypeDistrict[i];
				// Indexes the map without ContainsKey, so every district needs both ROAD and
				// BUILDING entries or KeyNotFoundException is thrown.
				IObjectOnMap[] typeToArrayMapRoad = district.POI.TypeToArrayMap[PoiType.ROAD];
				IObjectOnMap[] array = typeToArrayMapRoad;
				for(int j = 0; j < array.Length; j++)
				{
					IObjectOnMap iObjectOnMap = array[j];
					if(iObjectOnMap.GetAddress() == addres)
					{
						UnityEngine.Debug.Log("PoiType.ROAD item.GetPoint()=" + iObjectOnMap.GetPoint());
					}
				}
				IObjectOnMap[] typeToArrayMapOOB = district.POI.TypeToArrayMap[PoiType.BUILDING];
				IObjectOnMap[] array2 = typeToArrayMapOOB;
				for(int k = 0; k < array2.Length; k++)
				{
					IObjectOnMap iObjectOnMap2 = array2[k];
					if(iObjectOnMap2.GetAddress() == addres)
					{
						UnityEngine.Debug.Log("PoiType.BUILDING item.GetPoint()=" + iObjectOnMap2.GetPoint());
					}
				}
			}
		}

		[CommandHandlerAttribute]
		public void ODGetPOIDistanceFromAddres(string addres1, string addres2)
		{
			District[] objectsOfTypeDistrict = UnityEngine.Object.FindObjectsOfType<District>();
			// Each address keeps the last match found; an address that matches nothing stays at
			// Vector3.zero, so the distance is then measured from the origin. The same ROAD and
			// BUILDING entries are required as in ODGetPOIFromAddres.
			Vector3 point1 = Vector3.zero;
			Vector3 point2 = Vector3.zero;
			for(int i = 0; i < objectsOfTypeDistrict.Length; i++)
			{
				District district = objectsOfTypeDistrict[i];
				IObjectOnMap[] typeToArrayMapRoad = district.POI.TypeToArrayMap[PoiType.ROAD];
				IObjectOnMap[] array = typeToArrayMapRoad;
				for(int j = 0; j < array.Length; j++)
				{
					IObjectOnMap iObjectOnMap = array[j];
					if(iObjectOnMap.GetAddress() == addres1)
					{
						point1 = iObjectOnMap.GetPoint();
					}
				}
				IObjectOnMap[] typeToArrayMapOOB = district.POI.TypeToArrayMap[PoiType.BUILDING];
				IObjectOnMap[] array2 = typeToArrayMapOOB;
				for(int k = 0; k < array2.Length; k++)
				{
					IObjectOnMap iObjectOnMap2 = array2[k];
					if(iObjectOnMap2.GetAddress() == addres1)
					{
						point1 = iObjectOnMap2.GetPoint();
					}
				}
				typeToArrayMapRoad = district.POI.TypeToArrayMap[PoiType.ROAD];
				IObjectOnMap[] array3 = typeToArrayMapRoad;
				for(int l = 0; l < array3.Length; l++)
				{
					IObjectOnMap iObjectOnMap3 = array3[l];
					if(iObjectOnMap3.GetAddress() == addres2)
					{
						point2 = iObjectOnMap3.GetPoint();
					}
				}
				typeToArrayMapOOB = district.POI.TypeToArrayMap[PoiType.BUILDING];
				IObjectOnMap[] array4 = typeToArrayMapOOB;
				for(int m = 0; m < array4.Length; m++)
				{
					IObjectOnMap iObjectOnMap4 = array4[m];
					if(iObjectOnMap4.GetAddress() == addres2)
					{
						point2 = iObjectOnMap4.GetPoint();
					}
				}
			}
			UnityEngine.Debug.LogError(string.Concat(new string[]
			{
				"Distance=",
				Vector3.Distance(point1, point2).ToString(),
				"    p1=",
				point1.ToString(),
				"    p2=",
				point2.ToString(),
				"  addres1=",
				addres1,
				"  addres2=",
				addres2
			}));
		}

		[CommandHandlerAttribute]
		public void ODASChangeEpsilonOnePointWas(float epsilonValue)
		{
			AstarPath.epsilonOnePointWas = epsilonValue;
		}

		[CommandHandlerAttribute]
		public void ODASChangeDebugHowNearonePointWas3(float debugHowNearonePointWas3Value)
		{
			AstarPath.debugHowNearonePointWas3 = debugHowNearonePointWas3Value;
		}

		/// <summary>
		/// Sets the same static as ODASChangeDebugHowNearonePointWas3.
		/// </summary>
		[CommandHandlerAttribute]
		public void ODASCalculateOnePointWas3(float debugHowNearonePointWas3Value)
		{
			AstarPath.debugHowNearonePointWas3 = debugHowNearonePointWas3Value;
		}

		[CommandHandlerAttribute]
		public void ODASChangeDebugHowNearonePointWas4Precent(int debugHowNearonePointWas4PrecentValue)
		{
			AstarPath.debugHowNearonePointWas4Precent = debugHowNearonePointWas4PrecentValue;
		}

		[CommandHandlerAttribute]
		public void ODASShowLogsBaseDebugLog()
		{
			AstarPath.BaseDebugLog();
		}

		[CommandHandlerAttribute]
		public void ODASShowLogsCalculateOnePointWas3()
		{
			AstarPath.CalculateOnePointWas3();
		}

		[CommandHandlerAttribute]
		public void ODGetNavNodesCount()
		{
			AstarPath active = AstarPath.active;
			RoadGraph roadGraph = (RoadGraph) active.graphs[0];
			// Logs the number of road graph connections, not nodes.
			int connectionsCount = roadGraph.GetNavConnections().Length;
			UnityEngine.Debug.LogError("rg.GetNavConnections().Length=" + connectionsCount);
		}

		[CommandHandlerAttribute]
		public void ODGetNavNodesCost()
		{
			AstarPath active = AstarPath.active;
			RoadGraph roadGraph = (RoadGraph) active.graphs[0];
			// Counts connections with cost 0, connections with cost 1, and connections whose
			// straight-line length is shorter than their cost; for example, length 3.2 with cost 5
			// is counted in cost2.
			int cost0 = 0;
			int cost1 = 0;
			int cost2 = 0;
			for(int i = 0; i < roadGraph.GetNavConnections().Length; i++)
			{
				if(roadGraph.GetNavConnections()[i].cost == 0u)
				{
					cost0++;
				}
				if(roadGraph.GetNavConnections()[i].cost == 1u)
				{
					cost1++;
				}
				float distance = Vector3.Distance(roadGraph.GetNavConnections()[i].from.position, roadGraph.GetNavConnections()[i].to.position);
				if(distance < (float) roadGraph.GetNavConnections()[i].cost)
				{
					cost2++;
				}
			}
			UnityEngine.Debug.LogError("rg.GetNavConnections()[i].cost == 0 cost0=" + cost0);
			UnityEngine.Debug.LogError("rg.GetNavConnections()[i].cost == 1 cost1=" + cost1);
			UnityEngine.Debug.LogError("distance < rg.GetNavConnections()[i].cost cost2=" + cost2);
		}

		public enum ODPathFinderTestHelpEnum
		{
			option1,
			option2,
			option3
		}

		[CommandHandlerAttribute]
		public void ODPathFinderTest(CommandManager.ODPathFinderTestHelpEnum ODPathFinderTestHelpEnum, int count)
		{
			// A second start is refused until the flag clears, and only the callback that reaches
			// the expected count clears it.
			if(this.startODPathFinderTest)
			{
				UnityEngine.Debug.LogError("can not start ODPathFinderTest");
				return;
			}
			this.startODPathFinderTest = true;
			Seeker[] objectsOfTypeSeeker = UnityEngine.Object.FindObjectsOfType<Seeker>();
			UnityEngine.Debug.LogError("tabSeeker.Length=" + objectsOfTypeSeeker.Length);
			this.countShoudBe = count * objectsOfTypeSeeker.Length;
			this.countODPathFinderTest = 0;
			this.swODPathFinderTest = System.Diagnostics.Stopwatch.StartNew();
			// The options differ only in the target: option1 aims at the world origin, option2 one
			// unit toward -x from the seeker, and option3 ten units toward -x.
			for(int i = 0; i < count; i++)
			{
				if(ODPathFinderTestHelpEnum == CommandManager.ODPathFinderTestHelpEnum.option1)
				{
					for(int j = 0; j < objectsOfTypeSeeker.Length; j++)
					{
						objectsOfTypeSeeker[j].StartPath(objectsOfTypeSeeker[j].transform.position, Vector3.zero, new OnPathDelegate(this.ODPathFinderTestHelpFuncktion));
					}
				}
				else if(ODPathFinderTestHelpEnum == CommandManager.ODPathFinderTestHelpEnum.option2)
				{
					for(int k = 0; k < objectsOfTypeSeeker.Length; k++)
					{
						objectsOfTypeSeeker[k].StartPath(objectsOfTypeSeeker[k].transform.position, objectsOfTypeSeeker[k].transform.position - Vector3.right, new OnPathDelegate(this.ODPathFinderTestHelpFuncktion));
					}
				}
				else if(ODPathFinderTestHelpEnum == CommandManager.ODPathFinderTestHelpEnum.option3)
				{
					for(int l = 0; l < objectsOfTypeSeeker.Length; l++)
					{
						objectsOfTypeSeeker[l].StartPath(objectsOfTypeSeeker[l].transform.position, objectsOfTypeSeeker[l].transform.position - Vector3.right*10f, new OnPathDelegate(this.ODPathFinderTestHelpFuncktion));
					}
				}
			}
		}

		private void ODPathFinderTestHelpFuncktion(Pathfinding.Path p)
		{
			// Adds the returned path's node count to the sum. The callback that brings the tally
			// up to countShoudBe stops the stopwatch, logs the time and node total, and frees the
			// guard.
			this.countHelpODPathFinderTestHelpFuncktion += p.path.Count;
			this.countODPathFinderTest++;
			if(this.countShoudBe == this.countODPathFinderTest)
			{
				this.swODPathFinderTest.Stop();
				double ms = this.swODPathFinderTest.Elapsed.TotalMilliseconds;
				UnityEngine.Debug.LogError("time TotalMilliseconds=" + ms);
				UnityEngine.Debug.LogError("countHelpODPathFinderTestHelpFuncktion=" + this.countHelpODPathFinderTestHelpFuncktion);
				this.startODPathFinderTest = false;
				this.countHelpODPathFinderTestHelpFuncktion = 0;
				this.countHelpODPathFinderTestHelpFuncktion = 0;
			}
		}

		[CommandHandlerAttribute]
		public void ODShowPOI(PoiType poiType)
		{
			// Places at most 100 cubes in total across all areas, one at each spawn point of the
			// given type.
			int maxInstance = 100;
			int instanceCount = 0;
			CityArea[] objectsOfTypeCityArea = UnityEngine.Object.FindObjectsOfType<CityArea>();
			for(int i = 0; i < objectsOfTypeCityArea.Length; i++)
			{
				CityArea cityArea = objectsOfTypeCityArea[i];
				if(cityArea.SpawnPoints.TypeToArrayMap.ContainsKey(poiType))
				{
					IObjectOnMap[] typeToArrayMapOOB = cityArea.SpawnPoints.TypeToArrayMap[poiType];
					for(int j = 0; j < typeToArrayMapOOB.Length; j++)
					{
						if(instanceCount < maxInstance)
						{
							instanceCount++;
							GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Cube);
							sphere.transform.position = typeToArrayMapOOB[j].GetPoint();
						}
					}
				}
			}
		}

		[CommandHandlerAttribute]
		public void ODBDebugLogVariable()
		{
			ListViewAbstract.DebugLogVariable();
		}

		[CommandHandlerAttribute]
		public void ODAllocateMemoryOnHeap(int howMuchmemory)
		{
			// Allocates an int array of the given length, 4 bytes per element, so 1,000,000 is
			// about 4 MB. The reference is then dropped so the array becomes garbage. A negative
			// length throws OverflowException.
			int[] t = new int[howMuchmemory];
			t = null;
		}

		[CommandHandlerAttribute]
		public void SoundsUnMuted(int index, bool mute, float volume)
		{
			// The index refers to the AudioManager's child AudioSources in GetComponentsInChildren
			// order. The mute value is applied before the clip check, so it sticks even when the
			// method returns early for a missing clip.
			AudioSource[] tabAudioSource = MonoBehaviourSingleton<AudioManager>.instance.GetComponentsInChildren<AudioSource>();
			tabAudioSource[index].mute = mute;
			UnityEngine.Debug.Log("audiosource[index].gameObject.name = " + tabAudioSource[index].gameObject.name);
			if(tabAudioSource[index].clip == null)
			{
				UnityEngine.Debug.LogError("audiosource[index].clip == null");
				return;
			}
			tabAudioSource[index].volume = volume;
			tabAudioSource[index].Play();
		}

		[CommandHandlerAttribute]
		public void ChangeHideDebugAnoyingLogs(bool hideDebugAnoyingLogs)
		{
			Singleton<Config>.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs = hideDebugAnoyingLogs;
		}

		[CommandHandlerAttribute]
		public void DebugProfilingFire(bool debuginProfiling)
		{
			BigFireGrid.debuginProfiling = debuginProfiling;
		}

		[CommandHandlerAttribute]
		public void DebugOptymalizeMenuTurnOffPostProces(bool turnOnOff)
		{
			MainMenuRoomCamera mainMenuRoomCamera = UnityEngine.Object.FindObjectOfType<MainMenuRoomCamera>();
			if(mainMenuRoomCamera != null)
			{
				// Enables or disables the MainMenuRoomCamera component itself, not the camera.
				mainMenuRoomCamera.enabled = turnOnOff;
			}
		}

		[CommandHandlerAttribute]
		public void DebugOptymalizeCutsceneuTurnOffPostProces(bool turnOnOff)
		{
			// Sets enabled on every active PostProcessingBehaviour to the given value.
			UnityEngine.PostProcessing.PostProcessingBehaviour[] components = UnityEngine.Object.FindObjectsOfType<UnityEngine.PostProcessing.PostProcessingBehaviour>();
			if(components != null)
			{
				UnityEngine.PostProcessing.PostProcessingBehaviour[] array = components;
				for(int i = 0; i < array.Length; i++)
				{
					UnityEngine.PostProcessing.PostProcessingBehaviour ppb = array[i];
					ppb.enabled = turnOnOff;
				}
			}
		}

		/// <summary>
		/// Values are compared by ToString with GameObject names, so they must match those names
		/// exactly.
		/// </summary>
		public enum EHelpDebugOptymalizeMenuTurnOffObject
		{
			klawiatura2,
			krzeslo03,
			stolik001,
			Facet_low_v0,
			Kobieta_low_v0
		}

		[CommandHandlerAttribute]
		public void DebugOptymalizeMenuTurnOffObject(bool turnOnOff, CommandManager.EHelpDebugOptymalizeMenuTurnOffObject helpDebugOptymalizeMenuTurnOffObject)
		{
			// For these two values the name gets a digit suffix from 0 to 8, for example
			// "Facet_low_v03". Other values match the name as it is.
			// Resources.FindObjectsOfTypeAll also returns inactive objects, so this can switch
			// them back on.
			if(helpDebugOptymalizeMenuTurnOffObject == CommandManager.EHelpDebugOptymalizeMenuTurnOffObject.Facet_low_v0 || helpDebugOptymalizeMenuTurnOffObject == CommandManager.EHelpDebugOptymalizeMenuTurnOffObject.Kobieta_low_v0)
			{
				for(int i = 0; i < 9; i++)
				{
					IEnumerable<GameObject> resGO = from obj in Resources.FindObjectsOfTypeAll<GameObject>()
					where obj.name == helpDebugOptymalizeMenuTurnOffObject.ToString()+i.ToString()
					select obj;
					if(resGO != null)
					{
						foreach(GameObject item in resGO)
						{
							item.gameObject.SetActive(turnOnOff);
						}
					}
				}
			}
			else
			{
				IEnumerable<GameObject> resAvatarGO = from obj in Resources.FindObjectsOfTypeAll<GameObject>()
				where obj.name == helpDebugOptymalizeMenuTurnOffObject.ToString()
				select obj;
				foreach(GameObject item in resAvatarGO)
				{
					item.gameObject.SetActive(turnOnOff);
				}
			}
		}
		[CommandHandlerAttribute]
		public void SetOnOnEndDutyUnloadUnusedAssets(bool unloadUnusedAssetsOnClearLaiseAudio)
		{
			AudioLibrary.UnloadUnusedAssetsOnClearLaiseAudio = unloadUnusedAssetsOnClearLaiseAudio;
		}

		/// <summary>
		/// Picks which of the three NearByRoadVersion2 values in the incidents dev config the
		/// command below sets.
		/// </summary>
		public enum HelpEnumUnloadUnusedAssets
		{
			NearByRoadVersion2Min,
			NearByRoadVersion2Max,
			NearByRoadVersion2SquareToSearchRoad
		}

		[CommandHandlerAttribute]
		private void CityDataFuncLibraryNearByRoadVersion2Parameter(float valueNew, CommandManager.HelpEnumUnloadUnusedAssets HelpEnumUnloadUnusedAssets)
		{
			if(HelpEnumUnloadUnusedAssets == CommandManager.HelpEnumUnloadUnusedAssets.NearByRoadVersion2Min)
			{
				Singleton<Config>.instance.devConfig.incidents.nearByRoadVersion2Min = valueNew;
			}
			else if(HelpEnumUnloadUnusedAssets == CommandManager.HelpEnumUnloadUnusedAssets.NearByRoadVersion2Max)
			{
				Singleton<Config>.instance.devConfig.incidents.nearByRoadVersion2Max = valueNew;
			}
			else if(HelpEnumUnloadUnusedAssets == CommandManager.HelpEnumUnloadUnusedAssets.NearByRoadVersion2SquareToSearchRoad)
			{
				Singleton<Config>.instance.devConfig.incidents.nearByRoadVersion2SquareToSearchRoad = valueNew;
			}
		}

		[CommandHandlerAttribute]
		private void SetInfinityDuty()
		{
			// float.MinValue is the most negative float, about -3.4e38, and becomes the time since
			// duty start.
			TimeController.SetTimeSinceDutyStart(float.MinValue);
		}

		[CommandHandlerAttribute]
		private void ChangePostProces(bool lowPostProcesCutscene)
		{
			Singleton<Config>.instance.devConfig.optimizationConfig.lowPostProcesCutscene = lowPostProcesCutscene;
		}

		[CommandHandlerAttribute]
		private void TryBrokeRadioTooltip(int howBaddTryBrake)
		{
			// Starts howBaddTryBrake coroutines, each waiting a random 0.1 to 10 seconds. Both
			// ends are inclusive for the float Random.Range.
			for(int i = 0; i < howBaddTryBrake; i++)
			{
				float timeToWaitInSeconds = UnityEngine.Random.Range(0.1f, 10f);
				StartCoroutine(TryBrokeRadioTooltipCorutine(timeToWaitInSeconds));
			}
		}

		private IEnumerator TryBrokeRadioTooltipCorutine(float timeToWaitInSeconds)
		{
			yield return new WaitForSeconds(timeToWaitInSeconds);
			// Needs at least one unit. It picks a random unit and a roll from 0 to 19; rolls 0 to
			// 16 each map to one radio line, and rolls 17 to 19 match no branch, so about 3 in 20
			// coroutines say nothing.
			int indexTosay = UnityEngine.Random.Range(0, MonoBehaviourSingleton<GameManager>.instance.unitList.Count);
			int whatToSay = UnityEngine.Random.Range(0, 20);
			if(whatToSay == 0)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioResolved();
			}
			else if(whatToSay == 1)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioPoliceReq();
			}
			else if(whatToSay == 2)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioGo();
			}
			else if(whatToSay == 3)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioGoToIncident();
			}
			else if(whatToSay == 4)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioOfficerDown();
			}
			else if(whatToSay == 5)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioMedTransport();
			}
			else if(whatToSay == 6)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioFireMenNeedBackUp();
			}
			else if(whatToSay == 7)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioMedTransReq();
			}
			else if(whatToSay == 8)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioMedReq();
			}
			else if(whatToSay == 9)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioChoose();
			}
			else if(whatToSay == 10)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioUnable();
			}
			else if(whatToSay == 11)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioReinforcement();
			}
			else if(whatToSay == 12)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioChecked();
			}
			else if(whatToSay == 13)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioPolTransReq();
			}
			else if(whatToSay == 14)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioRoger();
			}
			else if(whatToSay == 15)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioBillGiven();
			}
			else if(whatToSay == 16)
			{
				MonoBehaviourSingleton<GameManager>.instance.unitList[indexTosay].TellOnRadioUnderFire();
			}
			yield break;
		}

		[CommandHandlerAttribute]
		private void ShowmemoryLogs()
		{
			CityTileMap.ShowMemoryLogs();
		}

		[CommandHandlerAttribute]
		private void CheckLevelDataNow()
		{
			LevelDataHelper.GetLevelData().CheckItIsOk();
		}

		[CommandHandlerAttribute]
		private void CheckLevelData(bool checkLevelDataIsOk)
		{
			UpdateSystem.checkLevelDataIsOk = checkLevelDataIsOk;
		}

		[CommandHandlerAttribute]
		private void AStartForceToSearchPath(int howManyTime = 1, int howManyTimeInOneFrame = 1, float waitTime = 1)
		{
			// Allows one run at a time through the static handle. The coroutine runs on
			// SceneLoader, so it is not bound to this component.
			if(CommandManager.cAStartForceToSearchPath == null)
			{
				UnityEngine.Debug.LogError("Start trying broke Astar");
				CommandManager.cAStartForceToSearchPath = SceneLoader.instance.StartCoroutine(LoadGameContinueThenGoToMenu(howManyTime, howManyTimeInOneFrame, waitTime));
			}
			else
			{
				UnityEngine.Debug.LogError("sory it runing corutine");
			}
		}

		/// <summary>
		/// Each outer pass fires howManyTimeInOneFrame batches in one frame and then waits
		/// waitTime. In each batch, every seeker requests a path to a random seeker, possibly
		/// itself. With (3, 2, 1) that is six batches over about three seconds. Seekers are looked
		/// up again for every batch.
		/// </summary>
		private static IEnumerator LoadGameContinueThenGoToMenu(int howManyTime, int howManyTimeInOneFrame, float waitTime)
		{
			int i;
			for(i = 0; i < howManyTime; i++)
			{
				int j;
				for(j = 0; j < howManyTimeInOneFrame; j++)
				{
					Seeker[] seekers = UnityEngine.Object.FindObjectsOfType<Seeker>();
					for(int k = 0; k < seekers.Length; k++)
					{
						Seeker seeker = seekers[k];
						Vector3 pos1 = seekers[k].transform.position;
						Vector3 pos2 = seekers[UnityEngine.Random.Range(0, seekers.Length)].transform.position;
						seeker.StartPath(pos1, pos2, DoZero);
					}
				}
				yield return new WaitForSeconds(waitTime);
			}
			UnityEngine.Debug.LogError("End trying broke Astar");
			CommandManager.cAStartForceToSearchPath = null;
			yield break;
		}

		/// <summary>
		/// Callback for the flood requests; it only logs, so any finished path is ignored.
		/// </summary>
		private static void DoZero(Pathfinding.Path p)
		{
			UnityEngine.Debug.Log("DoZero");
		}

		[CommandHandlerAttribute]
		private void CheckDevConfig()
		{
			UnityEngine.Debug.Log("start CheckDevConfig");
			UnityEngine.Debug.Log("end CheckDevConfig");
		}

		[CommandHandlerAttribute]
		private void CheckSteamVersion()
		{
			// Logs the three VersionValidator results: files, executable checksum and DLC check.
			UnityEngine.Debug.Log((object) ("Files check = " + VersionValidator.CheckSteamVersion()));
			UnityEngine.Debug.Log((object) ("Checksum check = " + VersionValidator.CheckExeChecksum()));
			UnityEngine.Debug.Log((object) ("DLC check = " + VersionValidator.CheckFakeDlc()));
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void StopAddingCareerPoints(bool stop = true)
		{
			// Defaults to true; pass false to let career points be added on the summary again.
			GameManager.instance.stopAddingCarrerPointsOnSumary = stop;
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void StopForceAreaExpand()
		{
			LevelDataHelper.GetLevelData().forceAreaExpand = false;
		}

		[CommandHandlerAttribute]
		private void SetIncidentsFactor(float incidentFactor)
		{
			LevelDataHelper.GetLevelData().incidentFactor = incidentFactor;
		}

		[CommandHandlerAttribute]
		private void SetSkipTime(float skipSpeed = 4)
		{
			// Defaults to 4 when no argument is given.
			Singleton<Config>.instance.devConfig.incidents.skipSpeed = skipSpeed;
		}

		[CommandHandlerAttribute]
		private void ShowCountCityTileMaterial()
		{
			CityTileMaterial[] objectsOfTypeCityArea = UnityEngine.Object.FindObjectsOfType<CityTileMaterial>();
			UnityEngine.Debug.LogError("cTab.Length=" + objectsOfTypeCityArea.Length);
		}

		[CommandHandlerAttribute]
		public void ClearRenderTextureFromCameras()
		{
			MonoBehaviourSingleton<CameraManager>.instance.CameraRenderToRenderTexturaRestore();
		}

		[CommandHandlerAttribute]
		private void SetOptymalization(DevConsoleCommands.EOptymalization optymalization, bool _value = true)
		{
			// Any other EOptymalization value leaves both flags unchanged.
			if(optymalization == DevConsoleCommands.EOptymalization.optymalization1)
			{
				DevConsoleCommands.optymalization1 = _value;
			}
			else if(optymalization == DevConsoleCommands.EOptymalization.optymalization2)
			{
				DevConsoleCommands.optymalization2 = _value;
			}
		}

		/// <summary>
		/// Picks which static on BaseMoveTask setLineWithParameter writes.
		/// </summary>
		public enum ELine
		{
			a1,
			a2,
			a3,
			a4,
			a5
		}

		[CommandHandlerAttribute]
		private void setLineWithParameter(CommandManager.ELine line, float a)
		{
			if(line == CommandManager.ELine.a1)
			{
				BaseMoveTask.a1 = a;
			}
			else if(line == CommandManager.ELine.a2)
			{
				BaseMoveTask.a2 = a;
			}
			else if(line == CommandManager.ELine.a3)
			{
				BaseMoveTask.a3 = a;
			}
			else if(line == CommandManager.ELine.a4)
			{
				BaseMoveTask.a4 = a;
			}
			else if(line == CommandManager.ELine.a5)
			{
				BaseMoveTask.a5 = a;
			}
		}

		[CommandHandlerAttribute]
		private void SetFasterUnJam(float multiplayerDecreasJam)
		{
			Singleton<Config>.instance.devConfig.trafficConfig.multiplayerDecreasJam = multiplayerDecreasJam;
		}

		[CommandHandlerAttribute]
		private void SetFasterUnJam2(int frameWaitEachJam)
		{
			RoadblockJamController.frameWaitEachJam = frameWaitEachJam;
		}

		[CommandHandlerAttribute]
		private void SetChangePropertyBlock(bool changePropertyBlock)
		{
			Singleton<Config>.instance.devConfig.trafficConfig.changePropertyBlock = changePropertyBlock;
		}

		[CommandHandlerAttribute]
		public void ToggleWaterPolygon()
		{
			// Each water toggle calls one WaterDebug toggle on every water district in the city
			// area.
			List<WaterDistrict> waterDistricts = MonoBehaviourSingleton<GameManager>.instance.CityArea.WaterDistricts;
			waterDistricts.ForEach(delegate(WaterDistrict w)
			{
				w.WaterDebug.ToggleAllWater();
			});
		}

		[CommandHandlerAttribute]
		public void ToggleWaterCoastPoints()
		{
			List<WaterDistrict> waterDistricts = MonoBehaviourSingleton<GameManager>.instance.CityArea.WaterDistricts;
			waterDistricts.ForEach(delegate(WaterDistrict w)
			{
				w.WaterDebug.ToggleCoastPoints();
			});
		}

		[CommandHandlerAttribute]
		public void ToggleBeaches()
		{
			List<WaterDistrict> waterDistricts = MonoBehaviourSingleton<GameManager>.instance.CityArea.WaterDistricts;
			waterDistricts.ForEach(delegate(WaterDistrict w)
			{
				w.WaterDebug.ToggleBeaches();
			});
		}

		[CommandHandlerAttribute]
		public void ToggleWaterAddresses()
		{
			List<WaterDistrict> waterDistricts = MonoBehaviourSingleton<GameManager>.instance.CityArea.WaterDistricts;
			waterDistricts.ForEach(delegate(WaterDistrict w)
			{
				w.WaterDebug.ToggleWaterAddresses();
			});
		}

		[CommandHandlerAttribute]
		public void ToggleDeepWater()
		{
			List<WaterDistrict> waterDistricts = MonoBehaviourSingleton<GameManager>.instance.CityArea.WaterDistricts;
			waterDistricts.ForEach(delegate(WaterDistrict w)
			{
				w.WaterDebug.ToggleDeepWater();
			});
		}

		[CommandHandlerAttribute]
		public void ToggleSeaPolygon()
		{
			List<WaterDistrict> waterDistricts = MonoBehaviourSingleton<GameManager>.instance.CityArea.WaterDistricts;
			waterDistricts.ForEach(delegate(WaterDistrict w)
			{
				w.WaterDebug.ToggleSeaPolygon();
			});
		}

		[CommandHandlerAttribute]
		public void ToggleWaterPOIMarkers()
		{
			List<WaterDistrict> waterDistricts = MonoBehaviourSingleton<GameManager>.instance.CityArea.WaterDistricts;
			waterDistricts.ForEach(delegate(WaterDistrict w)
			{
				w.WaterDebug.TogglePOIMarkers();
			});
		}

		[CommandHandlerAttribute]
		public void ToggleRivers()
		{
			List<WaterDistrict> waterDistricts = MonoBehaviourSingleton<GameManager>.instance.CityArea.WaterDistricts;
			waterDistricts.ForEach(delegate(WaterDistrict w)
			{
				w.WaterDebug.ToggleRivers();
			});
		}

		[CommandHandlerAttribute]
		public void SeekPathCheck()
		{
			UnityEngine.Debug.Log("SeekPathTask.countStartPath = " + SeekPathTask.countStartPath);
			UnityEngine.Debug.Log("SeekPathTask.countEndPath = " + SeekPathTask.countEndPath);
			// Compares the static counts of started and ended path searches and logs an error when
			// they differ.
			if(SeekPathTask.countStartPath != SeekPathTask.countEndPath)
			{
				UnityEngine.Debug.LogError("2452 SeekPathTask.countStartPath != SeekPathTask.countEndPath");
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		private void SetIncidentsMultiplier(float multiplier)
		{
			LevelDataHelper.GetLevelData().incidentsMultiplier = multiplier;
		}

		[CommandHandlerAttribute]
		public void SetSicknessChanceGlobal(float sicknessChanceGlobal)
		{
			// Does nothing when no level is loaded.
			LevelData levelData = LevelDataHelper.GetLevelData();
			if(levelData != null)
			{
				levelData.sicknessChanceGlobal = sicknessChanceGlobal;
			}
		}

		[CommandHandlerAttribute]
		public void StartEventChangePopularityEvent(string event_id)
		{
			// Builds a new ChangePopularityEvent directly instead of looking one up with
			// GetEventById. Its only parameter is unnamed and carries event_id, and no
			// InitializedScenarioEvents entry is removed.
			ScenarioEvent scenarioEvent = new ChangePopularityEvent("event_popularity_change");
			scenarioEvent.InitParams(new EventParam[]
			{
				new EventParam
				{
					value = event_id
				}
			});
			scenarioEvent.RunScenarioEvent();
		}

		[CommandHandlerAttribute]
		public void CheckPopularityAll()
		{
			// The as cast requires the current incident generator to be a
			// PerDistrictIncidentGenerator. Every district's incident type key and value is logged
			// at error level.
			PerDistrictIncidentGenerator perDistrictIncidentGenerator = MonoBehaviourSingleton<GameManager>.instance.IncidentsGenerator as PerDistrictIncidentGenerator;
			foreach(PerDistrictIncidentGenerator.DistrictProbabilities current in perDistrictIncidentGenerator.districtIncidentData.Elements)
			{
				foreach(KeyValuePair<string, float> current2 in current.IncidentTypes)
				{
					UnityEngine.Debug.LogError("incident.Key=" + current2.Key);
					UnityEngine.Debug.LogError("incident.Value=" + current2.Value);
				}
			}
		}

		[CommandHandlerAttribute]
		public void CheckPopularity(string rep_id)
		{
			// Logs base and recalculated popularity for the matching incident type in every
			// district that contains it.
			PerDistrictIncidentGenerator perDistrictIncidentGenerator = MonoBehaviourSingleton<GameManager>.instance.IncidentsGenerator as PerDistrictIncidentGenerator;
			foreach(PerDistrictIncidentGenerator.DistrictProbabilities current in perDistrictIncidentGenerator.districtIncidentData.Elements)
			{
				foreach(KeyValuePair<IncidentType, IncidentPopularities> current2 in current.Probabilities)
				{
					if(current2.Key.id == rep_id)
					{
						UnityEngine.Debug.LogError("incident.Key.id=" + current2.Key.id);
						UnityEngine.Debug.LogError("incident.Value.BasePopularity=" + current2.Value.BasePopularity);
						UnityEngine.Debug.LogError("incident.Value.RecalculatedPopularity=" + current2.Value.RecalculatedPopularity);
					}
				}
			}
		}

		[CommandHandlerAttribute]
		public void Unlock(string itemId)
		{
			// Dispatches on prefix. "ve_" and "ge_" take comma-separated lists, such as
			// "ve_polcar,ve_medvan". For "stage_", the rest of the id is uppercased and parsed as
			// a CareerStage outside the try, so a bad stage name throws.
			if(itemId.StartsWith("ve_"))
			{
				MonoBehaviourSingleton<GameManager>.instance.levelData.progressData.UnlockVehicles(itemId.Split(new char[]
				{
					','
				}));
			}
			else if(itemId.StartsWith("ge_"))
			{
				MonoBehaviourSingleton<GameManager>.instance.levelData.progressData.UnlockGears(itemId.Split(new char[]
				{
					','
				}));
			}
			else if(itemId.StartsWith("stage_"))
			{
				string stage = itemId.Substring("stage_".Length).ToUpper();
				LevelData.CareerStage stageEnum = (LevelData.CareerStage) Enum.Parse(typeof(LevelData.CareerStage), stage);
				MonoBehaviourSingleton<GameManager>.instance.levelData.progressData.Unlock(stageEnum);
			}
			else
			{
				try
				{
					// Anything else is parsed as ProgressUnlocks, and failures are only logged.
					// Enum.Parse also accepts a numeric string, so "3" unlocks whatever value 3
					// is, even if no member is defined for it.
					ProgressUnlocks progressUnlockEnum = (ProgressUnlocks) Enum.Parse(typeof(ProgressUnlocks), itemId);
					MonoBehaviourSingleton<GameManager>.instance.levelData.progressData.Unlock(progressUnlockEnum);
				}
				catch
				{
					UnityEngine.Debug.LogError("trying konwert itemId to ProgressUnlocks and fail itemId=" + itemId);
				}
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		public void ModifyMembersAvailability([AutocompleteAttribute(typeof(CommandManager), "MembersAutocomplete")]
		                                      string type, int min, int max)
		{
			MonoBehaviourSingleton<GameManager>.instance.levelData.ModifyMemberAvailability(type, min, max);
		}

		[CommandHandlerAttribute]
		public void StopAggresion()
		{
			foreach(Scene current in MonoBehaviourSingleton<GameManager>.instance.sceneList)
			{
				OnsiteScene onsite = current.Onsite;
				foreach(SuspectObject current2 in OnsiteLogic.GetSuspects(onsite))
				{
					// Zeroes every suspect's aggressiveness in every scene and recalculates its
					// fight chance right away.
					current2.suspect.aggressiveness = 0f;
					current2.CalculateFightChance(null);
				}
			}
		}

		[CommandHandlerAttribute]
		private void TestTryRepairNotWorkingTeamMembers(bool valueee = true)
		{
			FindWorkTask.tryRepairNotWorkingTeamMembers = valueee;
		}

		[CommandHandlerAttribute]
		private void Test2TryRepairNotWorkingTeamMembers(bool valueee = true)
		{
			FindTargetTask.tryRepairNotWorking = valueee;
		}

		[CommandHandlerAttribute]
		private void ForTestRemoveAllStationWitchLast()
		{
			// Runs once each for police stations, hospitals and fire stations, collecting the
			// POIObjects again on each pass.
			for(int k = 0; k < 3; k++)
			{
				PoiType poiType = PoiType.POLICE_STATION;
				if(k == 0)
				{
					poiType = PoiType.POLICE_STATION;
				}
				else if(k == 1)
				{
					poiType = PoiType.HOSPITAL;
				}
				else if(k == 2)
				{
					poiType = PoiType.FIRE_STATION;
				}
				POIObject[] pOIObjectList = UnityEngine.Object.FindObjectsOfType<POIObject>();
				IObjectOnMap last = null;
				foreach(District district in MonoBehaviourSingleton<GameManager>.instance.CityArea.Districts)
				{
					if(district.POI.TypeToArrayMap.ContainsKey(poiType))
					{
						IObjectOnMap[] stations = district.POI.TypeToArrayMap[poiType];
						foreach(IObjectOnMap station in stations)
						{
							// Marks every not-yet-full station of the type full, and also the
							// first POIObject within 0.01 units of it. The last one marked is
							// remembered.
							if(!station.GetMarkFull())
							{
								station.MarkFull();
								POIObject[] array = pOIObjectList;
								for(int j = 0; j < array.Length; j++)
								{
									POIObject item = array[j];
									if(Vector3.Distance(station.GetPoint(), item.transform.position) < 0.01f)
									{
										item.MarkFull(false);
										break;
									}
								}
								last = station;
							}
						}
					}
				}
				// Frees only the last station marked, together with its POIObject, leaving one
				// usable station of each type. If every station was already full, none is freed.
				if(last != null)
				{
					last.UnMarkFull();
					POIObject[] array2 = pOIObjectList;
					for(int l = 0; l < array2.Length; l++)
					{
						POIObject item2 = array2[l];
						if(Vector3.Distance(last.GetPoint(), item2.transform.position) < 0.01f)
						{
							item2.UnMarkFull();
							break;
						}
					}
				}
			}
		}

		[PublicCommandHandler]
		[CommandHandlerAttribute]
		public void RepeatCalls()
		{
			// Only sets the level's repeatCalls flag; this class never sets it back to false.
			LevelDataHelper.GetLevelData().repeatCalls = true;
		}
	}
}
