/*
 * Map move task for road movers. It reports the mover's live speed and tracks which nav node and
 * road the mover is on as the path advances. It can abort all tasks on reaching an unwalkable city
 * point, and on arrival it records squad positions. It also immobilizes ground followers on a
 * flood grid and, in management mode, teleports the mover to the nearest node of the first graph.
 * It also decides whether a path ends close enough to its target to be accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;
using Pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
	public class RoadMoveTask : MapMoveTask
	{
		private IRoadMover roadMover;

		private Action<MapMoveTask.MaybeGraphNode> onNewPathNode;

		private bool canBeStopped;

		private bool assignDispatcherPosition;

		/// <summary>
		/// When false, CheckLastNodeIsCloseToTarget accepts every path.
		/// </summary>
		public bool checkLastNodeDistance = true;

		public RoadMoveTask(IRoadMover roadMover, Vector3 target, bool drawLine = true, int graphIndex = 0, bool exactPosition = false, Action<MapMoveTask.MaybeGraphNode> onNewPathNode = null, bool canBeStopped = true, bool fromPatrolTask = false, bool assignDispatcherPosition = false)
			: base((IHasTaskExecuter)roadMover, target, drawLine, graphIndex, exactPosition, null, fromPatrolTask)
		{
			this.roadMover = roadMover;
			this.onNewPathNode = onNewPathNode;
			this.canBeStopped = canBeStopped;
			this.assignDispatcherPosition = assignDispatcherPosition;
		}

		public override Func<float> GetSpeedFunc()
		{
			// The speed is read through a lambda each time it is called, so changes to
			// EffectiveSpeed apply during the move.
			return () => roadMover.EffectiveSpeed;
		}

		public void SetNewPathNodeAction(Action<MapMoveTask.MaybeGraphNode> onNewPathNode)
		{
			this.onNewPathNode = onNewPathNode;
		}

		public override void OnNewPathNode(MapMoveTask.MaybeGraphNode newElement)
		{
			// Nodes that are not CityPointNodes are ignored, and the custom callback is not
			// invoked for them either.
			if (!newElement.hasGraphNode || !(newElement.Node is CityPointNode))
			{
				return;
			}
			if (onNewPathNode != null)
			{
				onNewPathNode(newElement);
			}
			CityPointNode cityPointNode = (CityPointNode)newElement.Node;
			// An unwalkable city point aborts every task on the executor, not just this move,
			// unless canBeStopped is false.
			if (!cityPointNode.Walkable && canBeStopped)
			{
				TaskExecuter.AbortAllTasks();
				return;
			}
			// If the point has a nav node, the road is taken from the current node to it and the
			// current node advances. Otherwise only the road through the point is updated. The
			// first city point simply sets the current node.
			if (roadMover.currentNode != null)
			{
				if (cityPointNode.navNode != null)
				{
					roadMover.currentRoad = roadMover.currentNode.FindConnectionTo(cityPointNode.navNode);
					roadMover.currentNode = cityPointNode.navNode;
				}
				else
				{
					roadMover.currentRoad = roadMover.currentNode.FindConnectionThrough(cityPointNode);
				}
			}
			else
			{
				roadMover.currentNode = cityPointNode.navNode;
			}
		}

		public override void OnTargetReached()
		{
			if (MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.GameMode == GameMode.MANAGEMENT)
			{
				Unit unit = roadMover as Unit;
				if (unit != null)
				{
					// In management mode the squad records the requested target, whereas the
					// dispatcher place below records the unit's actual position.
					unit.Squad.AssignedToPlace = target;
				}
			}
			if (!assignDispatcherPosition)
			{
				return;
			}
			Unit unit2 = roadMover as Unit;
			if (unit2 != null)
			{
				unit2.Squad.DispatcherAssignedToPlace = unit2.transform.position;
			}
		}

		public override void CheckFlood()
		{
			if (MonoBehaviourSingleton<GameManager>.instance.GridsParent != null && MonoBehaviourSingleton<GameManager>.instance.GridsParent.HasFloodGrid)
			{
				// Only ground followers are immobilized. The base check runs for every mover.
				GroundFollower groundFollower = roadMover as GroundFollower;
				if (groundFollower != null)
				{
					MonoBehaviourSingleton<GameManager>.instance.GridsParent.FloodGrid.ImmobilizeUnit(groundFollower);
				}
			}
			base.CheckFlood();
		}

		public override void CheckManagementTeleport(List<GraphNode> path)
		{
			if (MonoBehaviourSingleton<GameManager>.instance.GameMode != GameMode.MANAGEMENT)
			{
				return;
			}
			NNConstraint nNConstraint = new NNConstraint
			{
				graphMask = GraphMask.FromGraph(AstarPath.active.graphs[0])
			};
			// Finds the node nearest to the target, restricted to the first graph.
			NNInfo nearest = AstarPath.active.GetNearest(target, nNConstraint);
			// If the path does not already end at that node, the mover is placed on it and the
			// path is replaced so that it holds only that node.
			if (nearest.node != path.LastOrDefault())
			{
				TaskExecuter.AttachedToNode = nearest.position;
				TaskExecuter.transform.position = nearest.position;
				// Only a mover that is a Unit has its current node reset.
				Unit unit = roadMover as Unit;
				if (unit != null)
				{
					unit.currentNode = null;
				}
				path.Clear();
				path.Add(nearest.node);
				path.Add(nearest.node);
				path.Add(nearest.node);
			}
		}

		public override bool CheckLastNodeIsCloseToTarget(List<GraphNode> path)
		{
			if (!checkLastNodeDistance)
			{
				return true;
			}
			Vector3 targetPosition = default(Vector3);
			if (path.Count > 0)
			{
				targetPosition = (Vector3)path.Last().position;
			}
			// Compares the squared XZ distance with the config value. For a target at (10,0,10)
			// and a last node at (13,0,14), dx is 3 and dz is 4, giving 25. An empty path always
			// counts as too far.
			if (path.Count == 0 || Vector2.SqrMagnitude(new Vector2(target.x, target.z) - new Vector2(targetPosition.x, targetPosition.z)) > Singleton<Config>.instance.devConfig.game.maxDistanceFromTargetToFindPath)
			{
				// Scene movers on one specific incident id accept any end node.
				if (roadMover is SceneMovement && ((SceneMovement)roadMover).Scene.GetIncidentId().Equals("c_op_vip"))
				{
					return true;
				}
				// When this static flag is false, an error is logged and the path is accepted.
				if (!SolveSceneTask.SolveSceneTaskCheckLastNodeIsCloseToTargetCheck)
				{
					Debug.LogError("very bad fix ticket c_op_backup");
					return true;
				}
				// Otherwise a Unit reports on the radio that it is unable, and the path is
				// rejected.
				Unit unit = roadMover as Unit;
				if (unit != null)
				{
					unit.TellOnRadioUnable();
				}
				return false;
			}
			return true;
		}
	}
}
