/*
 * Generic path follower: keeps a list of markers of any type plus a function turning each marker
 * into a world position. It steps an index through the markers as BaseMoveTask asks for targets.
 * Speed comes from the given function or the executer's effective speed, times 10 in management
 * mode. An optional listener hears about each new node and about reaching the end. UpdatePath
 * merges in a new path by backing up from the current node to the last one it shares with the new
 * path.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class PathMoveTask<T> : BaseMoveTask
    {
        public List<T> pathEnumerator;
        private System.Func<T, Vector3> positionFunc;
        private IPathListener<T> pathListener;
        private int current;
        private System.Func<float> speedFunc;

        public PathMoveTask(IHasTaskExecuter taskExecuter, IEnumerable<T> pathMarkers, System.Func<T, Vector3> positionFunc, System.Func<float> speedFunc, bool drawLine = true, IPathListener<T> pathListener = null) : base(taskExecuter, drawLine)
        {
            // MyPath is a deferred Select evaluated on enumeration, while pathEnumerator is a list
            // built now.
            MyPath = pathMarkers.Select(p => positionFunc(p));
            pathEnumerator = pathMarkers.ToList();
            current = 0;
            this.positionFunc = positionFunc;
            this.pathListener = pathListener;

            // The multiplier is fixed at construction, so a later game mode change does not affect
            // this task.
            var speedMultiplier = MonoBehaviourSingleton<managers.GameManager>.instance.GameMode != managers.GameMode.MANAGEMENT ? 1 : 10;
            // The lambdas capture the argument; with null the executer's EffectiveSpeed is read on
            // every call.
            if (speedFunc != null) this.speedFunc = () => speedFunc() * speedMultiplier;
            else this.speedFunc = () => taskExecuter.GetTaskExecuter().EffectiveSpeed * speedMultiplier;
        }

        protected override Vector3? GetTarget(Vector3 targetPos)
        {
            // On reaching a point it advances. If more points remain, it notifies the listener and
            // returns the next position. Otherwise OnTargetReached is called and null is returned,
            // and this repeats on every later call.
            if (taskExecuter.IsNearTarget(targetPos))
            {
                current++;
                if (pathEnumerator.Count > current)
                {
                    if(drawLine)
                    {
                        // Squared horizontal distance, over x and z only, from each line's
                        // second-to-last point to the reached point. If it is within
                        // reachDistancePow2, one point is removed. For example, offsets of 0.3 and
                        // 0.4 give 0.25, which removes a point when the limit is 0.25 or more.
                        var power = taskExecuter.reachDistancePow2;
                        foreach(var lineItem in pathLines)
                        {
                            if(lineItem.lineRender.positionCount >=2)
                            {
                                var lastValue = lineItem.lineRender.GetPosition(lineItem.lineRender.positionCount - 2 );
                                var caltulate = lastValue.x - targetPos.x;
                                var caltulate2 = lastValue.z - targetPos.z;
                                var up = caltulate * caltulate;
                                var up2 = caltulate2 * caltulate2;
                                var pow = up + up2;
                                if (pow <= power)
                                {
                                    lineItem.lineRender.positionCount -= 1;
                                    if(redraw3d)
                                    redrawRemoveBeforeDraw2++;
                                    redraw3d = true;
                                }
                            }
                            
                        }
                    }

                    if (pathListener != null)
                        pathListener.OnNewPathNode(pathEnumerator[current]);
                    return currentTarget = positionFunc(pathEnumerator[current]);
                }

                if(pathListener != null)
                    pathListener.OnTargetReached();
                return null;
            }
            if (pathEnumerator.Count > current)
                return currentTarget = positionFunc(pathEnumerator[current]);
            if (pathListener != null)
                pathListener.OnTargetReached();
            return null;
        }

        protected override float GetSpeed()
        {
            return speedFunc();
        }

        public void UpdatePath(IEnumerable<T> pathMarkers)
        {
            pathEnumerator = MergePaths(pathEnumerator, pathMarkers.ToList());
            var markers = pathEnumerator.Select(p => positionFunc(p));
            base.UpdatePath(markers);
        }

        /// <summary>
        /// Walks back from the current node, collecting old nodes until one also appears in the new
        /// path, then appends the new path from that match. Example: old A B C D with current at C,
        /// new X B Y Z gives C B Y Z. With no match, a new path under two nodes, or current at the
        /// end, the new path is returned as is. The index always restarts at 0.
        /// </summary>
        public List<T> MergePaths(List<T> oldPath, List<T> newPath)
        {
            if (newPath.Count < 2 || current == oldPath.Count)
            {
                current = 0;
                return newPath;
            }
            var merged = new List<T>();
            for (var i = current; i >= 0; i--)
            {
                for (var j = 0; j < newPath.Count; j++)
                {
                    if (newPath[j].Equals(oldPath[i]))
                    {
                        current = 0;
                        merged.AddRange(newPath.GetRange(j, newPath.Count - j));
                        return merged;
                    }
                }
                merged.Add(oldPath[i]);
            }
            current = 0;
            return newPath;
        }

        /// <summary>
        /// No range check; GetTarget treats an index at or past the end as finished.
        /// </summary>
        public void SetCurrentIndex(int index) {
            current = index;
        }
    }
}
