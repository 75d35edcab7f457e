/*
 * Moves a task executer in a straight line to a fixed point and finishes once it is within 0.01 of
 * that point. With afterTimeEnd set, the move interpolates from the start position over that
 * duration; without it, the executer advances at a constant speed per unit of game time. When
 * drawPath is set, the constructor subscribes to camera zoom changes and Execute draws a two-point
 * line before moving. Both the end of Execute and Abort unsubscribe and remove that line. Only a
 * completed Execute reports back to the executer, through OnTaskFinish.
 */
using System.Collections.Generic;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.math;
using com.drarezo.utilities.pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class AirFlyTask : GenericTask, ITaskWithDestination, ITask
    {
        private TaskExecuter te;

        private Vector3 destination;

        private float speed;

        /// <summary>
        /// When set, this is the flight duration in the units of TimeController.TimeSinceDutyStart,
        /// and Execute uses duration mode; when null, speed drives the move.
        /// </summary>
        private float? afterTimeEnd;

        private bool drawPath;

        /// <summary>
        /// Holds the lines created by DrawPath; DestroyLine empties it.
        /// </summary>
        protected List<PathLineFactory.PathLine> pathLines = new List<PathLineFactory.PathLine>();

        private List<Vector3> path = new List<Vector3>();

        public AirFlyTask(TaskExecuter te, Vector3 destination, float speed, bool drawPath = false, float? afterTimeEnd = null)
        {
            this.te = te;
            this.destination = destination;
            this.speed = speed;
            this.afterTimeEnd = afterTimeEnd;
            this.drawPath = drawPath;

            // The matching removals happen in Abort, at the end of Execute and in DestroyLine;
            // removing a handler that is already gone does nothing for a C# event.
            if (drawPath)
            {
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged += ChangeLineWidth;
            }
        }

        /// <summary>
        /// A straight flight involves no path search, so this is always false.
        /// </summary>
        public bool PathFailed
        {
            get
            {
                return false;
            }
        }

        public override void Abort()
        {
            if (drawPath)
            {
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
                DestroyLine();
            }
        }

        public override System.Collections.IEnumerator Execute()
        {
            if (drawPath)
            {
                DrawPath();
            }

            // Duration mode: the position is an interpolation between start and destination, so
            // the move takes afterTimeEnd whatever the distance.
            if (this.afterTimeEnd != null)
            {
                var startPosition = te.transform.position;
                var timeStartMoving = TimeController.TimeSinceDutyStart;
                var timeEnd = timeStartMoving + this.afterTimeEnd.Value;
                var lerpTimeLast = 0f;
                while (!IsNearTarget())
                {
                    if (drawPath)
                    {
                        foreach (PathLineFactory.PathLine pathLine in pathLines)
                        {
                        }
                    }


                    // Elapsed time is divided by the duration, so progress reaches 1 once the
                    // requested duration has passed, whatever the start time.
                    var lerpTime = (TimeController.TimeSinceDutyStart - timeStartMoving) / this.afterTimeEnd.Value;
                    // Vector3.Lerp clamps its factor to 0..1, so a value above 1 still places the
                    // executer exactly on destination; this branch only logs.
                    if (lerpTime > 1)
                    {
                        Debug.Log("lerpTime is biger than 0 somhing is wrong lerpTime=" + lerpTime);
                    }

                    lerpTimeLast = lerpTime;
                    // With afterTimeEnd 10, at 4 time units in lerpTime is 0.4 and the executer
                    // sits 40% of the way from startPosition.
                    te.transform.position = Vector3.Lerp(startPosition, destination, lerpTime);
                    yield return null;
                }

                // This fires whenever the loop ends with progress below 1. That happens when the
                // start was already within 0.01 and the loop never ran. It also happens when an
                // interpolated step lands within 0.01 just before progress reaches 1: at distance
                // 1, progress 0.995 leaves 0.005.
                if (lerpTimeLast < 1)
                {
                    Debug.LogError("we finishMove and lerpTimeLast < 1");
                }

                // This is a timing report for debugging, switched by the dev config.
                if (Singleton<Config>.instance.devConfig.eventConfig.planeCrashEventConfig.showFlyingTimeOfPlane)
                {
                    Debug.LogErrorFormat("Plane flying time: {0} !!!!!!!!!!!", TimeController.TimeSinceDutyStart - timeStartMoving);
                }
            }
            else
            {
                // Speed mode: the start time is read only for the timing report below.
                var time = TimeController.TimeSinceDutyStart;
                while (!IsNearTarget())
                {
                    // MoveTowards never passes destination, so the final step lands on it and
                    // IsNearTarget ends the loop. Scaling by GameTimeDelta makes the rate follow
                    // game time.
                    var newPosition = Vector3.MoveTowards(te.transform.position, destination, speed * TimeController.GameTimeDelta);


                    if (drawPath)
                    {
                        foreach (PathLineFactory.PathLine pathLine in pathLines)
                        {
                        }
                    }


                    te.transform.position = newPosition;
                    yield return null;
                }

                if (Singleton<Config>.instance.devConfig.eventConfig.planeCrashEventConfig.showFlyingTimeOfPlane)
                {
                    Debug.LogErrorFormat("Tornado flying time: {0} !!!!!!!!!!!", TimeController.TimeSinceDutyStart - time);
                }
            }

            // The handler and lines are removed before OnTaskFinish, so nothing from this task
            // stays on screen.
            if (drawPath)
            {
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
                DestroyLine();
            }

            te.OnTaskFinish();
        }

        public Vector3 GetDestination()
        {
            return destination;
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
        /// Rebuilds path as just the current position and the destination. The line is created only
        /// when drawLines2 is on, but the width update runs either way.
        /// </summary>
        private void DrawPath()
        {
            path.Clear();
            path.Add(te.transform.position);
            path.Add(destination);

            if (Singleton<Config>.instance.devConfig.optimizationConfig.drawLines2)
                pathLines.Add(PathLineFactory.CreateLine(path, "AirFlyTaskLine", PathLineFactory.PathLineType.OUTER, te.transform));
            // The camera's height is passed as the zoom value.
            ChangeLineWidth(MonoBehaviourSingleton<CameraManager>.instance.GameCamera.transform.position.y);
        }

        /// <summary>
        /// Below the height threshold the width factor is scaled by 10/4, so power 0.4 becomes 1.0;
        /// at or above it, power is used as is. The threshold is mergedScenesHeightFactor when
        /// scenes are merged, otherwise 2000.
        /// </summary>
        private void ChangeLineWidth(float cameraDistance)
        {
            //console is 0.3 close and 41 far zoom for camera
            var power = MathUtils.Remap(cameraDistance, 0.3f, 41f,  // Remapped from the values present in the unitys console.
            0.1f, 1f);

            var lineWidth = 4f;

            var lineWidthFar = 10f;

            var tempLineWidth = power;

            foreach (PathLineFactory.PathLine pathLine in pathLines)
            {
                if (cameraDistance < (Singleton<Config>.instance.devConfig.cityGeometry.sceneMergeEnabled ? Singleton<Config>.instance.devConfig.cityGeometry.mergedScenesHeightFactor : 2000))
                {
                    tempLineWidth = power * lineWidthFar / lineWidth;
                }
                else
                {
                    tempLineWidth = power;
                }
            }
        }

        /// <summary>
        /// Walks the list backwards so that removing an entry does not shift entries not yet
        /// visited. Each line's ending goes back through PrefabsDatabase and its renderer object is
        /// destroyed. PathLineHolder then drops any line it keeps for this executer's transform.
        /// </summary>
        private void DestroyLine()
        {
            if (MonoBehaviourSingleton<CameraManager>.instance != null)
            {
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
            }
            for (int i = pathLines.Count -1;i>=0;i--)
            {
                if(pathLines[i].lineEnding != null)
                {
                    PrefabsDatabase.Despawn(pathLines[i].lineEnding);
                }
                GameObject.Destroy(pathLines[i].lineRender.gameObject );
                pathLines.Remove(pathLines[i]);
            }
            MonoBehaviourSingleton<PathLineHolder>.instance.DeletePathLine(te.transform);
            pathLines.Clear();
        }

        /// <summary>
        /// Compares the full 3D distance, height included, against 0.01.
        /// </summary>
        private bool IsNearTarget()
        {
            return (te.transform.position - destination).magnitude < 0.01f;
        }
    }
}
