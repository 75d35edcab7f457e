/*
 * Keeps a moving unit's path refreshed toward a target that may keep changing. SearchForNewPath
 * throttles requests and queues an UpdatePathSeekTask for each one it accepts. Execute runs
 * endlessly, stepping through the queued seeks in order and yielding one frame per pass. Each seek
 * plans a path from the executer's current node and then calls back into UpdatePath. UpdatePath
 * takes the seek off the queue and applies its path only when that seek started after the last one
 * applied, so an older search that finishes late cannot replace a newer path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.pathfinding;
using Pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks {
	public class UpdatePathTask : GenericTask {
		private MapMoveTask moveTask;
		private Scene scene;
		private Seeker seeker;
		/// <summary>
		/// Holds the startTime of the newest seek whose path was applied; a finished seek is
		/// applied only if it started after this value.
		/// </summary>
		private float lastUpdateTimer;
		private List<UpdatePathSeekTask> seekTasks = new List<UpdatePathSeekTask>();
		private Vector3 targetLast;
		/// <summary>
		/// Holds the Time.time of the last accepted search request, which the throttle in
		/// SearchForNewPath compares against.
		/// </summary>
		private float timeLast;
		/// <summary>
		/// Holds the distance measured on the previous call, whether or not that call was
		/// throttled, so "closer" always means closer than last time.
		/// </summary>
		private float lastDistance;

		public UpdatePathTask(MapMoveTask mapMoveTask, Scene scene = null) {
			if(Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask) {
				Debug.LogError("UpdatePathTask");
			}
			this.moveTask = mapMoveTask;
			this.scene = scene;
			this.seeker = moveTask.TaskExecuter.GetComponent<Seeker>();
		}

		public override void Abort() {
			for(int i = 0; i < seekTasks.Count; i++) {
				seekTasks[i].Abort();
			}
		}

		/// <summary>
		/// Never finishes on its own. Each pass waits for every queued seek in turn, then yields a
		/// frame so an empty queue costs only one frame per loop.
		/// </summary>
		public override IEnumerator Execute() {
			while(true) {
				for(int i = 0; i < seekTasks.Count; i++) {
					yield return seekTasks[i].Execute();
				}
				yield return null;
			}
		}

		public void SearchForNewPath(Vector3 target, Action onPathFound = null) {
			var magnitude = Vector3.Distance(seeker.gameObject.transform.position, target);
			// Example: the last call measured 10 and this one measures 8, so isCloser is true.
			// With updatePathTaskTime 2 and only 1.5 s since the last accepted search, the call
			// returns without searching. A distance of 12 would never be throttled.
			var isCloser = magnitude <= lastDistance;
			lastDistance = magnitude;

			if(isCloser && Time.time - timeLast < Singleton<Config>.instance.devConfig.optimizationConfig.updatePathTaskTime) {
				if(Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask) {
					Debug.LogError("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!optymalization SearchForNewPath return");
				}
				return;
			}

			if (!isCloser) {
				if (Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask) {
					Debug.LogError("72SearchForNewPathb1 == false");
				}
			}

			timeLast = Time.time;
			targetLast = target;

			if(Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask) {
				Debug.LogError("SearchForNewPath");
			}

			// A seek is queued only while the move task has an active Move to receive the result.
			if(moveTask.Move != null) {
				if(onPathFound != null) {
					UpdatePathSeekTask _seekTask = new UpdatePathSeekTask(seeker, moveTask, target, UpdatePath, onPathFound);
					seekTasks.Add(_seekTask);
				} else {
					UpdatePathSeekTask _seekTask = new UpdatePathSeekTask(seeker, moveTask, target, UpdatePath, null);
					seekTasks.Add(_seekTask);
				}
			}
		}

		/// <summary>
		/// Is static and shared by every instance. It is true only while Move.UpdatePath runs, so
		/// code reached from that call can tell it is being redrawn by a path update.
		/// </summary>
		private static bool updatePathTaskInokingDrawLine = false;
		public static bool UpdatePathTaskInokingDrawLine {
			get { return UpdatePathTask.updatePathTaskInokingDrawLine; }
		}

		public void UpdatePath(UpdatePathSeekTask seekTask, Action onPathUpdated = null) {
			if(Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask) {
				Debug.LogError("1UpdatePath");
			}

			if(Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask) {
				Debug.LogError("2UpdatePath");
			}

			seekTasks.Remove(seekTask);
			// The startTime comparison drops results from searches that began before the last
			// applied one, even if they finish later.
			if(lastUpdateTimer < seekTask.startTime && moveTask.Move != null) {

				UpdatePathTask.updatePathTaskInokingDrawLine = true;
				moveTask.Move.UpdatePath(seekTask.result);

				UpdatePathTask.updatePathTaskInokingDrawLine = false;

				// When the incident view is focused, the path is highlighted only if this scene is
				// selected. Otherwise it is highlighted only if the executer belongs to a selected
				// unit.
				if(scene != null && scene.IsSelected && MonoBehaviourSingleton<PathLineHolder>.instance.IsFocusedOnIncident) {
					MonoBehaviourSingleton<PathLineHolder>.instance.ChangePathColor(moveTask.TaskExecuter.transform, true);
				} else if(!MonoBehaviourSingleton<PathLineHolder>.instance.IsFocusedOnIncident) {
					for(int i = 0; i < MonoBehaviourSingleton<GameManager>.instance.selectedUnits.Count; i++) {
						if(MonoBehaviourSingleton<GameManager>.instance.selectedUnits[i].transform == moveTask.TaskExecuter.transform) {
							MonoBehaviourSingleton<PathLineHolder>.instance.ChangePathColor(moveTask.TaskExecuter.transform, true);
						}
					}
				}

				lastUpdateTimer = seekTask.startTime;
			}

			// Runs even when the result was discarded as stale, so callers are always notified
			// once their seek completes.
			if(onPathUpdated != null) {
				onPathUpdated();
			}
		}

		public class UpdatePathSeekTask : GenericTask {
			private Seeker seeker;
			private TaskExecuter taskExecuter;
			private Vector3 target;
			private bool exactPosition;
			private int graphIndex;
			public readonly float startTime;
			private Action<UpdatePathSeekTask, Action> updateAction;
			private Action onUpdateAction;
			private SeekPathTask seek;

			public Seeker Seeker {
				get { return seeker; }
			}

			public IEnumerable<MapMoveTask.MaybeGraphNode> result {
				get; private set;
			}

			/// <summary>
			/// Copies the executer, ExactPosition and GraphIndex from moveTask at construction
			/// time, so later changes to moveTask do not affect this search.
			/// </summary>
			public UpdatePathSeekTask(Seeker seeker, MapMoveTask moveTask, Vector3 target, Action<UpdatePathSeekTask, Action> updateAction, Action onUpdateAction) {
				if(Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask) {
					Debug.LogError("UpdatePathSeekTask", seeker.gameObject);
				}

				this.seeker = seeker;
				this.taskExecuter = moveTask.TaskExecuter;
				this.target = target;
				this.exactPosition = moveTask.ExactPosition;
				this.graphIndex = moveTask.GraphIndex;
				this.updateAction = updateAction;
				this.onUpdateAction = onUpdateAction;
				// Records the request time, not the completion time, which lets UpdatePath order
				// results by when they were asked for.
				this.startTime = Time.realtimeSinceStartup;
			}

			public override void Abort() {
				if(Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask) {
					Debug.LogError("UpdatePathTask");
				}
				if(seek != null) {
					seek.Abort();
				}
			}

			public override IEnumerator Execute() {
				if(Singleton<Config>.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask) {
					Debug.LogError("UpdatePathTask 1Excute");
				}
				// Plans from the executer's currently attached node. It waits for the inner
				// search, passes its path through CheckForTurnBack, converts it, and then hands
				// itself to updateAction.
				seek = new SeekPathTask(seeker, taskExecuter.AttachedToNode, target, graphIndex, false);
				yield return seek.Execute();
				result = MapMoveTask.ConvertToMaybeGraphNode(MapMoveTask.CheckForTurnBack(seek.Result.path, taskExecuter), exactPosition, target);
				updateAction(this, onUpdateAction);
			}

		}
	}
}
