/*
 * Moves a unit to a point on a fire grid and then, frame by frame, fights fire in the grid cell
 * under that point and its neighbouring cells until none of them need work. A working list of
 * cells is registered with the grid through StartExtinguishingCell and unregistered through
 * StopExtinguishingCell, and Abort unregisters whatever is left in it. Each frame drains squad
 * water in proportion to the crew's fire reduction. When water runs out, the task either hands a
 * refill task to its driver or queues a refill plus an ExtinguishAnyGridFireTask. When the list
 * empties, it can queue another extinguish task toward nearby fire.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks {
	public class ExtinguishGridFireTask : GenericTask {
		private Unit unit;
		private BigFireGrid bigFireGrid;
		private Vector3 targetPosition;
		/// <summary>
		/// Grid cell containing targetPosition, computed once in the constructor; it is not updated
		/// from where the unit actually stops.
		/// </summary>
		private Vector2Int unitCell;
		/// <summary>
		/// Cells within range 1 of unitCell, fixed at construction; every later rescan uses this
		/// same set.
		/// </summary>
		private Vector2Int[] surroundingCells;
		private float initEnergyIncrease;
		private float initEnergyLimit;

		private List<Vector2Int> cellsToExtinguish;

		private ITaskWithDestination move;
		/// <summary>
		/// Seconds of game time after arrival before the unit's own cell starts gaining init
		/// energy; counted down inside the loop.
		/// </summary>
		private float timeToSecureCell = 5;
		private bool yieldOutOfWaterTask;
		private RefillWaterTask rtbTask;

		public ExtinguishGridFireTask(Unit unit, BigFireGrid bigFireGrid, Vector3 targetPosition,
			bool yieldOutOfWaterTask = false) {
			this.unit = unit;
			this.bigFireGrid = bigFireGrid;
			this.targetPosition = targetPosition;
			this.yieldOutOfWaterTask = yieldOutOfWaterTask;

			unitCell = bigFireGrid.FireGridCell(targetPosition);
			surroundingCells = bigFireGrid.FireGridCellsInRange(unitCell, 1).ToArray();
			initEnergyIncrease = Config.instance.devConfig.fireParameters.secureTileInitEnergyIncrease;
			initEnergyLimit = Config.instance.devConfig.fireParameters.secureTileInitEnergyLimit;
		}

		/// <summary>
		/// Also called from Execute when water runs out. The list is cleared after every cell is
		/// unregistered, so a second call stops no cells twice.
		/// </summary>
		public override void Abort() {
			if (move != null) move.Abort();
			if (rtbTask != null) rtbTask.Abort();

			// The list is created only after arrival, so aborting during the move skips grid
			// cleanup.
			if (cellsToExtinguish == null) return;

			foreach (var cellToConfigure in cellsToExtinguish) {
				bigFireGrid.StopExtinguishingCell(cellToConfigure);
			}

			cellsToExtinguish.Clear();
		}

		public override IEnumerator Execute() {
			unit.TurnOnSiren();
			move = unit.GetMoveTask(targetPosition, false);
			var moving = move.Execute();
			// Waits one frame and then forwards each value of the move coroutine, so the move runs
			// to completion inside this coroutine.
			yield return null;
			while (moving.MoveNext()) yield return moving.Current;

			unit.TurnOnSiren();

			cellsToExtinguish = new List<Vector2Int>();
			unit.SetStatus(UnitStatusType.SOLVING_INCIDENT);

			foreach (var cell in surroundingCells) {
				if (bigFireGrid.GetFire(cell) > 0) cellsToExtinguish.Add(cell);
			}

			if (bigFireGrid.GetFire(unitCell) > 0) cellsToExtinguish.Add(unitCell);

			var fireReduction = Config.instance.devConfig.fireParameters.gridFireReduction;
			// Example: base 2 plus two members each with skill 1 and gear bonus 0.5 gives 2 + 3 =
			// 5.
			fireReduction = ModifyFireReduction(fireReduction);

			foreach (var cell in cellsToExtinguish) {
				bigFireGrid.StartExtinguishingCell(cell);
			}

			while (cellsToExtinguish.Count > 0) {
				if (unit.Squad.WaterAmount <= 0) {
					Abort();
					rtbTask = new RefillWaterTask(unit);
					// Either yields the refill enumerator to whoever drives this coroutine, or
					// queues refill and then a search for the burning scene nearest the unit's
					// current position; both paths end this task.
					if (yieldOutOfWaterTask || unit.CurrentTask is ExtinguishAnyGridFireTask) {
						yield return rtbTask.Execute();
					} else {
						unit.TryEnqueueTask(rtbTask);
						unit.TryEnqueueTask(new ExtinguishAnyGridFireTask(unit, bigFireGrid,
							bigFireGrid.GetNearestBurningScene(unit.transform.position)));
					}

					yield break;
				}

				// Reduction is split evenly over the working cells, while water use is based on
				// the full total. With 5 over 4 cells, each cell loses 1.25 per game second.
				var fireReductionPerCell = fireReduction / cellsToExtinguish.Count;
				var waterReduction = fireReduction * TimeController.GameTimeDelta *
				                     Config.instance.devConfig.fireParameters.waterPerFireGridReduction;

				foreach (var cell in cellsToExtinguish) {
					if (bigFireGrid.GetFire(cell) > 0) {
						bigFireGrid.DecreaseFire(cell, fireReductionPerCell * TimeController.GameTimeDelta);
						if (bigFireGrid.GetFire(cell) <= 0) {
							var levelData = LevelDataHelper.GetLevelData();
							if (levelData != null) {
								levelData.activeStatistics.SumExtingushedCells(1);
							}

							AchievementsGranter.IncreaseBigFireExtinguishCounter();
						}
					} else if (bigFireGrid.GetInitEnergy(cell) < initEnergyLimit / 2) {
						bigFireGrid.IncreaseInitEnergy(cell, fireReductionPerCell * TimeController.GameTimeDelta);
					}
				}

				// Rescans neighbours. Newly burning cells join the list, and cells drop out only
				// once their fire is out and their init energy has reached half the limit.
				foreach (var cell in surroundingCells) {
					if (bigFireGrid.GetFire(cell) > 0 && !cellsToExtinguish.Contains(cell)) {
						cellsToExtinguish.Add(cell);
						bigFireGrid.StartExtinguishingCell(cell);
					}

					if (bigFireGrid.GetFire(cell) <= 0 && bigFireGrid.GetInitEnergy(cell) >= initEnergyLimit / 2 &&
					    cellsToExtinguish.Contains(cell)) {
						cellsToExtinguish.Remove(cell);
						bigFireGrid.StopExtinguishingCell(cell);
					}
				}

				// The unit's own cell leaves the list as soon as its fire is out, with no
				// init-energy condition, and rejoins if it reignites.
				if (cellsToExtinguish.Contains(unitCell)) {
					if (bigFireGrid.GetFire(unitCell) <= 0) {
						cellsToExtinguish.Remove(unitCell);
						bigFireGrid.StopExtinguishingCell(unitCell);
					}
				}
				else if (bigFireGrid.GetFire(unitCell) > 0) {
					cellsToExtinguish.Add(unitCell);
					bigFireGrid.StartExtinguishingCell(unitCell);
				}

				unit.Squad.SubstractWater(waterReduction);

				// After the grace period, the unit cell gains initEnergyIncrease per game second
				// until it reaches initEnergyLimit, but only while the loop still runs.
				if (timeToSecureCell > 0f) timeToSecureCell -= TimeController.GameTimeDelta;
				else if (bigFireGrid.GetInitEnergy(unitCell) < initEnergyLimit) {
					bigFireGrid.IncreaseInitEnergy(unitCell,
						initEnergyIncrease * TimeController.GameTimeDelta);
				}

				yield return null;
			}

			// Skipped when the current task is ExtinguishAnyGridFireTask.
			if (Config.instance.devConfig.bigFire.unitMoveToNextFire &&
			    !(unit.CurrentTask is ExtinguishAnyGridFireTask)) {
				FindCellsToExtinguish();
			}

			unit.TurnOffSiren();
		}

		/// <summary>
		/// If any neighbour still burns, the same spot is queued again. Otherwise each non-burning
		/// cell in range is scored by the number of burning cells within its own range 1, and the
		/// highest score wins. The comparison is strict, so the first cell wins a tie, and a score
		/// of 0 queues nothing. Example: scores 2 and 3 pick the second cell.
		/// </summary>
		private void FindCellsToExtinguish() {
			foreach (var cell in surroundingCells) {
				if (bigFireGrid.GetFire(cell) > 0) {
					unit.EnqueueExtinguishFireTask(bigFireGrid, bigFireGrid.FireGridCellCenter(unitCell));
					return;
				}
			}

			Vector2Int? bestCell = null;
			var bestCornerCount = 0;
			var cornerCount = 0;
			foreach (var cell in bigFireGrid.FireGridCellsInRange(unitCell, 1)) {
				if (bigFireGrid.GetFire(cell) > 0) continue;
				foreach (var cellCorner in bigFireGrid.FireGridCellsInRange(cell, 1)) {
					if (bigFireGrid.GetFire(cellCorner) > 0) cornerCount++;
				}

				if (cornerCount > bestCornerCount) {
					bestCell = cell;
					bestCornerCount = cornerCount;
				}

				cornerCount = 0;
			}

			if (bestCell == null) return;

			unit.EnqueueExtinguishFireTask(bigFireGrid, bigFireGrid.FireGridCellCenter((Vector2) bestCell));
		}

		/// <summary>
		/// Adds every member's technical skill and FIRE gear bonus, plus the vehicle's
		/// firefighting-training bonus when that key is present, to the configured base.
		/// </summary>
		private float ModifyFireReduction(float fireReduction) {
			var reduction = fireReduction;
			var technicalSkillBonus = 0f;

			foreach (var teamMember in unit.Squad.members) {
				var technicalSkill = teamMember.technicalSkill;
				var bonusValue = teamMember.equippedGear.SumBonus(EquipmentBonus.FIRE);

				technicalSkillBonus += technicalSkill + bonusValue;
			}

			if (unit.Squad.vehicle.VehicleType.Bonuses.ContainsKey((int)VehicleBonus.FIREFIGHTING_TRAINING)) {
				technicalSkillBonus += unit.Squad.vehicle.VehicleType.Bonuses[(int)VehicleBonus.FIREFIGHTING_TRAINING];
			}

			reduction += technicalSkillBonus;

			return reduction;
		}
	}
}
