/*
 * Moves a task executer across a pathfinding graph to a target point. Execute first runs a
 * SeekPathTask from the executer's attached node. If that gives a result, it drops a turn-back
 * first node, wraps the nodes as MaybeGraphNode and steps a GraphMoveTask inline. The task
 * registers itself as that move's path listener, so reaching the end runs the optional callback
 * and resets the executer's speed. Virtual hooks for flood, teleport, target distance and speed
 * let subclasses change behavior; here they do nothing, return true or return null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.util;
using com.drarezo.utilities.math;
using Pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class MapMoveTask : GenericTask, IPathListener<MapMoveTask.MaybeGraphNode>, ITaskWithDestination
    {

        public Vector3 target;
        public bool fromPatrolTask = false;
        
        public SeekPathTask seek;
        private  bool drawLine;

        /// <summary>
        /// Only stores settings; the executer is resolved now, while the path search waits for
        /// Execute.
        /// </summary>
        public MapMoveTask(IHasTaskExecuter taskExecuter, Vector3 target, bool drawLine = true, int graphIndex = 0,
            bool exactPosition = false, System.Action onTargetReachedAction = null, bool _fromPatrolTask= false) { 
            
            if (Config.instance.devConfig.optimizationConfig.showDebugLogSeekPathTask)
            {
                Debug.LogError("MapMoveTask");
            }

            fromPatrolTask = _fromPatrolTask;
            TaskExecuter = taskExecuter.GetTaskExecuter();
            this.target = target;
            this.drawLine = drawLine;
            GraphIndex = graphIndex;
            ExactPosition = exactPosition;
            this.onTargetReachedAction = onTargetReachedAction;
        }

        public TaskExecuter TaskExecuter { get; private set; }
        public PathMoveTask<MaybeGraphNode> Move { get; private set; }
        public int GraphIndex { get; private set; }
        public bool ExactPosition { get; private set; }
        public bool PathFailed { get; private set; }
        /// <summary>
        /// Null until a seek has produced a result.
        /// </summary>
        public List<GraphNode> Path { get { return seek != null && seek.Result != null ? seek.Result.path : null; } }


        public override void Abort()
        {
            if (seek != null)
                seek.Abort();
            if (Move != null)
                Move.Abort();
        }

        public override IEnumerator Execute()
        {
            seek = new SeekPathTask(TaskExecuter.GetComponent<Seeker>(), TaskExecuter.AttachedToNode, target, GraphIndex,false,fromPatrolTask);
            // The seek enumerator is yielded as one item, unlike the move below, which is stepped
            // inline.
            yield return seek.Execute();

            if (seek.Result != null)
            {
                List<GraphNode> path = seek.Result.path;
                CheckManagementTeleport(path);
                // An empty path sets PathFailed and logs but does not end Execute by itself; only
                // the distance check below returns early.
                if (path.Count == 0)
                {
                    CheckFlood();
                    Debug.LogWarning("MapMoveTask finding path failed");
                    PathFailed = true;
                }
                if (!CheckLastNodeIsCloseToTarget(path))
                {
                    Debug.LogWarning("MapMoveTask finding path failed, because lase node is too far from targeted position");
                    PathFailed = true;
                    Abort();
                    yield break;
                }

                // Drops the first node when it matches the executer's previous node. For exact
                // moves, the list may also be cut near the target and have the target point
                // appended.
                var movePath = ConvertToMaybeGraphNode(CheckForTurnBack(path, TaskExecuter), ExactPosition, target);
                if (ExactPosition)
                    AddTargetNode(movePath);
                Move = new GraphMoveTask(TaskExecuter, movePath, GetSpeedFunc(), drawLine, this);
                var moveEnumerator = Move.Execute();
                while (moveEnumerator.MoveNext())
                    yield return moveEnumerator.Current;
            }
        }

        public virtual void CheckFlood()
        {
            
        }

        /// <summary>
        /// Prefers the last node of the found path, which may differ from target; it falls back to
        /// target when there is no result or the path is empty.
        /// </summary>
        public Vector3 GetDestination()
        {

            if (Path != null && Path.Count > 0)
                return (Vector3) Path.Last().position;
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

        public virtual void CheckManagementTeleport(List<GraphNode> path)
        {

        }

        public virtual bool CheckLastNodeIsCloseToTarget(List<GraphNode> path)
        {

            return true;
        }

        /// <summary>
        /// Skips nodes[0] when nodes[1] lies within 0.0001 of the executer's PreviousNode, so the
        /// move starts at the second node. With fewer than two nodes the list is returned
        /// unchanged.
        /// </summary>
        public static IEnumerable<GraphNode> CheckForTurnBack(List<GraphNode> nodes, TaskExecuter taskExecuter)
        {
            return nodes.Count > 1 && MathUtils.CompareVector3(taskExecuter.PreviousNode, (Vector3) nodes[1].position, 0.0001f)
                ? nodes.Skip(1)
                : nodes;
        }

        /// <summary>
        /// Appends the exact target only when the last node is near but not on it. A squared
        /// distance of 0.09 (0.3 units) adds it, while 0 or 0.25 and above do not. An empty list
        /// gives -1 and adds nothing.
        /// </summary>
        void AddTargetNode(List<MaybeGraphNode> nodes)
        {
            var last = nodes.LastOrDefault();

            float sqrDistance = last == null ? -1 : Vector3.SqrMagnitude(last.Position - target);
            if (sqrDistance > 0 && sqrDistance < 0.25)
                nodes.Add(new MaybeGraphNode(target));
        }

        /// <summary>
        /// Wraps every node. With exactPosition and more than five nodes, it stops after the first
        /// node within 0.25 units of target (squared 0.0625). For example, with 8 nodes where the
        /// fourth is 0.2 away, 4 nodes are returned. The flag is fixed before the loop, so five or
        /// fewer nodes are all kept.
        /// </summary>
        public static List<MaybeGraphNode> ConvertToMaybeGraphNode(IEnumerable<GraphNode> movePath, bool exactPosition, Vector3 target)
        {
            var count = movePath.Count();
            var maybeGraphNode = new List<MaybeGraphNode>(count);
            var i = 0;
            var checkForNodeTarget = movePath.Count() - i > 5;
            foreach (var node in movePath)
            {
                maybeGraphNode.Add(new MaybeGraphNode(node));
                if (exactPosition)
                {
                    if (checkForNodeTarget)
                    {
                        if (Vector3.SqrMagnitude((Vector3) node.position - target) < .0625f)
                        {
                            return maybeGraphNode;
                        }
                        i++;
                    }

                }
            }

            return maybeGraphNode;
        }
        public virtual System.Func<float> GetSpeedFunc()
        {
            return null;
        }

        public virtual void OnNewPathNode(MaybeGraphNode newElement)
        {
        }

         private System.Action onTargetReachedAction;
         /// <summary>
         /// Called by PathMoveTask when no path points remain; the optional callback runs before
         /// the executer's speed is reset.
         /// </summary>
         public virtual void OnTargetReached()
        {
            if (onTargetReachedAction != null)
                onTargetReachedAction();
            TaskExecuter.ResetSpeed();
        }

        /// <summary>
        /// Stops only when PathFailed is set and the seek also reports PathFailed2; a missing seek
        /// counts as runnable.
        /// </summary>
        public override bool CheckExecutionConditions()
        {
            return !PathFailed || (seek == null || !seek.PathFailed2);
        }

        /// <summary>
        /// Holds either a graph node or a plain point; Position reads the node's position on each
        /// access when a node is held.
        /// </summary>
        public class MaybeGraphNode
        {
            private Vector3 position;

            public readonly bool hasGraphNode;

            public MaybeGraphNode(GraphNode node)
            {
                Node = node;
                hasGraphNode = true;
            }

            public MaybeGraphNode(Vector3 position)
            {
                this.position = position;
                hasGraphNode = false;
            }

            public GraphNode Node { get; private set; }
            public Vector3 Position
            {
                get
                {
                    if (hasGraphNode)
                        return (Vector3) Node.position;
                    return position;
                }
            }

            /// <summary>
            /// Two instances match only if both are the same kind and their positions are exactly
            /// equal; PathMoveTask.MergePaths relies on this to find shared nodes.
            /// </summary>
            public override bool Equals(object obj)
            {
                var node = obj as MaybeGraphNode;
                return node != null &&
                       hasGraphNode == node.hasGraphNode &&
                       EqualityComparer<Vector3>.Default.Equals(Position, node.Position);
            }

            /// <summary>
            /// Combines the same two values Equals compares, so equal instances hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = 1913419435;
                hashCode = hashCode * -1521134295 + hasGraphNode.GetHashCode();
                hashCode = hashCode * -1521134295 + EqualityComparer<Vector3>.Default.GetHashCode(Position);
                return hashCode;
            }
        }
    }
}
