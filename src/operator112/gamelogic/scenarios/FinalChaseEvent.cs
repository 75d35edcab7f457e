/*
 * Runs the final chase scenario event. InitParams turns the given grid cells into a starting
 * location, picks a random escape side and finds a border-road spawnpoint for it. It then queues a
 * delayed call whose incident scene is moved toward that point, with a sound at scene start and a
 * later escape warning. StartEvent triggers this itself only when the testing flag is on, and
 * static fields hold chase state that each constructor resets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.scenarios.Events;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.scenarios
{
	public class FinalChaseEvent : ScenarioEvent, IOperatorCall
	{
		/// <summary>
		/// Static counters and flags are shared by all instances; the constructor resets them, so
		/// creating a new event clears the previous chase's values.
		/// </summary>
		public static int runAwayFinalChaseOccurence;
		public static int runAwayFinalChaseSolved;

		public static bool isPresidentDead;
		/// <summary>
		/// Target of the chase, set in InitParams to the chosen border-road spawnpoint.
		/// </summary>
		public static Vector3 moveTo;

		private readonly string _callId = Config.instance.devConfig.eventConfig.finalChaseEventConfig.callId;
		private readonly float delayBeforeStart = Config.instance.devConfig.eventConfig.finalChaseEventConfig.delayBeforeStart;
		private CoroutineResponse<Incident> finalChaseIncident;
		private Location startingLocation;

		public FinalChaseEvent(string eventId, string callId) : base(eventId, callId)
		{
			isPresidentDead = false;
			runAwayFinalChaseOccurence = 0;
			runAwayFinalChaseSolved = 0;
			moveTo = Vector3.zero;
			FillPossibleOutcome();
		}

		public override void StartEvent()
		{
			// Outside testing this does nothing, so the chase starts only when InitParams is
			// called with real cells.
			if(Config.instance.devConfig.eventConfig.finalChaseEventConfig.isTestingEnable)
			{
				InitParams(new EventParam[]
				{
					new EventParam
					{
						x = 146346f,
						y = 86340f,
					},
				});
			}
		}

		public override ScenarioEvent InitParams(EventParam[] customParams)
		{
			// Each param's x and y are cast to int, truncating toward zero, so (12.7, 3.2) becomes
			// cell (12, 3); the first cell kept by FireCellsInMapRange becomes the start.
			var fireCells = System.Linq.Enumerable.ToArray(customParams.Select(p => new Vector2Int((int) p.x, (int) p.y)));
			var locationCell = GridLocationProvider.FireCellsInMapRange(fireCells).ToArray()[0];

			startingLocation = GridLocationProvider.GetLocationBaseOnPosition(locationCell,
				GameManager.instance.GridsParent.FireGrid.CellSize);
				
			var randomWhere = possibleOutcome["w"].RandomElement();
			// GetFinalPosition gives a point 1000 units out on the side opposite the chosen one,
			// for example "w_east" gives (-1000, 0, 0), and that point is the reference passed to
			// GetFarthestSpawnpointOfType for border roads.
			var poiInfo = GameManager.instance.CityArea.GetFarthestSpawnpointOfType(PoiType.BORDER_ROAD, 
				GetFinalPosition(randomWhere));
			
			// Both the call and its "_2" variant start at the same location.
			GameManager.instance.IncidentSpawner.locationCluster[_callId] = startingLocation;
			GameManager.instance.IncidentSpawner.locationCluster[_callId + "_2"] = startingLocation;

			planedAnswered = new NiceDictionary<string, string> {
				{"w", randomWhere},
			};
			finalChaseIncident = new CoroutineResponse<Incident>();
			
			moveTo = poiInfo.position;

			// waitForEnd false lets the queue go on after the delayed call is placed; the start
			// sound plays once the call's scene exists, and the scene is then moved toward moveTo.
			EnqueueEvents(
				new StartCallEventAction(_callId, 
					out finalChaseIncident, 
					planedAnswered, 
					"1", 
					Utils.WaitByGameplayTime(delayBeforeStart),
					waitForEnd: false),
				new WaitForCallSceneEventAction(_callId, PlayFinalChaseStartSound),
				new MoveSceneEventAction(ref finalChaseIncident, 5f,
					moveTo: poiInfo.position)
			);
			
			// Started at once, so its 10% of DutyTime counts from InitParams, not from when the
			// delayed call appears; the escape sound plays only if an incident exists by then.
			MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(PlayFinalChaseAlmostEscapedSound());
			
			return base.InitParams(customParams);
		}

		private IEnumerator PlayFinalChaseAlmostEscapedSound()
		{
			yield return Utils.WaitByGameplayTime(TimeController.DutyTime * .1f);
			if (finalChaseIncident.responseObject != null)
			{
				yield return PlayFinalChaseEndSound();
			}
		}
		
		private IEnumerator PlayFinalChaseEndSound()
		{
			if (finalChaseIncident.responseObject != null)
			{
				yield return new PlaySoundEventAction("final_chase_escaped").PlayAsOneShoot();
			}
			yield return null;
		}

		private void PlayFinalChaseStartSound()
		{
			MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(
				new PlaySoundEventAction("final_chase_start").PlayAsOneShoot()
			);
		}

		private Vector3 GetFinalPosition(string randomWhere)
		{
			switch (randomWhere)
			{
				case "w_east": 
					return Vector3.left * 1000f;
				case "w_north": 
					return Vector3.back * 1000f;
				case "w_south":
					return Vector3.forward * 1000f;
				case "w_west": 
					return Vector3.right * 1000f;
			}
			Debug.LogErrorFormat("No value: {0} in dictionary", randomWhere);
			return Vector3.zero;
		}
		
		public void FillPossibleOutcome()
        {
			possibleOutcome.Add("w", new List<string> { "w_east", "w_west", "w_north", "w_south" });
        }
		
		public override int GetCallCount()
		{
			return 1;
		}
	}
}
