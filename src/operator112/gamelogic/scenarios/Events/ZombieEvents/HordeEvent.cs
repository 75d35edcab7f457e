/*
 * Sets up a zombie horde scenario event. The constructor picks a horde size and an approach
 * direction, from the given answers or at random. InitParams turns the direction into a vector,
 * applies custom parameters onto a HordeConfig by reflection and queues the start. StartEvent
 * either places a call or spawns the incident directly, waits for the incident to exist, then
 * SetHorde spawns the horde scene on the incident's first scene with that direction and config.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.General;
using com.drarezo.operator112.animation;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.ZombieEvents
{
	public class HordeEvent : ScenarioEvent
	{
		/// <summary>
		/// World offset of length 2 along one axis, set only by SetVariablesBasedOnAnswers; it
		/// stays Vector3.zero if no direction answer matches.
		/// </summary>
		private Vector3 direction;
		/// <summary>
		/// Taken from the "call" custom parameter; when it is empty, StartEvent spawns the incident
		/// directly instead of placing a call.
		/// </summary>
		private string call;
		private HordeConfig config = new HordeConfig();

		public HordeEvent(string eventId, EventParam[] answers) : base(eventId, null)
		{
			this.answers = answers;
			FillPossibleOutcome();
			var howMany = ChooseFromAnswersOrRandom("howmany", answers);
			var dir = ChooseFromAnswersOrRandom("direction", answers);
			planedAnswered = new NiceDictionary<string, string>
			{
				{"howmany", howMany},
				{"direction", dir},
			};
			// The preset is read from the current hordeEventConfig, and the next line then
			// replaces hordeEventConfig with a new HordeEventConfig instance.
			config = GetDefaultConfig();
			Config.instance.devConfig.eventConfig.hordeEventConfig = new HordeEventConfig();
		}

		public override bool DontSave => true;

		public override void StartEvent()
		{
			CoroutineResponse<Incident> incidentResponse;
			if (answerCalls && !string.IsNullOrEmpty(call))
			{
				EnqueueEvent(new StartCallEventAction(call,
					out incidentResponse,
					planedAnswered,
					"1"));
			} else
			{
				EnqueueEvent(new SpawnSingleIncidentEventAction("rep_zombie_horde_event", 
					out incidentResponse));
			}

			// SetHorde reads responseObject.scenes[0], so it is queued after this wait; both
			// branches above fill incidentResponse through their out parameter.
			EnqueueEvent(new WaitForResponseObjectEventAction<Incident>(ref incidentResponse));
			EnqueueEvent(new RunFunctionEventAction(() => SetHorde(incidentResponse)));
		}

		public override ScenarioEvent InitParams(EventParam[] customParams)
		{
			// The direction is resolved before StartEvent queues SetHorde, which uses it.
			SetVariablesBasedOnAnswers();
			// Starts from the size preset chosen in the constructor and overwrites any fields
			// named by the custom params.
			config = GetHordeConfig(customParams);
			foreach (var eventParam in customParams)
			{
				if (eventParam.name == "call")
				{
					call = eventParam.value;
				}
			}
			StartEvent();
			return base.InitParams(customParams);
		}

		public void SetHorde(CoroutineResponse<Incident> incident)
		{
			try
			{
				var scene = incident.responseObject.scenes[0];
				var sceneHorde = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("HordeScene")
						.GetComponent<SceneHorde>();
				sceneHorde.Init(scene, direction, config);
			}
			catch (Exception e)
			{
				// Any failure while building the horde scene is logged, and the incident is
				// auto-solved with SOLVE_ALL rather than left running without a horde.
				Debug.LogError("failed to init horde, trying to solve incident");
				Debug.LogError(e);
				incident.responseObject.AutoSolve(ForceFinishType.SOLVE_ALL);
			}
		}

		public HordeConfig GetHordeConfig(EventParam[] customParams) 
		{
			// Fight-scene fields are filled from the same parameter list, so one param name can
			// match a field in either class.
			config.fightScene = GetFightScene(customParams, config.fightScene);
			if (customParams == null)
			{
				return config;
			}

			var type = typeof(HordeConfig);
			foreach (var param in customParams)
			{
				SetConfigValue(param, type, config);
			}

			return config;
		}

		public HordeFightScene GetFightScene(EventParam[] customParams, HordeFightScene fightSceneConfig)
		{
			if (customParams == null)
			{
				return fightSceneConfig;
			}
			
			var type = typeof(HordeFightScene);
			foreach (var param in customParams)
			{
				SetConfigValue(param, type, fightSceneConfig);
			}
			
			return fightSceneConfig;
		}

		public HordeConfig GetDefaultConfig()
		{
			// "howmany_1" to "howmany_3" map to their presets; any other value falls back to
			// defaultHorde.
			switch (planedAnswered["howmany"])
			{
				case "howmany_1":
					return Config.instance.devConfig.eventConfig.hordeEventConfig.howMany1;
				case "howmany_2":
					return Config.instance.devConfig.eventConfig.hordeEventConfig.howMany2;
				case "howmany_3":
					return Config.instance.devConfig.eventConfig.hordeEventConfig.howMany3;
			}
			return Config.instance.devConfig.eventConfig.hordeEventConfig.defaultHorde;
		}

		public void SetConfigValue(EventParam param, Type type, object obj)
		{
			// Only a public field whose name equals param.name is set; params with no such field
			// are skipped.
			var field = type.GetField(param.name);
			if (field != null)
			{
				// int fields use int.TryParse with the current culture, and every other field type
				// is parsed as an invariant-culture float, so "2.5" parses but "2,5" fails; a
				// failed parse leaves the field unchanged.
				if (field.FieldType == typeof(int))
				{
					if (int.TryParse(param.value, out var integer))
						field.SetValue(obj, integer);
				} else 
				{
					if (float.TryParse(param.value, NumberStyles.Float, CultureInfo.InvariantCulture, out var integer))
						field.SetValue(obj, integer);
				}
			}
		}

		public void FillPossibleOutcome()
		{
			// These lists hold the allowed values for the two keys that the constructor picks
			// right after with ChooseFromAnswersOrRandom.
			possibleOutcome.Add("howmany", new List<string> { "howmany_1", "howmany_2", "howmany_3" });
			possibleOutcome.Add("direction", new List<string>
			{
				"direction_north", 
				"direction_south", 
				"direction_west",
				"direction_east",
			});
		}

		public void SetVariablesBasedOnAnswers() 
		{
			// Maps the answer to a world axis of length 2: north is +Z, south -Z, west -X, east
			// +X, so "direction_east" gives (2, 0, 0).
			switch (planedAnswered["direction"]) 
			{
				case "direction_north":
					this.direction = Vector3.forward * 2;
					break;
				case "direction_south":
					this.direction = Vector3.back * 2;
					break;
				case "direction_west":
					this.direction = Vector3.left * 2;
					break;
				case "direction_east":
					this.direction = Vector3.right * 2;
					break;
			}
		}
	}
}
