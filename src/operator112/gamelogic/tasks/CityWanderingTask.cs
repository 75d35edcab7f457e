/*
 * Keeps a horde scene movement running toward road points forever, with an optional first run
 * toward the road point nearest an initial offset. Each cycle prefers the target seeker's current
 * collider position and otherwise takes a road point from the city area. Break restarts the whole
 * task on the executer when the seeker's target has changed or become invalid, dropping the
 * initial offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.pathfinding;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class CityWanderingTask : GenericTask
	{
		private RunningAwayTask runningAway;
		private RunningAwayTask runningAway2;
		
		private SceneMovement movement;

		private Vector3? initTarget;

		private HordeTargetSeeker targetSeeker;
		private Collider targetTransform;

		public CityWanderingTask(SceneMovement movement, Vector3? initTarget, HordeTargetSeeker targetSeeker)
		{
			this.movement = movement;
			this.initTarget = initTarget;
			this.targetSeeker = targetSeeker;
			// Gives the seeker a reference back to this task.
			targetSeeker.CityWanderingTask = this;
		}

		public override void Abort()
		{
			if (runningAway != null)
			{
				runningAway.Abort();
			}

			if (runningAway2 != null)
			{
				runningAway2.Abort();
			}
		}

		public void Break()
		{
			if (runningAway != null) {
				// Restarts when there was no target this cycle but the seeker now has one, or when
				// the current target is no longer valid; && binds before ||.
				if (targetTransform == null && targetSeeker.GetTarget() != null
				    || !targetSeeker.IsTargetValid(targetTransform)) {
					runningAway.Abort();

					movement.GetTaskExecuter().AbortAllTasks();
					initTarget = null;
					movement.GetTaskExecuter().EnqueueTask(this);
				}
			}
		}

		public override IEnumerator Execute()
		{
			Location target = null;

			if (initTarget != null)
			{
				// initTarget is an offset added to the current position, not an absolute point.
				target = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetClosestPoiOfTypeByDistance(PoiType.ROAD,
					movement.transform.position + initTarget.Value);
			}

			if (target != null && !target.unknown)
			{
				runningAway2 = new RunningAwayTask(movement, target.position, false, false);
				yield return runningAway2.Execute();
			}

			while (true)
			{
				target = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetPoiOfType(PoiType.ROAD);
				
				targetTransform = targetSeeker.GetTarget();
				if (targetTransform != null)
				{
					runningAway = new RunningAwayTask(movement, targetTransform.transform.position, false, false);
				}
				else
				{
					runningAway = new RunningAwayTask(movement, target.position, false, false);
				}

				yield return runningAway.Execute();
	
				// Yields one frame between consecutive runs.
				yield return null;
			}
		}
	}
}
