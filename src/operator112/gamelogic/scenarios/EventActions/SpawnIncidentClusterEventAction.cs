/*
 * Spawns a queue of incidents one after another, spaced by gameplay-time delays, and records each
 * incident instance the spawner returns. The constructors fill the id queue from a weighted set,
 * from a list of ids, or from one id repeated. Execute starts SpawnIncidentsCoroutine, which
 * dequeues an id for each spawn and asks GetSpawnPosition where to place it. Positions come first
 * from an explicit list, then from near an event position, then from a road POI in the city area.
 * IsDone turns true once the loop ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.gamelogic.incidents;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;
using UnityEngine.Experimental.UIElements;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
	public class SpawnIncidentClusterEventAction : IEventAction, ICallSource
	{
		private Queue<string> incidentIds;
		private float delayBetweenIncidents;
		public List<IncidentInstance> SpawnedIncidents = new List<IncidentInstance>();
		public Vector3? eventPosition;
		private float maxDistanceFromEventPosition;
		/// <summary>
		/// When set, this is both the number of ids drawn and a budget that the spawn loop counts
		/// down. Null means spawn until the queue is empty.
		/// </summary>
		private int? amountOfIncidentsToSpawn;
		public PoiType? spawnAtPoi;
		private List<Vector3> positions;

		public SpawnIncidentClusterEventAction(WeightedSet<IncidentType> incidentsToSpawn,
			Vector3? eventPosition = null, float maxDistanceFromEventPosition = 1.0f,
			int? amountOfIncidentsToSpawn = null, float delayBetweenIncidents = 0.0f, object delayBeforeExecution = null)
		{
			incidentIds = new Queue<string>();
			

			// With an amount, ids are drawn at random from the set and can repeat; for example,
			// amount 3 gives three draws. Without an amount, each element is queued once.
			if (amountOfIncidentsToSpawn != null)
			{
				for (int i = 0; i < amountOfIncidentsToSpawn; i++)
				{
					incidentIds.Enqueue(incidentsToSpawn.RandomElement().id);
				}
			}
			else
			{
				foreach (IncidentType type in incidentsToSpawn.Elements)
				{
					incidentIds.Enqueue(type.id);
				}
			}

			
			this.delayBetweenIncidents = delayBetweenIncidents;
			this.eventPosition = eventPosition;
			this.maxDistanceFromEventPosition = maxDistanceFromEventPosition;
			this.amountOfIncidentsToSpawn = amountOfIncidentsToSpawn;
			DelayBeforeExecution = delayBeforeExecution;
		}
		
		public SpawnIncidentClusterEventAction(List<string> incidentsToSpawn,
			Vector3? eventPosition = null, float maxDistanceFromEventPosition = 1.0f,
			float delayBetweenIncidents = 0.0f, object delayBeforeExecution = null, PoiType? spawnAtPoi = null)
		{
			incidentIds = new Queue<string>();
			foreach (string s in incidentsToSpawn)
			{
				incidentIds.Enqueue(s);
			}
			
			this.delayBetweenIncidents = delayBetweenIncidents;
			this.eventPosition = eventPosition;
			this.maxDistanceFromEventPosition = maxDistanceFromEventPosition;
			// Only this constructor sets spawnAtPoi, so only it can spawn at a POI near the event
			// position.
			this.spawnAtPoi = spawnAtPoi;
			DelayBeforeExecution = delayBeforeExecution;
		}	
		
		public SpawnIncidentClusterEventAction(string incidentToSpawn,
			int amount = 1,
			Vector3? eventPosition = null, float maxDistanceFromEventPosition = 1.0f,
			float delayBetweenIncidents = 0.0f, object delayBeforeExecution = null, List<Vector3> positions = null)
		{
			incidentIds = new Queue<string>();
			for (int i = 0; i < amount; i++)
			{
				incidentIds.Enqueue(incidentToSpawn);
			}
			this.delayBetweenIncidents = delayBetweenIncidents;
			this.eventPosition = eventPosition;
			this.maxDistanceFromEventPosition = maxDistanceFromEventPosition;
			// The list is copied because GetSpawnPosition removes entries as it uses them, which
			// leaves the caller's list intact.
			this.positions = positions != null ? positions.ToList() : null;
			DelayBeforeExecution = delayBeforeExecution;
		}


		public Coroutine ActionCoroutine { get; set; }
		public object DelayBeforeExecution { get; set; }
		public bool IsDone { get; private set; }
		public bool WaitForFinish
		{
			get { return false; }
		}

		public void Execute()
		{
			ActionCoroutine = CoroutineRunner.instance.StartCoroutine(SpawnIncidentsCoroutine());
		}

		public void UnhookStaticEvent()
		{
			
		}

		private IEnumerator SpawnIncidentsCoroutine()
		{
			while (incidentIds.Count > 0 && (amountOfIncidentsToSpawn > 0 || amountOfIncidentsToSpawn == null))
			{
				// A null budget stays null after the decrement, so the loop condition keeps
				// holding. The budget is spent even when no position is found.
				amountOfIncidentsToSpawn--;
				Vector3? pos = GetSpawnPosition();
				// Without a position the id stays queued and is tried again on the next pass.
				if (pos != null)
				{
					CoroutineResponse<Incident> result = new CoroutineResponse<Incident>();
					yield return GameManager.instance.IncidentSpawner.SpawnIncidentAt(incidentIds.Dequeue(), (Vector3) pos, result);
					if (result.responseObject != null)
						SpawnedIncidents.Add(result.responseObject.incidentInstance);
				}
				// The delay also follows the last spawn, so IsDone is set one delay after the
				// final incident.
				yield return Utils.WaitByGameplayTime(delayBetweenIncidents);
			}

			
			IsDone = true;
		}

		public Vector3? GetSpawnPosition()
		{
			// Explicit positions are used in order, one per call, before any other source.
			if (!positions.IsNullOrEmpty())
			{
				Vector3 position = positions[0];
				positions.RemoveAt(0);
				return position;
			}
			if (eventPosition != null)
			{
				if (spawnAtPoi != null)
				{
					return new CityDataFuncLibrary().NearPosAtPoi((Vector3) eventPosition, (PoiType) spawnAtPoi, maxDistanceFromEventPosition).position;
				}
				return IncidentLocation.RandomPositionNear((Vector3) eventPosition, maxDistanceFromEventPosition);
			}
			return new CityLocationProvider(GameManager.instance.CityArea).GetPOI(PoiType.ROAD).position;
		}

		/// <summary>
		/// Replaces the queue with one id per set element, with no random draw. The spawn loop
		/// reads the field on each pass, so a running loop picks up the new queue, but the
		/// remaining budget in amountOfIncidentsToSpawn is kept.
		/// </summary>
		public void SetNewIncidentToSpawn(WeightedSet<IncidentType> incidentToSpawn)
		{
			incidentIds = new Queue<string>();
			foreach (IncidentType type in incidentToSpawn.Elements)
			{
				incidentIds.Enqueue(type.id);
			}
		}
		
		public void SetNewIncidentToSpawn(List<string> incidentToSpawn)
		{
			incidentIds = new Queue<string>();
			foreach (string s in incidentToSpawn)
			{
				incidentIds.Enqueue(s);
			}
		}

		public int GetCallCount()
		{
			return 0;
		}
	}
}
