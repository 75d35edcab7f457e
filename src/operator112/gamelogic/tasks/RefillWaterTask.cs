/*
 * Sends a unit to refill water. It first finds the closest fire station, adding outside spawn
 * points when the unit has no district. It then looks for a fire-grid water cell no farther away
 * than that station. The unit drives to the water cell if one is found. If none is found, or the
 * road path to it fails, the unit heads to the station, retrying after each failed path. Fire
 * squads then gain water each frame until full, but only after the station route. The unit's
 * earlier state is restored at the end, and also by Abort.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class RefillWaterTask : GenericTask
	{
		private Unit unit;

		private Vector3 position;

		/// <summary>
		/// Stays null when the grid has no water cells or none lies within range.
		/// </summary>
		private Vector3? waterPos;

		private BigFireGrid fireGrid;

		private ITaskWithDestination move;

		private UnitState previousState;

		public RefillWaterTask(Unit unit)
		{
			this.unit = unit;
			fireGrid = MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid;
		}

		public override void Abort()
		{
			if (previousState != null)
			{
				unit.SetState(previousState);
			}
			if (move != null)
			{
				move.Abort();
			}
		}

		public override IEnumerator Execute()
		{
			// The order matters: FindClosestPoi sets position, and FindCellWithWater uses the
			// distance to it as its search radius.
			yield return FindClosestPoi();
			yield return FindCellWithWater();
			// The state is captured after the searches and before any move, and is restored by
			// Abort and at the end.
			previousState = unit.CurrentState;
			RoadMoveTask roadMove = null;
			if (waterPos.HasValue)
			{
				move = unit.GetMoveTask(waterPos.Value, false, false);
				roadMove = move as RoadMoveTask;
				unit.SetStatus(com.drarezo.operator112.units.unitStates.UnitStatusType.GOING);
				IEnumerator moving = move.Execute();
				while (moving.MoveNext())
				{
					yield return moving.Current;
				}
			}
			bool atPoi = false;
			// Falls back to the station when there is no water cell, or when the road route to it
			// failed. A move that is not a RoadMoveTask never counts as failed.
			if (!waterPos.HasValue || (roadMove != null && roadMove.PathFailed))
			{
				unit.SetGoingToPoiState();
				atPoi = true;
				// Retries the station route, waiting 100 units of gameplay time after each failed
				// path. The loop ends once the path succeeds or the move is not a RoadMoveTask.
				do
				{
					move = unit.GetMoveTask(position, false, false);
					roadMove = move as RoadMoveTask;
					unit.SetStatus(UnitStatusType.GOING_TO_BASE);
					IEnumerator moving2 = move.Execute();
					while (moving2.MoveNext())
					{
						yield return moving2.Current;
					}
					if (roadMove != null && roadMove.PathFailed)
					{
						yield return Utils.WaitByGameplayTime(100f);
					}
				}
				while (roadMove != null && roadMove.PathFailed);
			}
			if (unit.Squad.Type == ManagementObject.ObjectType.FIRE)
			{
				float amount = Singleton<Config>.instance.devConfig.fireParameters.waterRefillAmount;
				// For example, a refill amount of 50 and a delta of 0.2 add 10 water per frame.
				// When atPoi is false, nothing is added while this loop waits.
				while (unit.Squad.WaterAmount < unit.Squad.VehicleType.WaterCapacity)
				{
					if (atPoi)
					{
						unit.Squad.AddWater(amount * TimeController.GameTimeDelta);
					}
					yield return null;
				}
			}
			unit.SetState(previousState);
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
			IEnumerator searching = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetClosestPoiOfType(PoiType.FIRE_STATION, unit.transform.position, response);
			while (searching.MoveNext())
			{
				yield return searching.Current;
			}
			if (unit.District == null)
			{
				// Outside any district, spawn points of type FIRE_STATION are searched as well.
				IEnumerator searchingOutside = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetClosestSpawnPointOfType(PoiType.FIRE_STATION, unit.transform.position, responseOutside);
				while (searchingOutside.MoveNext())
				{
					yield return searchingOutside.Current;
				}
			}
			Vector3 target;
			if (unit.District == null)
			{
				Vector3? responseObject;
				if (response.responseObject.HasValue)
				{
					if (responseOutside.responseObject.HasValue)
					{
						// Squared distances pick the nearer of the two results. On a tie, the
						// outside spawn point wins.
						Vector3 vector = unit.transform.position - response.responseObject.Value;
						responseObject = ((!(vector.sqrMagnitude < (unit.transform.position - responseOutside.responseObject.Value).sqrMagnitude)) ? responseOutside.responseObject : response.responseObject);
					}
					else
					{
						responseObject = response.responseObject;
					}
				}
				else
				{
					responseObject = responseOutside.responseObject;
				}
				// If neither search found anything, the unit's own position becomes the target.
				target = (responseObject.HasValue ? responseObject.Value : unit.transform.position);
			}
			else
			{
				Vector3? responseObject = response.responseObject;
				target = (responseObject.HasValue ? responseObject.Value : unit.transform.position);
			}
			position = target;
			yield return null;
		}

		private IEnumerator FindCellWithWater()
		{
			// Without water cells, waterPos stays null and Execute takes the station route.
			if (!fireGrid.HasWaterCell)
			{
				yield break;
			}
			CoroutineResponse<Vector3?> result = new CoroutineResponse<Vector3?>();
			// Searches only within the distance to the fire station, so any water cell found is no
			// farther away than the station.
			yield return fireGrid.GetClosestWaterCellInRange(unit.transform.position, Vector3.Distance(unit.transform.position, position), result);
			waterPos = result.responseObject;
		}
	}
}
