/*
 * Sets up a backup-request scenario event: the constructor picks where, what happened, which
 * service and how many units, then places the incident at a border road spawn point. StartEvent
 * queues event actions that either play the call or wait for a conversation, and both paths end in
 * AddInteractionToIncident once the scene exists. That method activates the needed on-site work
 * items, hooks scene-end and duty-end handlers, and starts a countdown coroutine. When the
 * countdown ends, the scene times out if no units are on site; otherwise the scene is frozen. The
 * final opinion scales with the share of activated work left undone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using LocalizationEditor;
using UnityEngine;
using Random = UnityEngine.Random;


namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
	public class BackupEvent : ScenarioEvent, IOperatorCall
	{
		/// <summary>
		/// Cleared only by FindPositions when no border road spawn point is found.
		/// </summary>
		private bool canSpawnEvent = true;

		private ManagementObject.ObjectType typeNeeded;
		private int amountNeeded;
		private Scene backupScene;
		/// <summary>
		/// Filled through the out parameter of SetLocationForCall; stays null on the answered-call
		/// path, which AddInteractionToIncident uses to choose the scene source.
		/// </summary>
		private CoroutineResponse<Incident> backupIncident;
		/// <summary>
		/// Sum of workAmount over the items activated in ActivateOnSiteElements, the denominator of
		/// the undone-work ratio.
		/// </summary>
		private float startingWorkAmount;

		/// <summary>
		/// These settings are read from the config singleton once, when the event is constructed;
		/// timeToSendUnit is then counted down in place by StartCountDown.
		/// </summary>
		private string CALL_ID = Singleton<Config>.instance.devConfig.eventConfig.backupEventConfig.callId;
		private float timeToSendUnit = Singleton<Config>.instance.devConfig.eventConfig.backupEventConfig.timeToSendUnit;
		private float basePenalty = Singleton<Config>.instance.devConfig.eventConfig.backupEventConfig.basePenalty;
		private float squadPenalty = Singleton<Config>.instance.devConfig.eventConfig.backupEventConfig.squadPenalty;

		/// <summary>
		/// Activated work items, kept so the work still remaining can be summed at scene end.
		/// </summary>
		private List<IncidentOnsiteItem> onSiteItem = new List<IncidentOnsiteItem>();

		private string randomWhere;
		private bool notCheckPrerequisites;
		private string randomHappen;
		private string randomUnits;
		private string randomMany;

		public BackupEvent(string eventId, string callId, bool _notCheckPrerequisites, EventParam[] _answers): base(eventId, callId)
		{
			answers = _answers;
			notCheckPrerequisites = _notCheckPrerequisites;
			// Must run before the random picks below, which read the lists it adds; FindPositions
			// runs last because it needs randomWhere.
			FillPossibleOutcome();
			randomWhere = possibleOutcome["where"].RandomElement();
			randomHappen = possibleOutcome["happen"].RandomElement();
			randomUnits = GetUnitsBaseOnHappen(randomHappen);
			randomMany = possibleOutcome["many"].RandomElement();
			typeNeeded = GetNeededType(randomUnits);
			amountNeeded = GetNeededAmount(randomMany);
			FindPositions();
			planedAnswered = new NiceDictionary<string, string> { { "where", randomWhere },
															{ "happen", randomHappen },
															{ "units", randomUnits },
															{ "many", randomMany } };
		}
		/// <summary>
		/// Stores the spawn location under the "c_op_backup" key, paired with the district whose
		/// centre is nearest the chosen spawn point.
		/// </summary>
		public override void FindPositions()
		{
			PoiInfo pPInfo = GameManager.instance.CityArea.GetFarthestSpawnpointOfType(PoiType.BORDER_ROAD,
				GetIncidentLocation(randomWhere));
			
			// With no matching spawn point the event is marked unspawnable and the location
			// cluster is left untouched.
			if (pPInfo.unknown)
			{
				canSpawnEvent = false;
				return;
			}
			
			GameManager.instance.IncidentSpawner.locationCluster["c_op_backup"] = new Location(GameManager.instance.CityArea.Districts
				 .AnyMinBy(d => Vector3.SqrMagnitude(d.CenterPoint - pPInfo.position)).FirstOrDefault(), pPInfo, PoiType.BORDER_ROAD);
		}

		/// <summary>
		/// Overrides "happen" and "many" and re-derives units, type and amount, then starts the
		/// event before the base call.
		/// </summary>
		public override ScenarioEvent InitParams(EventParam[] customParams)
		{
			foreach (var param in customParams)
			{
				switch (param.name)
				{
					case "happen":
						randomHappen = param.value;
						break;
						
					case "many":
						randomMany = param.value;
						break;
				}
			}
			
			// Each derivation has its own try, so one that throws (e.g. "many" without an
			// underscore) is logged and keeps its earlier value without blocking the rest.
			try
			{
				randomUnits = GetUnitsBaseOnHappen(randomHappen);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Debug.LogError("fail randomUnits GetUnitsBaseOnHappen");
			}
			
			try
			{
				typeNeeded = GetNeededType(randomUnits);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Debug.LogError("fail typeNeeded GetNeededType");
			}
			
			try
			{
				amountNeeded = GetNeededAmount(randomMany);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Debug.LogError("fail amountNeeded GetNeededAmount");
			}
			
			StartEvent();
			return base.InitParams(customParams);
		}

		public override void StartEvent()
		{
			Debug.Log("StartEvent BackupEvent");
			try
			{
				// Type and amount are recomputed from planedAnswered, which still holds the
				// constructor's random picks; values set by InitParams are overwritten unless
				// those keys were changed elsewhere. "units" is read from planedAnswered and is
				// only derived from "happen" when that key is absent.
				var happen = planedAnswered["happen"];
				var units = planedAnswered.ContainsKey("units") ? planedAnswered["units"] : GetUnitsBaseOnHappen(happen);
				typeNeeded = GetNeededType(units);

				if (planedAnswered.ContainsKey("many"))
				{
					amountNeeded = GetNeededAmount(planedAnswered["many"]);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Debug.LogError("Bacup event wrongtry catch fix me");
			}
			
			// Answered calls play the call identified by CALL_ID with the planned answers and then
			// wait for its scene. Otherwise the code waits for eventConversation, places the
			// incident, and polls until backupIncident is filled.
			if (answerCalls)
			{
				EnqueueEvent(new StartCallEventAction(CALL_ID, planedAnswered, "1", Singleton<Config>.instance.devConfig.eventConfig.backupEventConfig.delayBeforeCallStarts, false,
					Singleton<Config>.instance.devConfig.eventConfig.backupEventConfig.useCallScheduling));
                EnqueueEvent(new WaitForCallSceneEventAction(CALL_ID, AddInteractionToIncident, false, null, true));
			}
			else
			{
				EnqueueEvent(new WaitUntilEventAction(() => eventConversation != null, () =>
				{
					EnqueueEvent(new SetLocationForCall(eventConversation, out backupIncident, Singleton<Config>.instance.devConfig.eventConfig.backupEventConfig.delayBeforeCallStarts));
					EnqueueEvent(new WaitUntilEventAction(() => backupIncident != null, AddInteractionToIncident, true));
				}, true));
			}
		}

		private void AddInteractionToIncident()
		{
			// Without a backupIncident the scene is the one open in the call window; otherwise it
			// is the incident's first scene.
			backupScene = backupIncident == null ? GameManager.instance.incidentInfo.CallWindow.currentConversationScene : backupIncident.responseObject.scenes[0];

			MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(StartCountDown());
			ActivateOnSiteElements();
			
			// The handler resets units on every scene end but adds the undone-work penalty only
			// when the scene is solved.
			backupScene.IncidentScene.onSceneEnd += (type, immediate) =>
			{
				SetNormalStateToUnitsOnScene();

				if (type == IncidentScene.SolveType.SOLVED)
				{
					backupScene.IncidentScene.additionalOpinion =
						backupScene.IncidentScene.opinionOnSuccess + GetAdditionalOpinion();
					Debug.Log(backupScene.IncidentScene.additionalOpinion);
				}
			};

			backupScene.IncidentScene.opinionOnIgnore = (int)basePenalty;
			// Multiplied right away, so the solved handler above adds the penalty to the already
			// scaled success opinion, e.g. 10 per unit with 4 needed gives 40.
			backupScene.IncidentScene.opinionOnSuccess *= amountNeeded;

			// Ends the incident if duty time runs out; EndBackupIncident unsubscribes itself, so
			// it fires once.
			GameManager.instance.DutyTimeElapsed += EndBackupIncident;
		}

		/// <summary>
		/// Activates the first amountNeeded items of the matching work type in list order; FIRE
		/// uses tech work. The scene must hold at least that many, or the indexer throws.
		/// </summary>
		private void ActivateOnSiteElements()
		{
			Debug.Log("ActivateOnSiteElements amountNeeded=" + amountNeeded);
			switch (typeNeeded)
			{
				case ManagementObject.ObjectType.POLICE:
					backupScene.Description = "text.descriptions.sceneHints_policeIntervention".Get();
					var policeItems = backupScene.IncidentScene.onsiteItems
						.Where(i => i is IncidentPoliceWork).ToList();
					for (int i = 0; i < amountNeeded; i++)
					{
						var p = policeItems[i] as IncidentPoliceWork;
						startingWorkAmount += p.workAmount;
						p.isActive = true;
						onSiteItem.Add(p);
					}
					break;
				
				case ManagementObject.ObjectType.MEDICAL:
					backupScene.Description = "text.descriptions.sceneHints_medicalInvervention".Get();
					var medicalItems = backupScene.IncidentScene.onsiteItems
						.Where(i => i is IncidentMedicalWork).ToList();
					for (int i = 0; i < amountNeeded; i++)
					{
						var m = medicalItems[i] as IncidentMedicalWork;
						startingWorkAmount += m.workAmount;
						m.isActive = true;
						onSiteItem.Add(m);
					}
					break;
				
				case ManagementObject.ObjectType.FIRE:
					backupScene.Description = "text.descriptions.sceneHints_fireIntervention".Get();
					var fireItems = backupScene.IncidentScene.onsiteItems
						.Where(i => i is IncidentTechWork).ToList();
                    for (int i = 0; i < amountNeeded; i++)
					{
						var f = fireItems[i] as IncidentTechWork;
						startingWorkAmount += f.workAmount;
						f.isActive = true;
						onSiteItem.Add(f);
					}
					break;
			}
			
			backupScene.Onsite.UpdateIsActiveStateOfOnSiteObjs();
		}

		/// <summary>
		/// Times out the scene's incident, if any, and detaches itself from DutyTimeElapsed.
		/// </summary>
		private void EndBackupIncident()
		{
			if (backupScene != null)
            {
				backupScene.incident.AutoTimeout();
            }

			GameManager.instance.DutyTimeElapsed -= EndBackupIncident;
		}

		private IEnumerator StartCountDown()
		{
			// Counts down in game time while the game stays in DUTY mode; leaving DUTY ends the
			// wait early and goes straight to the outcome check.
			while ((timeToSendUnit -= TimeController.GameTimeDelta) > 0f && GameManager.instance.GameMode == GameMode.DUTY)
			{
				if (backupScene == null)
					yield break;
				yield return null;
			}

			// If no unit has arrived by then, the incident times out.
			if (backupScene.Onsite.GetUnits().ToList().Count == 0)
			{
				backupScene.incident.AutoTimeout();
			}
			else
			{
				// Otherwise units on site are immobilised, units still on the way have their tasks
				// aborted, and the scene gets a non-solvable interaction, so no more progress can
				// be made.
				foreach (var unit in backupScene.Onsite.GetUnits().ToList())
					unit.MakeImmobile(ImmobilizedBy.INCIDENT);
                foreach (var unitWay in backupScene.unitsOnWay.ToArray())
                {
						unitWay.GetTaskExecuter().AbortAllTasks();
                }
				backupScene.SceneInteraction = new NoSolvableSceneInteraction();
			}
        }

        private void SetNormalStateToUnitsOnScene()
        {
            foreach (var unit in backupScene.Onsite.GetUnits())
            {
                unit.SetNormalState();
            }
        }

        private int GetAdditionalOpinion()
		{
			var workAmountLeft = GetWorkAmountLeft();
			// Scales the undone-work share by unit count, e.g. 25 of 100 work left, 4 units and
			// squadPenalty -5 give basePenalty + 0.25*4*-5 = basePenalty - 5, truncated to int.
			var mal = (int)(basePenalty + (workAmountLeft / startingWorkAmount * amountNeeded * squadPenalty));

			return mal;
		}

		/// <summary>
		/// Sums the current workAmount of the activated items, as opposed to the starting sum kept
		/// in startingWorkAmount.
		/// </summary>
		private float GetWorkAmountLeft()
		{
			var workLeft = 0f;

			foreach (var onSite in onSiteItem)
			{
				var work = onSite as IncidentWork;
				workLeft += work.workAmount;
			}

			return workLeft;
		}

		/// <summary>
		/// Each direction maps to a point 1000 units along the opposite axis direction, e.g.
		/// "w_east" gives (-1000, 0, 0); FindPositions passes it to the farthest-spawn-point
		/// lookup. Unknown keys log and give the origin.
		/// </summary>
		private Vector3 GetIncidentLocation(string randomWhere)
		{
			switch (randomWhere)
			{
				case "w_east":
					return Vector3.left * 1000;
				case "w_north":
					return Vector3.back * 1000;
				case "w_south":
					return Vector3.forward * 1000;
				case "w_west":
					return Vector3.right * 1000;
			}

			Debug.LogErrorFormat("No value: {0} in dictionary", randomWhere);
			return Vector3.zero;
		}

		private int GetNeededAmount(string randomMany)
		{
			// Takes the number after the first underscore, e.g. "many_4" gives 4; a missing
			// underscore or a non-numeric part throws.
			return int.Parse(randomMany.Split('_')[1]);
		}

		private ManagementObject.ObjectType GetNeededType(string randomUnits)
		{
			switch (randomUnits)
			{
				case "units_p":
					return ManagementObject.ObjectType.POLICE;
				case "units_f":
					return ManagementObject.ObjectType.FIRE;
				case "units_m":
					return ManagementObject.ObjectType.MEDICAL;
			}

			// Unknown keys are logged and fall back to police.
			Debug.LogErrorFormat("No value: {0} in dictionary", randomUnits);
			return ManagementObject.ObjectType.POLICE;
		}

		private string GetUnitsBaseOnHappen(string randomHappen)
		{
			switch (randomHappen)
			{
				// Blackout picks any of the three services; train, protests and search split
				// between two services on a 0.5 roll; unknown values log and fall back to police.
				case "happen_blackout": return new [] { "units_f", "units_m", "units_p" }.RandomElement();
				case "happen_areafire": return "units_f";
				case "happen_train": return Random.Range(0f, 1f) > 0.5f ? "units_m" : "units_f";
				case "happen_riot":
				case "happen_terrorists" : return "units_p";
				case "happen_protests": return Random.Range(0f, 1f) > 0.5f ? "units_m" : "units_p";
				case "happen_search": return Random.Range(0f, 1f) > 0.5f ? "units_f" : "units_p";
				case "happen_pandemic": return "units_m";
			}

			Debug.LogErrorFormat("No value: {0} in dictionary", randomHappen);
			return "units_p";
		}

		public void FillPossibleOutcome()
		{
			possibleOutcome.Add("where", new List<string> { "w_east", "w_north", "w_south", "w_west" });
			possibleOutcome.Add("units", new List<string> { "units_p", "units_m", "units_f" });
			possibleOutcome.Add("many", new List<string> { "many_3", "many_4", "many_5", "many_6" });
			possibleOutcome.Add("happen", new List<string> { "happen_train", "happen_blackout", "happen_protests",
														"happen_riot", "happen_search", "happen_areafire", "happen_terrorists", "happen_pandemic" });

		}

		public override int GetCallCount()
		{
			return 1;
		}

		/// <summary>
		/// Passes when prerequisite checks are disabled; otherwise counts non-null squads of the
		/// needed type, stopping at amountNeeded, and fails when too few exist, e.g. 3 police
		/// squads for "many_4".
		/// </summary>
		public override bool CheckPrerequisites()
		{
			if (notCheckPrerequisites)
				return true;

			var squadCount = 0;
			foreach (var squad in LevelDataHelper.GetLevelData().squads)
			{
				if (squad == null || squad.Type != typeNeeded)
					continue;
				squadCount++;
				if (squadCount >= amountNeeded)
					break;
			}

			if (squadCount < amountNeeded)
				return false;

			return base.CheckPrerequisites();
		}
	}
}
