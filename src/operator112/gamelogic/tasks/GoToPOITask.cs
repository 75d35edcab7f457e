/*
 * Drives a unit to the nearest point of interest of a given type, or to a given position. With no
 * position, the constructor starts a background search for the closest POI, and for a spawn point
 * outside the city when that is allowed. Execute stops that search and searches again if no
 * position was found. It then moves the unit, retrying failed road paths. At the destination it
 * refills water at a fire station or drops off transported people, then restores the unit's
 * previous state.
 */
using System.Collections;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class GoToPOITask : GenericTask, ITaskWithDestination
	{
		private Unit unit;
		private PoiType poiType;
		private Vector3? position;
		private bool _isGoingToBase;
		private ITaskWithDestination move;
		private UnitState previousState;
		private bool searchOutsideCity;

		public bool PathFailed
		{
			get
			{
				// Reports false in every case; path failures are handled inside Execute.
				return false;
			}
		}

		private IEnumerator initialPoiFindRoutine;

		public GoToPOITask(Unit unit, PoiType poiType, bool isGoingToBase = true, Vector3? position = null, bool searchOutsideCity = false)
		{
			this.unit = unit;
			this.poiType = poiType;
			this.position = position;
			this._isGoingToBase = isGoingToBase;

			// Water followers never search outside the city, and the outside search is also
			// dropped when the spawn points hold no POI of this type.
			if (unit is WaterFollower)
			{
				this.searchOutsideCity = false;
			}
			else
			{
				this.searchOutsideCity = searchOutsideCity;
			}

			if (this.searchOutsideCity)
			{
				if (!GameManager.instance.CityArea.SpawnPoints.HasPoiOfType(poiType))
				{
					this.searchOutsideCity = false;
				}
			}

			// Starting the search at construction lets the destination be known before Execute
			// runs; until then GetDestination falls back to the unit's position.
			if (position == null)
			{
				initialPoiFindRoutine = FindClosestPoi();
				CoroutineRunner.instance.StartCoroutine(initialPoiFindRoutine);
			}
		}

		public override void Abort()
		{
			// previousState is only set once Execute has started, so an earlier abort leaves the
			// unit's state alone.
			if (this.previousState != null)
				this.unit.SetState(this.previousState);
			if (this.move != null)
				this.move.Abort();
			if (initialPoiFindRoutine != null)
			{
				CoroutineRunner.instance.StopCoroutine(initialPoiFindRoutine);
			}
		}

		private IEnumerator FindClosestPoi()
		{
			CoroutineResponse<Vector3?> response = new CoroutineResponse<Vector3?>
			{
				responseObject = null
			};
			CoroutineResponse<Vector3?> responseOutside = new CoroutineResponse<Vector3?>
			{
				responseObject = null
			};
			// The city search starts from the given position or the unit's own; the outside search
			// below always starts from the unit.
			IEnumerator searching = GameManager.instance.CityArea.GetClosestPoiOfType(this.poiType, this.position ?? this.unit.transform.position, response);
			while (searching.MoveNext())
				yield return searching.Current;
			if (searchOutsideCity)
			{
				IEnumerator searchingOutside = GameManager.instance.CityArea.GetClosestSpawnPointOfType(this.poiType, this.unit.transform.position, responseOutside);
				while (searchingOutside.MoveNext())
					yield return searchingOutside.Current;
			}
			// If both searches found a place, the one with the smaller squared distance from the
			// unit wins. Otherwise whichever was found is used, and the unit's own position when
			// neither was found. Example: a city POI 30 away (900) and a spawn point 20 away (400)
			// pick the spawn point.
			this.position = searchOutsideCity ?
				(response.responseObject.HasValue ? 
					( responseOutside.responseObject.HasValue ? ( (this.unit.transform.position - response.responseObject.Value).sqrMagnitude < (this.unit.transform.position - responseOutside.responseObject.Value).sqrMagnitude ? response.responseObject : responseOutside.responseObject ) : response.responseObject ) : 
					responseOutside.responseObject ?? 
					this.unit.transform.position )
				:
				response.responseObject ?? this.unit.transform.position;
			
			yield return null;
		}

		public override IEnumerator Execute()
		{
			// If the constructor's search already finished, position is set and the search below
			// is skipped.
			if (initialPoiFindRoutine != null)
			{
				CoroutineRunner.instance.StopCoroutine(initialPoiFindRoutine);
			}
			this.previousState = this.unit.CurrentState;
			this.unit.SetGoingToPoiState();
			if (!this.position.HasValue)
				yield return this.FindClosestPoi();
			if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
			{
				this.unit.Squad.AssignedToPlace = this.position.Value;
				this.unit.Squad.DispatcherAssignedToPlace = this.position.Value;
			}
			RoadMoveTask roadMove = null;
			// A new move task is requested on each pass; only a RoadMoveTask can report a failed
			// path, which waits 100 of gameplay time and tries again.
			do
			{
				this.move = this.unit.GetMoveTask(this.position.Value, false, false);
				roadMove = this.move as RoadMoveTask;
				this.unit.SetStatus(this._isGoingToBase ? UnitStatusType.GOING_TO_BASE : UnitStatusType.GOING);
				IEnumerator moving = this.move.Execute();
				while (moving.MoveNext())
					yield return moving.Current;
				if (roadMove != null && roadMove.PathFailed)
					yield return Utils.WaitByGameplayTime(100f);
			}
			while (roadMove != null && roadMove.PathFailed);
			if (this.poiType == PoiType.FIRE_STATION && this.unit.Squad.Type == ManagementObject.ObjectType.FIRE)
			{
				float waterRefillAmount = Singleton<Config>.instance.devConfig.fireParameters.waterRefillAmount;
				// Refills at waterRefillAmount per unit of game time until the vehicle's capacity
				// is reached.
				while (this.unit.Squad.WaterAmount < this.unit.Squad.VehicleType.WaterCapacity)
				{
					this.unit.Squad.AddWater(waterRefillAmount * TimeController.GameTimeDelta);
					yield return null;
				}
			}
			// Police drop off at a police station, medical squads at a hospital, and either of
			// them at a port.
			if (this.poiType == PoiType.POLICE_STATION && this.unit.Squad.Type == ManagementObject.ObjectType.POLICE || (this.poiType == PoiType.HOSPITAL && this.unit.Squad.Type == ManagementObject.ObjectType.MEDICAL || this.poiType == PoiType.PORT) && (this.unit.Squad.Type == ManagementObject.ObjectType.MEDICAL || unit.Squad.Type == ManagementObject.ObjectType.POLICE))
				this.unit.Squad.DropOffTransported();
			this.unit.SetState(this.previousState);
		}

		public Vector3 GetDestination()
		{
			if (this.position.HasValue)
				return this.position.Value;
			Debug.LogWarning("GetDestination can't be null, unit position will be returned");
			// Also reached while the constructor's search is still running.
			return this.unit.transform.position;
		}

		public bool CanMove()
		{
			return true;
		}

		public bool ShouldDrawPath()
		{
			return true;
		}
	}
}
