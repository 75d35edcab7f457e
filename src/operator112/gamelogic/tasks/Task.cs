/*
 * Contracts for task execution and movement. ITask runs as a coroutine, with start, abort and end
 * hooks and a condition check. ITaskWithDestination adds a target, a movement check and
 * path-failure state. IFollowable and IPathListener let objects be followed or be told of each new
 * path node and of arrival.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;


namespace com.drarezo.operator112.gamelogic.tasks {
	public delegate Vector3 FollowTargetProvider();
    public interface IFollowable {
		Vector3 AttachedToNode { get; }
		Path path { get; }
		Transform transform { get; }
		TaskExecuter TaskExecuter { get; }
		Boolean isPoliceOnIncident { get; set; }
	}
	
	public interface IHasTaskExecuter{
        TaskExecuter GetTaskExecuter();
    }
	
	public interface IPathListener<T> {
        void OnNewPathNode(T newElement);
        void OnTargetReached();
    }
	
	public interface ITask {
        IEnumerator Execute();
        void TaskStarted();
        void Abort();
        void TaskEnded();
        bool CheckExecutionConditions();
    }
	
	public interface ITaskWithDestination : ITask {
        Vector3 GetDestination();
        bool CanMove();
        bool ShouldDrawPath();
        bool PathFailed { get; }

    }

}
