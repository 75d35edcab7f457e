/*
 * Sends a unit with its siren on to an incident scene. Unless the scene is on the move, the unit
 * registers in unitsOnWay, drives there, then waits until every police unit still on the way is
 * close to it. Only one unit in a waiting group reports on the radio. The unit then unregisters,
 * optionally logs the dispatcher's order, and queues the task that solves the incident.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.util;
using com.drarezo.operator112.units;
using UnityEngine;
using com.drarezo.operator112.units.unitStates;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class GoToTheSceneAndWaitTask : ITask
	{
		public GoToTheSceneAndWaitTask(Scene scene, Unit unit, string dispatcherName = null)
		{
			this.scene = scene;
			this.unit = unit;
			this.dispatcherName = dispatcherName;
			this.radio = false;
		}

		public void Abort()
		{
			if (this.move != null)
			{
				this.move.Abort();
			}
			// Unregisters the unit and raises the change event so listeners drop it from the
			// on-the-way count.
			if (this.scene.unitsOnWay.Contains(this.unit))
			{
				this.scene.unitsOnWay.Remove(this.unit);
				this.scene.InvokeUnitsOnWayChanged(this.unit.Squad.Type);
			}
		}

		public bool CheckExecutionConditions()
		{
			return this.unit != null && this.scene != null;
		}

		public IEnumerator Execute()
		{
			this.unit.TurnOnSiren();
			if (!this.scene.onMove)
			{
				this.scene.unitsOnWay.Add(this.unit);
				this.scene.InvokeUnitsOnWayChanged(this.unit.Squad.Type);
				this.move = this.unit.GetMoveTask(this.scene.IncidentScene.Location.position, false, false);
				this.unit.SetStatus(UnitStatusType.GOING_TO_INCIDENT);
				IEnumerator moving = this.move.Execute();
				while (moving.MoveNext())
				{
					// The scene can become null mid-drive; the move is then aborted and the loop
					// left.
					if (this.scene != null)
					{
						yield return moving.Current;
					}
					else
					{
						this.move.Abort();
						break;
					}
				}
				this.move = null;
				// unitsOnWay still holds this unit at distance zero, so only other police units
				// can hold it back. MIN_DISTANCE is compared with the squared distance: 0.03 means
				// within about 0.17.
				for (; ; )
				{
					bool backupArrived = true;
					foreach (Unit u in this.scene.unitsOnWay)
					{
						if (u.Squad.Type == ManagementObject.ObjectType.POLICE && Vector3.SqrMagnitude(this.unit.transform.position - u.transform.position) > GoToTheSceneAndWaitTask.MIN_DISTANCE)
						{
							backupArrived = false;
							break;
						}
					}
					if (backupArrived)
					{
						break;
					}
					// radio is public so waiting units can see each other's flag; if another unit
					// has already reported, this one marks itself without reporting, so the group
					// reports once.
					if (!this.radio)
					{
						foreach (Unit u in this.scene.unitsOnWay)
						{
							GoToTheSceneAndWaitTask ts = u.CurrentTask as GoToTheSceneAndWaitTask;
							if (ts != null && ts.radio)
							{
								this.radio = true;
							}
						}
					}
					if (!this.radio)
					{
						this.radio = true;
						this.unit.TellOnRadioWaitingForBackup();
					}
					yield return null;
				}
				this.scene.unitsOnWay.Remove(this.unit);
				this.scene.InvokeUnitsOnWayChanged(this.unit.Squad.Type);
			}
			if (this.dispatcherName != null)
			{
				this.scene.IncidentScene.AddAarFormat("aar_squad_order_solve", new object[]
				{
					this.dispatcherName,
					this.unit.Squad.Name,
					this.scene.IncidentScene.Name
				});
			}
			// Queued in every case, including when the scene was on the move and the drive and
			// wait were skipped.
			this.unit.EnqueueSolveIncidentTask(this.scene, false, true);
		}

		public void TaskEnded()
		{
		}

		public void TaskStarted()
		{
		}

		private Scene scene;

		private Unit unit;

		private string dispatcherName;

		private ITaskWithDestination move;

		public bool radio;

		private static float MIN_DISTANCE = 0.03f;
	}
}
