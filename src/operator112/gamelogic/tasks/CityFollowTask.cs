/*
 * Keeps a unit moving toward a followable target by getting a move task from the unit and running
 * it to completion, over and over unless told to stop once the target is reached. Road moves get a
 * parallel UpdatePathTask coroutine that re-plans toward the target, and they report each new path
 * node. UpdateTask and AttachToTarget swap the running move for a runner-path move or a
 * stick-to-target move. They replace the moving enumerator, and Execute's inner loop carries on
 * with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.operator112.utils;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class CityFollowTask : GenericTask
	{
		private Unit unit;

		private Scene scene;

		private IFollowable followedObject;

		private bool stopWhenFollowedObjectReached;

		private GenericTask move;

		private float distToGo;

		private UpdatePathTask updateTask;

		private IEnumerator updateRoutine;

		private IEnumerator moving;
		
		private RunningAwayTask runningAwayTask;

		private MapMoveTask.MaybeGraphNode currentNode;

		private MoveOnRunnersPathTask moveOnRunnersPath;

		public CityFollowTask(Unit unit, IFollowable followedObject, Scene scene = null, bool stopWhenFollowedObjectReached = false)
		{
			if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask)
			{
				Debug.LogError("CityFollowTask");
			}

			this.unit = unit;
			this.scene = scene;
			this.stopWhenFollowedObjectReached = stopWhenFollowedObjectReached;
			this.followedObject = followedObject;

			if (followedObject is TaskExecuter)
			{
				// Read once at construction and never refreshed if the target later changes task.
				runningAwayTask = followedObject.TaskExecuter.CurrentTask as RunningAwayTask;
			}
		}

		public override void Abort()
		{
			StopMoving();
		}

		public override IEnumerator Execute()
		{
			
			while (true)
			{
				StartMoving();

				moving = move.Execute();

				while (moving.MoveNext())
				{
					yield return moving.Current;
				}
				
				// A failed move condition or a lost target aborts the unit's whole current task,
				// not just this follow.
				if (!move.CheckExecutionConditions() || followedObject == null)
				{
					unit.AbortCurrentTask();
					yield break;
				}

				StopMoving();

				if (stopWhenFollowedObjectReached)
				{
					yield break;
				}

				yield return null;
			}
		}

		public void StartMoving()
		{
			move = unit.GetMoveTask(followedObject);

			var road = move as RoadMoveTask;
			if (road != null)
			{
				if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask)
				{
					Debug.LogError("CityFollowTask 222222StartMoving");
				}

				road.SetNewPathNodeAction(OnNewPathNode);

				updateTask = new UpdatePathTask(road, scene);
				updateRoutine = updateTask.Execute();
				unit.StartCoroutine(updateRoutine);
				if (unit.GetTaskExecuter().CurrentTask is ExtinguishAnyGridFireTask)
				{
					road.checkLastNodeDistance = false;
				}
			}
		}

		public void OnNewPathNode(MapMoveTask.MaybeGraphNode graphNode)
		{
			currentNode = graphNode;
		}

		public void StopMoving()
		{
			if (move != null)
			{
				move.Abort();
			}

			if (updateRoutine != null)
			{
				unit.StopCoroutine(updateRoutine);
			}

			if (updateTask != null)
			{
				updateTask.Abort();
			}

			if (moveOnRunnersPath != null)
			{
				moveOnRunnersPath.Abort();
			}
		}

		public Func<float> GetSpeedFunc()
		{
			return () => unit.EffectiveSpeed;
		}
		
		public void UpdateTask()
		{
			if (updateTask != null)
			{
				// If the chaser's latest path node lies on the runner's escape path, the chaser
				// switches to moving along that path from the matching index; otherwise the update
				// task searches again toward the target's node.
				if (runningAwayTask != null && currentNode != null && runningAwayTask.ContainsNode(currentNode))
				{
					StopMoving();
					// With updateTask cleared, later UpdateTask calls take the runner-path branch
					// and only refresh that path.
					updateTask = null;
					moveOnRunnersPath = new MoveOnRunnersPathTask(unit.GetTaskExecuter(), runningAwayTask, runningAwayTask.MyPath.IndexOf(currentNode), true);
					move = moveOnRunnersPath;
					moving = move.Execute();
					
					unit.SetStatus(UnitStatusType.CHASING);
				}
				else
				{
					updateTask.SearchForNewPath(followedObject.AttachedToNode, null);
				}
			}
			
			else if (moveOnRunnersPath != null)
			{
				moveOnRunnersPath.UpdatePath();
			}
		}

		public void AttachToTarget()
		{
			// Only road, runner-path and water moves are replaced, so calling this again once the
			// chaser is already sticking does nothing.
			if (move is RoadMoveTask || move is MoveOnRunnersPathTask
			    || move is WaterMoveTask)
			{
				StopMoving();
				updateTask = null;
				moveOnRunnersPath = null;

				move = new StickToTargetTask(unit, followedObject);
				moving = move.Execute();
				
				unit.SetStatus(UnitStatusType.CHASING);
			}
		}
	}
}
