/*
 * Makes a unit chase another task executer across the city, leaving the actual movement to a
 * CityFollowTask coroutine while this task re-plans and decides when the target is caught. Each
 * outer cycle waits for a fixed time, and every step of that wait checks whether the chaser is
 * within catch range or on the same node. Once in range, a qualifying chaser either finishes by
 * driving onto the target or advances by sticking to it, wearing down the target's max speed. When
 * a static count of advanced chases reaches the configured maximum, further in-range chases count
 * as caught instead.
 */
using System;
using System.Collections;
using Pathfinding;
using UnityEngine;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class ChaseTask : GenericTask, ITaskWithDestination
	{
		private Unit unit;

		private Scene scene;

		private IHasTaskExecuter followedObject;

		private TaskExecuter followedExecuter;

		private CityFollowTask follow;

		private IEnumerator followTask;

		private float timeToChangeDirection;

		private float longerDistanceTime = 20f;

		private float ShorterDistanceTime = 5f;

		private float stopChanceDistance = 0.5f;

		private bool aborted;
		private float baseUnitMaxSpeed;

		private bool easyCatch = false;

		public ChaseTask(Unit unit, IHasTaskExecuter followedObject, bool easyCatch = false)
		{
			this.unit = unit;
			this.followedObject = followedObject;
			followedExecuter = followedObject.GetTaskExecuter();
			this.easyCatch = easyCatch;

			if (followedObject is SceneMovement)
			{
				var sceneMovement = (SceneMovement) followedObject;
				// Both handlers are removed again in Abort, so each subscription lasts only until
				// the chase aborts.
				sceneMovement.SceneEnd += Abort;
				sceneMovement.SceneEnd += TaskEnded;
				scene = sceneMovement.Scene;
			}

			// Saved so the chaser's max speed can be restored after it has been capped below the
			// target's speed.
			baseUnitMaxSpeed = unit.GetTaskExecuter().maxSpeed;
		}
		
		public bool PathFailed
		{
			get;
			set;
		}

		public override void Abort()
		{
			if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask)
			{
				Debug.LogError("ChaseTask Abort");
			}
			SetBaseUnitMaxSpeed();

			// Only when at most one unit is still on its way does the scene resume decreasing its
			// time to react; otherwise the flag is left as it is.
			if (scene != null && scene.unitsOnWay.Count <= 1)
			{
				scene.stopDecreasingTimeToReact = false;
			}

			StopFollowing();
			aborted = true;

			if (followedObject is SceneMovement)
			{
				var sceneMovement = (SceneMovement) followedObject;
				sceneMovement.SceneEnd -=Abort;
				sceneMovement.SceneEnd -=TaskEnded;
			}
		}
		
		public void StopFollowing ()
		{
			if (followTask != null)
			{
				unit.StopCoroutine(followTask);
			}

			if (follow != null)
			{
				follow.Abort();
			}
		}

		public override bool CheckExecutionConditions()
		{
			if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask)
			{
				Debug.LogError("CheckExecutionConditions");
			}
			
			// A missing executer aborts at once, so a false result also restores speed and stops
			// the follow coroutines.
			if (followedExecuter == null)
			{
				Abort();
			}
			return followedExecuter != null;
		}

		public Vector3 GetDestination ()
		{
			return followedExecuter.transform.position;
		}

		public bool CanMove ()
		{
			// unit is always allowed to move
			return true;
		}

		public bool ShouldDrawPath ()
		{
			return followedExecuter != null;
		}
		/// <summary>
		/// Shared by all chases. It counts chases in the advanced state, and wasAdvanced makes each
		/// chase add itself at most once.
		/// </summary>
		private static int countAdvanced= 0;
		private bool wasAdvanced = false;

		public static void ResetCountAdvanced()
		{
			countAdvanced = 0;
		}

		public override IEnumerator Execute()
		{
			var timeSinceLastDecrease = 0f;
			var caught = false;
			follow = new CityFollowTask(unit, followedExecuter, scene);
			followTask = follow.Execute();
			unit.StartCoroutine(followTask);

			while (!caught)
			{
				if (followedExecuter == null)
				{
					yield break;
				}

				var distanceToTarget = Vector3.Distance(unit.transform.position, followedExecuter.transform.position);
				var halfMapLength = MonoBehaviourSingleton<GameManager>.instance.cityGameObject.gridSpanW*Singleton<Config>.instance.devConfig.cityGeometry.quadSize /2;
				// Example: gridSpanW 40 and quadSize 10 give 200, so a target 250 away gets the
				// 20-second wait and one 150 away gets the 5-second wait.
				if (distanceToTarget >= halfMapLength)
				{
					timeToChangeDirection = longerDistanceTime;
				}
				else
				{
					timeToChangeDirection = ShorterDistanceTime;
				}
				var wait = new WaitTask(timeToChangeDirection);
				IEnumerator waiting = wait.Execute();

				// The wait is stepped by hand instead of being yielded whole, so the catch check
				// runs on every step of it.
				while (waiting.MoveNext())
				{
					if (followedExecuter == null)
					{
						yield break;
					}

					if (unit.IsInCaughtRange(followedExecuter.transform.position) ||
					    unit.AttachedToNode == followedExecuter.AttachedToNode)
					{
						if (scene != null)
						{
							scene.stopDecreasingTimeToReact = true;
						}
						// A normal catch needs a police or army unit, or a scene the player
						// reacted to, and the scene must not be scripted; easyCatch bypasses all
						// of these.
						if (((unit.Squad.Type == ManagementObject.ObjectType.POLICE ||
							  unit.Squad.Type == ManagementObject.ObjectType.ARMY || (scene != null && scene.playerReacted)) &&
						    (scene == null || !scene.IncidentScene.scripted)) || this.easyCatch)
						{
							if (easyCatch || countAdvanced >= Singleton<Config>.instance.devConfig.optimizationConfig.maxChaseTaskAdvanced || followedExecuter.maxSpeed < 0)
							{
								// Frees this chase's slot in the shared counter before finishing.
								if (wasAdvanced)
								{
									countAdvanced--;
								}
								caught = true;

								if (followedObject is SceneMovement)
								{
									((SceneMovement) followedObject).StopMoving();
								}
								

								StopFollowing();

								var t = unit.GetTaskExecuter();
								var tl = new System.Collections.Generic.List<Vector3>();
								tl.Add(unit.transform.position);
								tl.Add(followedExecuter.transform.position);
								// The last leg is a two-point move from the chaser to the target's
								// current spot, run to completion before Abort and TaskEnded.
								var moveToScene = new Vector3MoveTask(t, tl, null, true);
								
								yield return moveToScene.Execute();	
								
																
								Abort();
								TaskEnded();
								yield break;
							}
							else
							{
								var firstAdvance = !wasAdvanced;
								wasAdvanced = true;
								// The chaser sticks to the target only when it is at least as
								// fast; a slower chaser keeps following by path but still counts
								// as advanced.
								if (unit.GetTaskExecuter().speed >= followedExecuter.speed)
								{
									follow.AttachToTarget();
								}
								if (firstAdvance)
								{
									countAdvanced++;
								}
							}



							if (Singleton<Config>.instance.devConfig.debuggingConfig.showSpeedReduction)
							{
								Debug.LogWarningFormat("Time since last decrease: {0}",
									Time.realtimeSinceStartup - timeSinceLastDecrease);
								timeSinceLastDecrease = Time.realtimeSinceStartup;

								Debug.LogWarningFormat("Speed : {0} Speed reduced by : {1}",
									MetricUnits.ToNormalKmH(followedExecuter.maxSpeed),
									MetricUnits.ToNormalKmH(
										MetricUnits.KmH(unit.Squad.VehicleType.ChaseProficiency)));
							}

							// The target's max speed drops by the vehicle's chase proficiency only
							// while the target is near its attached node (squared distance under
							// 0.2) or the scene is on water.
							if (Vector3.SqrMagnitude(followedExecuter.transform.position - followedExecuter.AttachedToNode) < 0.2f || (scene != null && scene.IncidentScene.Location != null && scene.IncidentScene.Location.IsOnWater) )
							{
								followedExecuter.maxSpeed -= MetricUnits.KmH(unit.Squad.VehicleType.ChaseProficiency);
							}
						}

						// Caps the chaser at 90% of the target's max speed. For example, a target
						// at 20 and a chaser at 30 leave the chaser at 18. Once the target's max
						// speed is zero or less, the base speed comes back.
						if (followedExecuter.maxSpeed > 0)
						{
							if (followedExecuter.maxSpeed <= unit.GetTaskExecuter().maxSpeed)
							{
								unit.GetTaskExecuter().maxSpeed = followedExecuter.maxSpeed*0.9f;
							}
						}
						else
						{
							SetBaseUnitMaxSpeed();
						}
					}
					else
					{
						SetBaseUnitMaxSpeed();
						// Out of catch range but within 0.5 of a scene target that is moving, the
						// target is asked to check whether it should stop.
						if (distanceToTarget <= stopChanceDistance && followedObject is SceneMovement)
						{
							var sceneMovement = (SceneMovement) followedObject;
							if (sceneMovement.onMove)
							{
								sceneMovement.CheckIfStop();
							}
						}
					}

					yield return waiting.Current;
				}

				SetBaseUnitMaxSpeed();
				if (!aborted)
				{
					// ChaseTaskFollowUpdateTask reads true only for the duration of this
					// UpdateTask call.
					chaseTaskFollowUpdateTask = true;
					follow.UpdateTask();
					chaseTaskFollowUpdateTask = false;
				}
			}
		}

		private static bool chaseTaskFollowUpdateTask;
		
		public static bool ChaseTaskFollowUpdateTask
		{
			get { return chaseTaskFollowUpdateTask; }
		}

		private void SetBaseUnitMaxSpeed ()
		{
			unit.GetTaskExecuter().maxSpeed = baseUnitMaxSpeed;
		}
	}
}
