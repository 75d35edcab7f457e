/*
 * Drives a unit through a repeating patrol loop for as long as it has a district: each round picks
 * a target, runs the unit's own move task to it, then waits a random time. Targets are navigation
 * connections near the unit, read from the district when the task starts and again once on the
 * first search. A unit that has drifted too far from its dispatcher-assigned place is sent back
 * there instead. When no connections exist, water units go to a water POI and others to a road
 * POI. TaskStarted must run before Execute, because only SetConnections sets the district.
 */
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class PatrolTask : GenericTask
	{
		private com.drarezo.operator112.units.Unit unit;

		private float waitTimeMin;

		private float waitTimeMax;

		private float minRange;

		private float maxRange;

		private com.drarezo.worldmaker.data.NavConnection[] connections;

		private ITaskWithDestination currentMoveTask;

		/// <summary>
		/// Counts down on each failed path. Starting from 3 it goes 2, 1, 0, then -1 on the fourth
		/// failure, which is when the patrol toggle is switched off.
		/// </summary>
		private int failsCount = 3;

		private bool drawLine;

		private com.drarezo.worldmaker.data.District district;

		/// <summary>
		/// Number of extra WATER_DEEP lookups made in FindNextTarget when choosing the water target
		/// closest to StartPosition.
		/// </summary>
		public int howManyTimeSearchMindDistansForWaterPOI = 10;

		/// <summary>
		/// Makes FindNextTarget refresh the connections exactly once, on its first call.
		/// </summary>
		private bool _initializedConnections;

		private float maxDistance;

		public PatrolTask(com.drarezo.operator112.units.Unit unit, float maxRange, float minRange, bool drawLine = true, float waitTimeMin = 2f, float waitTimeMax = 5f)
		{
			this.unit = unit;
			this.maxRange = maxRange;
			this.minRange = minRange;
			this.waitTimeMin = waitTimeMin;
			this.waitTimeMax = waitTimeMax;
			this.drawLine = drawLine;
			// Captured at construction, so later water-POI choices are measured from where the
			// unit stood when the patrol was created.
			StartPosition = unit.transform.position;
			// Water followers use the water config's leash distance and every other unit uses the
			// general patrol leash. FindNextTarget compares against this value.
			maxDistance = ((!(unit is com.drarezo.operator112.units.WaterFollower)) ? Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.game.units.maxDistanceFromAssignedPositionWhilePatrolling : Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.game.waterConfig.maxDistanceFromPatrolingPoint);
		}

		public UnityEngine.Vector3 StartPosition { get; private set; }

		public override void TaskStarted()
		{
			base.TaskStarted();
			unit.CheckIfAreaChanged();
			SetConnections();
			unit.TellOnRadioPatrolOnWay();
		}

		public override System.Collections.IEnumerator Execute()
		{
			// The condition is checked only between rounds. With a null district, which
			// SetConnections leaves when the unit has none, the loop never runs.
			while (district != null)
			{
				unit.SetStatus(com.drarezo.operator112.units.unitStates.UnitStatusType.PATROLLING);
				currentMoveTask = GenerateMoveTask();
				yield return currentMoveTask.Execute();
				if (currentMoveTask.PathFailed)
				{
					// The loop keeps patrolling after the toggle is switched off. Only the count
					// and the UI call depend on failures.
					failsCount--;
					if (failsCount < 0)
					{
						MonoBehaviourSingleton<com.drarezo.operator112.managers.GameManager>.instance.InGameUI.selectedUnitPanel.PatrolToggleOnValueChange(false, unit);
					}
				}
				// The pause is drawn uniformly between waitTimeMin and waitTimeMax, which default
				// to 2 and 5.
				WaitTask waitTask = new WaitTask(UnityEngine.Random.Range(waitTimeMin, waitTimeMax));
				yield return waitTask.Execute();
			}
		}

		private ITaskWithDestination GenerateMoveTask()
		{
			UnityEngine.Vector3 a = FindNextTarget();
			return unit.GetMoveTask(a, false, true);
		}

		public override void Abort()
		{
			// Only the move is aborted. A WaitTask already in progress is not held here.
			if (currentMoveTask != null)
			{
				currentMoveTask.Abort();
			}
		}

		private UnityEngine.Vector3 FindNextTarget()
		{
			// This leash check comes before everything else, so an over-distance unit gets its
			// dispatcher-assigned place as its target whether or not connections exist.
			if (unit.DistanceFromDispatcherAssignedPosition() >= maxDistance)
			{
				UnityEngine.Vector3 dispatcherAssignedToPlace = unit.Squad.DispatcherAssignedToPlace;
				return dispatcherAssignedToPlace;
			}
			if (!_initializedConnections)
			{
				_initializedConnections = true;
				SetConnections();
			}
			if (connections.IsNullOrEmpty())
			{
				// Only districts whose POI is a WaterPOI take this branch. They return a water
				// point and never query nav connections.
				com.drarezo.worldmaker.data.WaterPOI waterPOI = district.POI as com.drarezo.worldmaker.data.WaterPOI;
				if (waterPOI != null)
				{
					UnityEngine.Vector3 vector = district.GetPoiOfType(com.drarezo.worldmaker.data.PoiType.WATER_DEEP).position;
					float num = UnityEngine.Vector3.Distance(StartPosition, vector);
					// Each lookup's position is compared by distance to StartPosition, and the
					// nearest one seen is kept.
					for (int i = 0; i < howManyTimeSearchMindDistansForWaterPOI; i++)
					{
						UnityEngine.Vector3 position = district.GetPoiOfType(com.drarezo.worldmaker.data.PoiType.WATER_DEEP).position;
						if (UnityEngine.Vector3.Distance(StartPosition, position) < num)
						{
							num = UnityEngine.Vector3.Distance(StartPosition, position);
							vector = position;
						}
					}
					// A zero vector is treated as "nothing found", giving a fallback chain of deep
					// water, then sea, then coast.
					if (vector == UnityEngine.Vector3.zero)
					{
						vector = district.GetPoiOfType(com.drarezo.worldmaker.data.PoiType.WATER_DEEP).position;
					}
					if (vector == UnityEngine.Vector3.zero)
					{
						vector = district.GetPoiOfType(com.drarezo.worldmaker.data.PoiType.WATER_SEA).position;
					}
					if (vector == UnityEngine.Vector3.zero)
					{
						vector = district.GetPoiOfType(com.drarezo.worldmaker.data.PoiType.WATER_COAST).position;
					}
					return vector;
				}
				// Land districts re-query connections within maxRange of the unit's current
				// position. If that is still empty, the road POI is used.
				connections = district.GetNavConnectionsInRange(unit.transform.position, maxRange);
				if (connections.IsNullOrEmpty())
				{
					return district.GetPoiOfType(com.drarezo.worldmaker.data.PoiType.ROAD).position;
				}
			}
			// The shuffle randomizes the order, and the first point at least minRange away wins.
			// Squared values avoid a square root: with minRange 10, a point qualifies when its
			// squared distance is at least 100.
			ListShuffle.Shuffle(connections);
			for (int j = 0; j < connections.Length; j++)
			{
				if (UnityEngine.Vector3.SqrMagnitude(connections[j].GetPoint() - unit.transform.position) >= minRange * minRange)
				{
					return connections[j].GetPoint();
				}
			}
			// Reached only when every connection is closer than minRange, so a nearby point is
			// picked at random.
			UnityEngine.Vector3 point = connections.RandomElement().GetPoint();
			return point;
		}

		private void SetConnections()
		{
			district = unit.District;
			// Connections are left unchanged when the unit has no district.
			if (!(district == null))
			{
				connections = district.GetNavConnectionsInRange(unit.transform.position, maxRange);
			}
		}
	}
}
