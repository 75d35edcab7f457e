/*
 * Moves a unit along a water-aware path. Execute runs a SeekPathTask, joins its up to three result
 * legs into one point list and hands that list to a PathMoveTask, which it then steps frame by
 * frame. While the unit moves, a squad whose vehicle holds water refills whenever the unit stands
 * inside a water district. In management mode the path can be replaced by a jump to the navmesh
 * node nearest the target, and on arrival the squad's assigned positions are recorded. When built
 * with a followed object, a parallel coroutine seeks again as that object moves and swaps the new
 * path into the same move task.
 */
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class WaterMoveTask : GenericTask, ITaskWithDestination
	{
		/// <summary>
		/// Passed as the index argument to every SeekPathTask this task creates, both the first
		/// seek and the follow re-seeks.
		/// </summary>
		public const int WATER_INDEX = 1;
		/// <summary>
		/// Compared against squared distances, so a value of 0.1 means the target must move about
		/// 0.32 units before a new seek starts.
		/// </summary>
		public const float DISTANCE_TO_UPDATE_FOLLOW = 0.1f;

		private IHasTaskExecuter taskExecuter;
		public bool PathFailed { get; private set; }
		/// <summary>
		/// Created by Execute and read later by Abort, GetDestination, CheckExecutionConditions and
		/// FollowRoutine; until then it is null.
		/// </summary>
		private SeekPathTask? seek;

		private Vector3 target;
		private PathMoveTask<Vector3>? moveTask;
		private bool drawLine;
		private bool assignDispatcherPosition;

		/// <summary>
		/// Set only by the IFollowable constructor; when it is null, Execute never starts the
		/// follow coroutine.
		/// </summary>
		private IFollowable? followedOjbect;
		private Coroutine? followingRoutine;
		private bool waterRoadUnit;
		public bool fromPatrolTask;

		public WaterMoveTask(IHasTaskExecuter taskExecuter, Vector3 target, bool _waterRoadUnit = true, bool drawLine = true, bool _fromPatrolTask = false, bool assignDispatcherPosition = false)
		{
			fromPatrolTask = _fromPatrolTask;
			this.taskExecuter = taskExecuter;
			this.target = target;
			this.drawLine = drawLine;
			this.waterRoadUnit = _waterRoadUnit;
			this.assignDispatcherPosition = assignDispatcherPosition;
		}

		/// <summary>
		/// Captures the followed object's position once as the initial target; fromPatrolTask and
		/// assignDispatcherPosition keep their default false.
		/// </summary>
		public WaterMoveTask(IHasTaskExecuter taskExecuter, IFollowable target, bool _waterRoadUnit, bool drawLine = true)
		{
			this.taskExecuter = taskExecuter;
			this.target = target.transform.position;
			this.drawLine = drawLine;
			this.waterRoadUnit = _waterRoadUnit;
			followedOjbect = target;
		}

		/// <summary>
		/// Stops whatever Execute has started so far; the coroutine is stopped only while its
		/// executer object still exists.
		/// </summary>
		public override void Abort()
		{
			if (seek != null)
				seek.Abort();

			if (moveTask != null)
				moveTask.Abort();

			if (followingRoutine != null)
			{
				if (taskExecuter.GetTaskExecuter() != null)
				{
					taskExecuter.GetTaskExecuter().StopCoroutine(followingRoutine);
				}
			}
		}

		/// <summary>
		/// The path points are already world positions, so they pass to PathMoveTask unchanged.
		/// </summary>
		static Func<Vector3, Vector3> IDENTITY = v => v;
		/// <summary>
		/// Returns a closure rather than a number, so speed changes made during the move apply at
		/// once.
		/// </summary>
		public Func<float> GetSpeedFunc()
		{
			Unit unit = taskExecuter as Unit;
			if (unit != null)
			{ return () => { return unit.EffectiveSpeed; }; }
			else
			{ return () => { return taskExecuter.GetTaskExecuter().EffectiveSpeed; }; }
		}

		public override IEnumerator Execute()
		{
			seek = new SeekPathTask(
				taskExecuter.GetTaskExecuter().GetComponent<Seeker>(),
				taskExecuter.GetTaskExecuter().transform.position,
				target, WATER_INDEX, waterRoadUnit, fromPatrolTask);

			yield return seek.Execute();
			// A null or errored first leg sets PathFailed, and no move task is built.
			if (seek.Result != null && !seek.Result.error)
			{
				var path = seek.Result.path;
				var vectorPath = seek.Result.vectorPath;
				if (seek.Result2 != null)
				{
					path.Concat(seek.Result2.path);
					vectorPath.Concat(seek.Result2.vectorPath);
				}
				if (seek.Result3 != null)
				{
					path.Concat(seek.Result3.path);
					vectorPath.Concat(seek.Result3.vectorPath);
				}
				// The vectorPath passed here is the same list object as seek.Result.vectorPath. If
				// that list is rewritten, the move task built below starts from the rewritten
				// points.
				CheckManagementTeleport(path, vectorPath);
				// Result3 is joined only when Result2 also has points, so the legs are always used
				// in order.
				if (seek.Result2 != null && seek.Result2.vectorPath != null)
				{
					if (seek.Result3 != null && seek.Result3.vectorPath != null)
					{
						moveTask = new PathMoveTask<Vector3>(taskExecuter, seek.Result.vectorPath.Concat(seek.Result2.vectorPath).Concat(seek.Result3.vectorPath), IDENTITY, GetSpeedFunc(), drawLine);
					}
					else
					{
						moveTask = new PathMoveTask<Vector3>(taskExecuter, seek.Result.vectorPath.Concat(seek.Result2.vectorPath), IDENTITY, GetSpeedFunc(), drawLine);
					}
				}
				else
				{
					moveTask = new PathMoveTask<Vector3>(taskExecuter, seek.Result.vectorPath, IDENTITY, GetSpeedFunc(), drawLine);
				}

				if (followedOjbect != null)
				{
					followingRoutine = taskExecuter.GetTaskExecuter().StartCoroutine(FollowRoutine());
				}

				// The move is stepped by hand instead of yielded whole, so the water refill check
				// can run after every step.
				IEnumerator moveEnumerator = moveTask.Execute();

				var unit = default(Unit);
				var squad = default(Squad);
				var addWaterOnMove = false;
				if (taskExecuter is Unit)
				{
					unit = taskExecuter as Unit;
					squad = unit.Squad;
					if (squad != null && unit.Squad.VehicleType != null)
					{
						addWaterOnMove = unit.Squad.VehicleType.WaterCapacity > 0;
					}
				}
				while (moveEnumerator.MoveNext())
				{ 
					yield return moveEnumerator.Current;
					// Refilling stops once WaterAmount reaches the vehicle's WaterCapacity. Squads
					// with no vehicle type or a zero capacity never refill.
					if (addWaterOnMove&&squad!=null && squad.WaterAmount < squad.VehicleType.WaterCapacity)
					{
						bool isOnWater = GameManager.instance.CityArea.GetWaterDistrictForPoint(new Vector2(unit.transform.position.x, unit.transform.position.z)) != null;
						if (isOnWater)
						{
							// The refill is scaled by game time. For example, a refill amount of 5
							// with a GameTimeDelta of 0.2 adds 1 unit for that step.
							squad.AddWater(Config.instance.devConfig.fireParameters.waterRefillAmount * TimeController.GameTimeDelta);
						}
					}
				}
				// Runs only after the move enumerator has finished. The follow coroutine is
				// stopped after this point, so it cannot change the path during the arrival
				// bookkeeping.
				OnTargetReached();

				if (followingRoutine != null)
				{
					if (taskExecuter.GetTaskExecuter() != null)
					{
						taskExecuter.GetTaskExecuter().StopCoroutine(followingRoutine);
					}
				}
			}
			else
			{
				PathFailed = true;
			}
		}

		/// <summary>
		/// Both records apply only to Unit executers: in management mode the squad's
		/// AssignedToPlace is set, and with assignDispatcherPosition the squad's
		/// DispatcherAssignedToPlace is set as well.
		/// </summary>
		public void OnTargetReached()
		{
			if (GameManager.instance != null && GameManager.instance.GameMode == GameMode.MANAGEMENT)
			{
				Unit unit = taskExecuter as Unit;

				if (unit != null)
				{
					unit.Squad.AssignedToPlace = unit.transform.position;
				}
			}

			if (assignDispatcherPosition)
			{
				Unit unit = taskExecuter as Unit;

				if (unit != null)
				{
					unit.Squad.DispatcherAssignedToPlace = unit.transform.position;
				}
			}
		}

		/// <summary>
		/// This runs only in management mode and only for squads that IsWaterRoadUnit reports as
		/// water road units. For those, the jump branch is entered only while shouldTeleport stays
		/// false. That requires the last path point to lie in a water district and seek.PathFailed2
		/// to be true. For every other unit, the jump branch is always tried.
		/// </summary>
		public void CheckManagementTeleport(List<GraphNode> path, List<Vector3> vectorPath)
        {
			if (GameManager.instance != null && GameManager.instance.GameMode == GameMode.MANAGEMENT)
            {
				NNConstraint constraint = new NNConstraint();
				bool shouldTeleport = false;
				Unit? unit = default(Unit);
				Squad? squad = default(Squad);
				var isWaterRoadUnit = false;
				if (taskExecuter is Unit)
				{
					unit = taskExecuter as Unit;
					squad = unit.Squad;
					if (squad != null && unit.Squad.VehicleType != null)
					{
						isWaterRoadUnit = unit.Squad.IsWaterRoadUnit();
					}
				}
				if (isWaterRoadUnit) 
                {
					// On an empty list LastOrDefault gives the zero vector, so the water district
					// is looked up at the origin.
					var lastVectorPoint = vectorPath.LastOrDefault();
					var isOnWater = GameManager.instance.CityArea.GetWaterDistrictForPoint(new Vector2(lastVectorPoint.x, lastVectorPoint.z)) != null;
					if (!isOnWater) 
                    {
						shouldTeleport = true;
                    }
					if (!seek.PathFailed2) 
                    {
						shouldTeleport = true;
                    }
                }
				if (!shouldTeleport)
                {
					constraint.graphMask = GraphMask.FromGraph(AstarPath.active.data.navmesh);
					var nearestNode = AstarPath.active.GetNearest(target, constraint);

					// The jump happens only when the navmesh node nearest the target is not the
					// last node of the found path. The executer is then placed on that node, and
					// the path is reduced to three copies of its position.
					if (nearestNode.node != path.LastOrDefault())
					{
						taskExecuter.GetTaskExecuter().AttachedToNode = nearestNode.position;
						taskExecuter.GetTaskExecuter().transform.position = nearestNode.position;
						vectorPath.Clear();
						vectorPath.Add(nearestNode.position);
						vectorPath.Add(nearestNode.position);
						vectorPath.Add(nearestNode.position);
					}
				}
				else                
                {
					UnityEngine.Debug.Log("amfibiacase");
				}
			}
		}

		/// <summary>
		/// Returns the end of the furthest leg that is finished and non-empty, checking legs in
		/// order. If no leg qualifies, it falls back to the target given at construction.
		/// </summary>
		public Vector3 GetDestination()
		{
			if (seek != null && seek.Result != null && seek.Result.IsDone() && !seek.Result.vectorPath.IsNullOrEmpty())
			{
				if (seek.Result2 != null && seek.Result2.IsDone() && !seek.Result2.vectorPath.IsNullOrEmpty())
				{
					if (seek.Result3 != null && seek.Result3.IsDone() && !seek.Result3.vectorPath.IsNullOrEmpty())
					{
						return seek.Result3.vectorPath.Last();
					}
					return seek.Result2.vectorPath.Last();
				}
				return seek.Result.vectorPath.Last();
			}
			return target;
		}

		public bool CanMove()
		{
			return false;
		}

		public bool ShouldDrawPath()
		{
			return true;
		}

		/// <summary>
		/// Runs beside the main move. It waits one frame, then checks every frame until either
		/// transform has been destroyed.
		/// </summary>
		public IEnumerator FollowRoutine()
		{
			Transform targetTransform = followedOjbect.transform;
			Vector3 lastCheckedPosition = targetTransform.position;
			Transform myTransform = taskExecuter.GetTaskExecuter().transform;
			Seeker seeker = myTransform.GetComponent<Seeker>();

			yield return null;
			while (targetTransform != null && myTransform != null)
			{
				// Both tests use squared distances. A new seek starts when the target has moved
				// more than 0.1 squared units, or further than the executer now is from the last
				// checked point. Example: a move of 0.4 gives 0.16, which is greater than 0.1, so
				// a new seek starts.
				var targetMoveDistance = Vector3.SqrMagnitude(targetTransform.position - lastCheckedPosition);
				if (targetMoveDistance > DISTANCE_TO_UPDATE_FOLLOW || targetMoveDistance > Vector3.SqrMagnitude(myTransform.position - lastCheckedPosition))
				{
					lastCheckedPosition = targetTransform.position;
					var readyPath = default(Path);
					// For water road units whose first seek produced a second leg, seek.Result is
					// handed to the new seek as a ready path.
					if (waterRoadUnit && seek.Result2!=null&&seek.Result != null)
                    {
						readyPath = seek.Result;
                    }
					SeekPathTask seekTask = new SeekPathTask(seeker, myTransform.position, targetTransform.position, WATER_INDEX, waterRoadUnit, fromPatrolTask, readyPath);
					
					yield return seekTask.Execute();
					// A failed or empty re-seek keeps the current path. Otherwise its legs replace
					// the path inside the running move task.
					if (!seekTask.Result.error && seekTask.Result.vectorPath.Count > 0)
					{
						if (seekTask.Result2 != null && !seekTask.Result2.vectorPath.IsNullOrEmpty())
						{
							if (seekTask.Result3 != null && !seekTask.Result3.vectorPath.IsNullOrEmpty())
							{
								moveTask.UpdatePath(seekTask.Result.vectorPath.Concat(seekTask.Result2.vectorPath).Concat(seekTask.Result3.vectorPath));
							}
							else
							{
								moveTask.UpdatePath(seekTask.Result.vectorPath.Concat(seekTask.Result2.vectorPath));
							}
						}
						else
						{
							moveTask.UpdatePath(seekTask.Result.vectorPath);
						}
					}
				}
				yield return null;
			}
		}

		/// <summary>
		/// Before Execute runs, the conditions always hold; after that they fail whenever
		/// seek.PathFailed2 is true.
		/// </summary>
		public override bool CheckExecutionConditions()
		{
			return seek == null || !seek.PathFailed2;
		}
	}
}
