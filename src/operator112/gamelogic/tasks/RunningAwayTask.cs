/*
 * Moves a fleeing scene along roads to a destination and reports Escaped when the move ends, if
 * escape is allowed. The destination is the one given, or else the city border-road spawn point
 * farthest from the scene. Execute wraps a RoadMoveTask. When its path search reports an A* error,
 * it clears the target and retries toward a random city corner, stopping after 100 retries. With
 * police avoidance on, a parallel coroutine watches for police or army units near the scene and
 * retags their road nodes and the neighbours of those nodes. It then asks an UpdatePathTask for a
 * new path, with a callback that restores the saved tags. previousTags is the shared record of
 * original tags, and Abort stops every coroutine and child task and restores every saved tag.
 */
using System;
using System.Collections;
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
	public class RunningAwayTask : GenericTask
	{
		/// <summary>
		/// Compared in GetPoliceNodeCloseToRunningScene against a squared distance, so the config
		/// value works as a squared range: a value of 400 reaches nodes 20 units away.
		/// </summary>
		private readonly float distanceToDetectPolice;
		private const int avoidPoliceCheckInterval = 10;
		private SceneMovement _sceneMovement;
		private Seeker runningSceneSeeker;
		private RoadMoveTask currentMoveTask;
		private bool drawLine;
		private Vector3 startPosition;
		/// <summary>
		/// Null until GenerateMoveTask picks one; set back to null after an A* error so the next
		/// move task gets a fresh target.
		/// </summary>
		private Vector3? target;
		private UpdatePathTask updateTask;
		private IEnumerator updateRoutine;

		private IEnumerator avoidPoliceRoutine;

		private bool isRunningAway;
		/// <summary>
		/// Filled by OnNewPathNode in arrival order; myPathHash holds the same nodes for
		/// constant-time ContainsNode lookups.
		/// </summary>
		private List<MapMoveTask.MaybeGraphNode> myPath = new List<MapMoveTask.MaybeGraphNode>();
		private HashSet<MapMoveTask.MaybeGraphNode> myPathHash = new HashSet<MapMoveTask.MaybeGraphNode>();
		private bool useSmallerPaths;
		/// <summary>
		/// Original tags of each retagged node: index 0 holds the node's own tag, then one entry
		/// per connection in array order. A key present here means the node is currently retagged.
		/// </summary>
		private Dictionary<NavNode, List<uint>> previousTags = new Dictionary<NavNode, List<uint>>();
		private bool canEscape;
		/// <summary>
		/// Shared by both move loops and never reset, so the retry limit covers the whole lifetime
		/// of the task.
		/// </summary>
		private int attemptsToFindPath;

		public RunningAwayTask(SceneMovement sceneMovement, Vector3? destination = null, bool drawLine = true,
			bool canEscape = true)
		{
			distanceToDetectPolice = Singleton<Config>.instance.devConfig.incidents.distanceToDetectPolice;
			this.canEscape = canEscape;
			if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask==true) {
				Debug.LogError("RunningAwayTask");
			}

			_sceneMovement = sceneMovement;
			this.drawLine = drawLine;
			target = destination;
			startPosition = sceneMovement.GetTaskExecuter().transform.position;
			runningSceneSeeker = sceneMovement.GetTaskExecuter().GetComponent<Seeker>();
			// Nodes with tag 3 cost 1000 more in searches run by this scene's seeker.
			runningSceneSeeker.tagPenalties[3] = 1000;
		}

		public List<MapMoveTask.MaybeGraphNode> MyPath => myPath;

		public override IEnumerator Execute()
		{
			// With police avoidance the loop ends after the move finishes, calling Escaped first
			// when escape is allowed.
			if (_sceneMovement.avoidPolice)
			{
				// Started before the move so it is already waiting on isRunningAway when
				// StartRunning sets the flag.
				avoidPoliceRoutine = AvoidPolice();
				_sceneMovement.StartCoroutine(avoidPoliceRoutine);

				while (true)
				{
					// MoveAndAvoidPolice returns after one finished move or after retries run out,
					// and both branches below leave the loop, so its body runs once.
					yield return MoveAndAvoidPolice();
					StopRunning();
					if (canEscape)
					{
						_sceneMovement.Escaped();
						yield break;
					}
					else
					{
						yield break;
					}
					yield return null;
				}
			}

			// Escaped follows even when Move gave up after too many A* errors.
			yield return Move();

			if (canEscape)
			{
				_sceneMovement.Escaped();
			}
		}

		private IEnumerator MoveAndAvoidPolice()
		{
			while (true)
			{
				StartRunning(useSmallerPaths);
				// The move enumerator is stepped by hand so its yields pass straight through this
				// coroutine and the error flag can be read right after it ends.
				var moving = currentMoveTask.Execute();
				while (moving.MoveNext())
				{
					yield return moving.Current;
				}

				// Example: a first error makes attemptsToFindPath 1, clears target and retries
				// toward a random corner; the 101st error ends the loop.
				if (currentMoveTask.seek.astarErrorOccur)
				{
					Debug.LogWarning("Using smaller path with avoid police, because of astar error");
					if (!IncreaseAttemptsToFindPath())
					{
						yield break;
					}

					target = null;
					useSmallerPaths = true;
				}
				else
				{
					yield break;
				}
			}
		}

		private IEnumerator Move()
		{
			while (true)
			{
				currentMoveTask = GenerateMoveTask(useSmallerPaths);
				currentMoveTask.checkLastNodeDistance = false;
				var moving = currentMoveTask.Execute();
				while (moving.MoveNext())
				{
					yield return moving.Current;
				}

				if (currentMoveTask.seek.astarErrorOccur)
				{
					Debug.LogWarning("Using smaller path, because of astar error");
					if (!IncreaseAttemptsToFindPath())
					{
						yield break;
					}

					target = null;
					useSmallerPaths = true;
				}
				else
				{
					yield break;
				}
			}
		}

		private bool IncreaseAttemptsToFindPath()
		{
			attemptsToFindPath++;
			// Returns false from the 101st call on, which makes both move loops give up.
			if (attemptsToFindPath > 100)
			{
				Debug.LogError("Couldn't find path for moving incident, incident will timeout");
				return false;
			}

			return true;
		}

		private IEnumerator AvoidPolice()
		{
			// The routine waits for isRunningAway to be true. StartRunning sets it to true and
			// nothing in this class sets it back.
			yield return new WaitUntil(() => isRunningAway);
			yield return null;
			while (true)
			{
				// A deferred query, so Count, the tagging and the later restore callback each
				// re-read the current unit positions.
				IEnumerable<NavNode> policeUnitCloseToRunningScene = GetPoliceNodeCloseToRunningScene();
				var count = policeUnitCloseToRunningScene.Count();
				if (count == 0)
				{
					// With no units nearby, the loop waits two frames: this one and the yield at
					// the end of the loop.
					yield return null;
				}
				else
				{
					if (_sceneMovement.GetTaskExecuter().isPoliceOnIncident == true)
					{
						// Once police reach the incident, every saved tag is restored and the
						// watch ends.
						SetPreviousNavNodeTags(previousTags.Keys.ToArray());
						yield break;
					}
					SetNavNodeTag(policeUnitCloseToRunningScene, (uint) RoadGraph.ROAD_WITH_POLICE);
					// target has a value here because StartRunning has already built a move task
					// through GenerateMoveTask; the callback passed in restores the nodes' tags.
					updateTask.SearchForNewPath(target.Value, () => SetPreviousNavNodeTags(policeUnitCloseToRunningScene));
				}

				yield return null;
			}
		}

		/// <summary>
		/// Passed to every RoadMoveTask as its path-node callback.
		/// </summary>
		public void OnNewPathNode(MapMoveTask.MaybeGraphNode graphNode)
		{
			myPath.Add(graphNode);
			myPathHash.Add(graphNode);
		}

		public bool ContainsNode(MapMoveTask.MaybeGraphNode graphNode)
		{
			return myPathHash.Contains(graphNode);
		}

		private void SetNavNodeTag(IEnumerable<NavNode> policeNavNode, uint tag)
		{
			foreach (var node in policeNavNode)
			{
				SetNavNodeTag(node, tag);
			}
		}

		private void SetPreviousNavNodeTags(IEnumerable<NavNode> nodes)
		{
			foreach (var node in nodes)
			{
				SetPreviousNavNodeTag(node);
			}
		}

		private void SetNavNodeTag(NavNode node, uint tag)
		{
			// A node already in previousTags is skipped, so its saved originals are never
			// overwritten with the police tag on a later detection.
			if (node == null || previousTags.ContainsKey(node))
			{
				return;
			}

			if (node.graphNode == null)
			{
				Debug.LogError("Graph node is null");
				return;
			}

			previousTags.Add(node, new List<uint>());
			previousTags[node].Add(node.graphNode.Tag);
			node.graphNode.Tag = tag;
			// Example: a node with three connections stores four tags, its own first.
			foreach (var conns in node.graphNode.connections)
			{
				previousTags[node].Add(conns.node.Tag);
				conns.node.Tag = tag;
			}
		}

		private void SetPreviousNavNodeTag(NavNode node)
		{
			// Nodes never retagged, or already restored, are left alone.
			if (node == null || !previousTags.ContainsKey(node))
			{
				return;
			}

			if (node.graphNode == null)
			{
				Debug.LogError("Graph node is null");
				return;
			}

			node.graphNode.Tag = previousTags[node][0];
			// Relies on connections keeping the length and order they had when the tags were
			// saved.
			for (int connectionIndex = 0; connectionIndex < node.graphNode.connections.Length; connectionIndex++)
			{
				var index = connectionIndex + 1; // offset 1 because the node itself has been set first to the same emergency tag in the list of previous tags [0]
				node.graphNode.connections[connectionIndex].node.Tag = previousTags[node][index];
			}

			// Removing the key marks the node as restored, so a later detection can retag it.
			previousTags.Remove(node);
		}

		private IEnumerable<NavNode> GetPoliceNodeCloseToRunningScene()
		{
			// Units of police or army squads count when their current node lies within range of
			// the scene's attached node.
			return MonoBehaviourSingleton<GameManager>.instance.unitList.Where(u =>
					(u.Squad.Type == ManagementObject.ObjectType.POLICE || u.Squad.Type == ManagementObject.ObjectType.ARMY) &&
					u.currentNode != null &&
					Vector3.SqrMagnitude(_sceneMovement.AttachedToNode - u.currentNode.position) <=
					distanceToDetectPolice)
				.Select(p => p.currentNode);
		}

		private void StartRunning(bool withSmallerPath)
		{
			// Each call builds a fresh move task and starts a fresh UpdatePathTask coroutine
			// around it.
			currentMoveTask = GenerateMoveTask(withSmallerPath);

			if (currentMoveTask != null)
			{
				currentMoveTask.checkLastNodeDistance = false; 
				updateTask = new UpdatePathTask(currentMoveTask);
				updateRoutine = updateTask.Execute();
				_sceneMovement.StartCoroutine(updateRoutine);
			}

			isRunningAway = true;
		}

		private RoadMoveTask GenerateMoveTask(bool withSmallerPath)
		{
			// A stored target is reused across calls until an A* error clears it.
			if (target == null)
			{
				if (withSmallerPath)
				{
					target = MonoBehaviourSingleton<GameManager>.instance.cityGameObject.RandomCorner();
				}
				else
				{
					var farthestBorderRoadSpawnPoint = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetFarthestSpawnpointOfType(PoiType.BORDER_ROAD,
						_sceneMovement.transform.position);
					// Falls back to a random city corner when no border-road spawn point is known.
					target = farthestBorderRoadSpawnPoint.unknown ? MonoBehaviourSingleton<GameManager>.instance.cityGameObject.RandomCorner() : farthestBorderRoadSpawnPoint.position;
				}
			}

			return new RoadMoveTask(_sceneMovement, target.Value, drawLine, 0, false,
				OnNewPathNode,
				canBeStopped: _sceneMovement.Scene.IncidentScene.ignorable);
		}

		public override void Abort()
		{
			if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask == true) {
				Debug.LogError("AbortRuningAway");
			}
			StopRunning();
			// Keys are copied with ToArray because each restore removes its key from previousTags,
			// which would break a live enumeration of the dictionary.
			SetPreviousNavNodeTags(previousTags.Keys.ToArray());
		}

		private void StopRunning()
		{
			// Each handle is null-checked because the plain Move path never starts the avoidance
			// or update coroutines.
			if (avoidPoliceRoutine != null)
			{
				_sceneMovement.StopCoroutine(avoidPoliceRoutine);
			}

			if (updateRoutine != null)
			{
				_sceneMovement.StopCoroutine(updateRoutine);
			}

			if (updateTask != null)
			{
				updateTask.Abort();
			}

			if (currentMoveTask != null)
			{
				currentMoveTask.Abort();
			}
		}
	}
}
