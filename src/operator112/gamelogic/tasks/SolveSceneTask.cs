/*
 * Sends a unit to a scene and keeps it there until the scene's onsite part disappears. Execute
 * chases a moving scene whose movement is on the move, makes a map move to the movement's node for
 * a moving scene that is not, or moves to the incident location; after arrival it waits for any
 * rolling conversation, enforces the onsite unit limit, triggers the interaction and enters the
 * squad onsite. The scene's unitsOnWay collection is shared state: TaskStarted adds the unit,
 * while arrival, TaskEnded and Abort remove it, each followed by InvokeUnitsOnWayChanged. As an
 * ITaskWithDestination it points callers at the scene until the scene has ended.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class SolveSceneTask : ITask, ITaskWithDestination
	{
		public Scene scene;

		private Unit unit;

		private ITaskWithDestination move;

		private ChaseTask chase;

		private Squad squad;

		private SquadObject squadObject;

		/// <summary>
		/// When false, Execute skips all movement and goes straight to the arrival checks.
		/// </summary>
		private readonly bool moveToIncidentBeforeSolving;

		/// <summary>
		/// True only while the unit sits in the onsite loop of Execute.
		/// </summary>
		private bool enteredOnsite;

		private Vector3 lastScenePosition;

		/// <summary>
		/// Static, so shared by every instance; Execute sets it false for the two incident ids
		/// checked below, and nothing here sets it back.
		/// </summary>
		public static bool SolveSceneTaskCheckLastNodeIsCloseToTargetCheck = true;

		public bool PathFailed => false;

		public bool IsMoving => move != null || chase != null;

		public SolveSceneTask(Unit unit, Scene scene, Squad squad, bool moveToIncidentBeforeSolving = true)
		{
			this.scene = scene;
			this.unit = unit;
			this.squad = squad;
			this.moveToIncidentBeforeSolving = moveToIncidentBeforeSolving;
		}

		public bool CheckExecutionConditions()
		{
			return true;
		}

		public Vector3 GetDestination()
		{
			// Falls back to the unit's own position once the scene is gone or ended, so no path is
			// drawn.
			if (scene != null && ShouldDrawPath())
			{
				return scene.transform.position;
			}
			return unit.transform.position;
		}

		public bool CanMove()
		{
			if (scene.onMove && scene.sceneMovement.onMove)
			{
				return true;
			}
			return false;
		}

		public bool ShouldDrawPath()
		{
			if (scene == null)
			{
				return false;
			}
			return !scene.Ended;
		}

		public void TaskStarted()
		{
			if (scene != null && unit != null)
			{
				scene.unitsOnWay.Add(unit);
				scene.InvokeUnitsOnWayChanged(unit.Squad.Type);
			}
		}

		/// <summary>
		/// Clears the unit's solving-scene tag before the null check on scene.
		/// </summary>
		public void TaskEnded()
		{
			unit.tagStacker.SolvingScene = null;
			unit.tagStacker.UpdateHighlight();
			if (scene != null && unit != null)
			{
				scene.unitsOnWay.Remove(unit);
				scene.InvokeUnitsOnWayChanged(unit.Squad.Type);
			}
			unit.hordeBlock = false;
		}

		/// <summary>
		/// Stops any inner chase or move, releases every search grid for search scenes, and logs a
		/// cancellation in the after-action report only if the unit was still on its way. TaskEnded
		/// at the end repeats the unitsOnWay removal and notification.
		/// </summary>
		public void Abort()
		{
			if (chase != null)
			{
				chase.Abort();
			}
			if (move != null)
			{
				move.Abort();
			}
			if (scene != null && scene.sceneType == Scene.SceneType.SEARCH)
			{
				scene.search.mainSceneIsResolving = false;
				foreach (SearchGrid searchGrid in scene.search.GetSearchGrids())
				{
					searchGrid.LeftGrid(unit);
				}
			}
			if (scene != null && unit != null)
			{
				if (scene.unitsOnWay.Contains(unit))
				{
					scene.IncidentScene.AddAarFormat("aar_squad_cancelled", unit.Squad.Name, scene.IncidentScene.Name);
				}
				scene.unitsOnWay.Remove(unit);
				scene.InvokeUnitsOnWayChanged(unit.Squad.Type);
			}
			unit.hordeBlock = false;
			TaskEnded();
		}

		public IEnumerator Execute()
		{
			if (scene == null || !unit.CanGoToLocation(scene.IncidentScene.Location))
			{
				// The unable radio line is skipped for units controlled by the dispatcher.
				if (!unit.ControlledByDispatcher)
				{
					unit.TellOnRadioUnable();
				}
				yield break;
			}
			// Once a unit is committed, the scene leaves the new incidents panel, even if the
			// interaction check below stops the task.
			MonoBehaviourSingleton<GameManager>.instance.InGameUI.newIncidentsButtonsPanel.RemoveScene(scene);
			if (scene.SceneInteraction is NoSolvableSceneInteraction)
			{
				yield break;
			}
			if (unit == null)
			{
				yield break;
			}
			unit.TurnOnSiren();
			if (moveToIncidentBeforeSolving)
			{
				if (scene.onMove)
				{
					if (scene.sceneMovement.onMove)
					{
						chase = new ChaseTask(unit, scene.sceneMovement, scene.sceneMovement.easyCatch);
						unit.SetStatus(UnitStatusType.CHASING);
						IEnumerator chasing = chase.Execute();
						while (chasing.MoveNext())
						{
							// Leaving the chase early does not call Abort, unlike the move
							// branches.
							if (scene == null || !chase.CheckExecutionConditions())
							{
								yield break;
							}
							yield return chasing.Current;
						}
					}
					else
					{
						move = unit.GetMoveTask(scene.sceneMovement.AttachedToNode, true, false);
						unit.SetStatus(UnitStatusType.GOING_TO_INCIDENT);
						IEnumerator moving2 = move.Execute();
						if (scene.GetIncidentId() == "c_op_backup")
						{
							SolveSceneTaskCheckLastNodeIsCloseToTargetCheck = false;
						}
						if (scene.GetIncidentId() == "c_op_arrival_unit")
						{
							SolveSceneTaskCheckLastNodeIsCloseToTargetCheck = false;
						}
						while (moving2.MoveNext())
						{
							if (scene == null)
							{
								Abort();
								yield break;
							}
							yield return moving2.Current;
						}
					}
				}
				else
				{
					move = unit.GetMoveTask(scene.IncidentScene.Location.position, true, false);
					unit.SetStatus(UnitStatusType.GOING_TO_INCIDENT);
					IEnumerator moving = move.Execute();
					while (moving.MoveNext())
					{
						if (scene == null)
						{
							unit.TellOnRadioOrderCancelled();
							Abort();
							yield break;
						}
						yield return moving.Current;
					}
				}
			}
			// After moving, stops if the move's own conditions no longer hold or a map path
			// failed.
			if ((moveToIncidentBeforeSolving && move != null && !move.CheckExecutionConditions()) || (move is MapMoveTask && (move as MapMoveTask).PathFailed))
			{
				Abort();
				yield break;
			}
			move = null;
			chase = null;
			// Arrival ends the on-the-way state before the Onsite check below.
			scene.unitsOnWay.Remove(unit);
			scene.InvokeUnitsOnWayChanged(unit.Squad.Type);
			if (scene != null && scene.Onsite != null)
			{
				if (scene.IncidentScene.incident.conversation != null)
				{
					scene.IncidentScene.incident.conversation.canTriggerOnArrive = true;
					// Waits frame by frame until the conversation stops rolling.
					while (scene.IncidentScene.incident.conversation.rolling)
					{
						yield return null;
					}
				}
				// Counts squads before this one enters and compares with >, so with a limit of 5
				// and 5 squads present the unit still enters and makes it 6, while 6 present
				// refuses it.
				if (scene.Onsite.squads.Count > Singleton<Config>.instance.devConfig.game.OnSiteUnitLimit)
				{
					unit.TellOnRadioTooManyUnitOnSite();
					Abort();
					yield break;
				}
				Debug.Log("Solving scene " + scene.IncidentScene.id + " in " + scene.incident.name);
				unit.SetStatus(UnitStatusType.SOLVING_INCIDENT);
				scene.TriggerInteraction();
				unit.tagStacker.SolvingScene = scene;
				unit.tagStacker.UpdateHighlight();
				// A unit already onsite stops here without entering again and without
				// OnTaskFinish.
				if (unit.atOnsite != null)
				{
					yield break;
				}
				squadObject = scene.Onsite.SquadEnter(squad, unit);
				if (squadObject != null)
				{
					enteredOnsite = true;
					// Loops once per frame until the onsite part is removed, driving every search
					// grid each frame for search scenes.
					while (scene.Onsite != null)
					{
						if (scene.search != null && scene.sceneType == Scene.SceneType.SEARCH)
						{
							scene.search.mainSceneIsResolving = true;
							List<SearchGrid> searchGrids = scene.search.GetSearchGrids();
							for (int i = 0; i < searchGrids.Count; i++)
							{
								if (searchGrids.Count > i)
								{
									searchGrids[i].SearchingLoop(unit, mainScene: true);
								}
							}
						}
						yield return null;
					}
					enteredOnsite = false;
					unit.TellOnRadioResolved();
					// A fire squad below tank capacity queues a refill unless one is already next
					// in its queue.
					if (SquadInfo.IsFire(squad) && squad.WaterAmount < squad.VehicleType.WaterCapacity && !unit.GetTaskExecuter().IsNextTaskOfType<RefillWaterTask>())
					{
						RefillWaterTask task = new RefillWaterTask(unit);
						unit.TryEnqueueTask(task);
					}
				}
				unit.hordeBlock = false;
				// Reached only when the scene had an onsite part; otherwise Execute ends without
				// this call.
				unit.GetTaskExecuter().OnTaskFinish();
			}
		}
	}
}
