/*
 * Moves an executer along a RunningAwayTask's path from a given index onward, reading the runner's
 * path list by index. GetTarget advances the index each time the executer nears its current point
 * and removes two positions from every drawn line per step. UpdatePath rebuilds the drawn path
 * from the current index on.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.utilities.pathfinding;
using Pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class MoveOnRunnersPathTask : BaseMoveTask
    {
        private RunningAwayTask runner;
        private int current;
        private List<MapMoveTask.MaybeGraphNode> pathEnumerator;
        public MoveOnRunnersPathTask(IHasTaskExecuter taskExecuter, RunningAwayTask runner, int index, bool drawLine = true) : base(taskExecuter, drawLine)
        {
            this.runner = runner;
            current = index;
            pathEnumerator = runner.MyPath;
            // GetRange requires index to be between zero and the path's length; an index equal to
            // the length gives an empty path.
            MyPath = runner.MyPath.GetRange(index, runner.MyPath.Count - index).Select(p => p.Position);
        }

        public List<MapMoveTask.MaybeGraphNode> PathEnumeratorForDebug
        {
            get { return pathEnumerator; }
        }

        /// <summary>
        /// Returns null once the index passes the end, which ends the move. For example, with 5
        /// nodes and current at 4, reaching node 4 makes current 5 and returns null.
        /// </summary>
        protected override Vector3? GetTarget(Vector3 targetPos)
        {
            if (taskExecuter.IsNearTarget(targetPos))
            {
                current++;
                if (pathEnumerator.Count > current)
                {
                    if (drawLine)
                    {
                        foreach (PathLineFactory.PathLine item in pathLines)
                        {
                            if (item.lineRender.positionCount >= 2)
                            {
                                item.lineRender.positionCount -= 2;
                            }
                        }
                    }
                    
                    return currentTarget = pathEnumerator[current].Position;
                }
                    
                return null;
            }

            if (pathEnumerator.Count > current)
                return currentTarget = pathEnumerator[current].Position;
            return null;
        }

        public void UpdatePath()
        {
            // Uses the runner's current path, so points the runner added since construction are
            // included.
            UpdatePath(runner.MyPath.GetRange(current, runner.MyPath.Count - current).Select(p => p.Position));
        }
    }
}
