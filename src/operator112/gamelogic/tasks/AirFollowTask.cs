/*
 * Steers an air unit toward a target point every frame until the unit reports it is near. Each
 * frame carries over inertia from the previous one and slows down near the target. The target
 * comes from a provider delegate: either a fixed point wrapped by the first constructor, or a
 * caller-supplied function that is read again every frame. The target is flattened to the unit's
 * current height, so the unit only moves horizontally. Movement from the last frame is shared with
 * the AirFollower through its lastMovement field, so a new task picks up the previous task's
 * momentum. A line from unit to target is drawn on the first frame, updated afterwards and removed
 * on finish or abort.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.math;
using com.drarezo.utilities.pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class AirFollowTask : GenericTask, ITaskWithDestination, ITask
    {
        /// <summary>
        /// INERTIA_FACTOR is the share of last frame's movement carried into this frame; the
        /// remaining 0.15 scales the steering speed. On a straight run the movement settles where m
        /// = 0.15·EffectiveSpeed + 0.85·m, so m = EffectiveSpeed per frame.
        /// </summary>
        private static readonly float INERTIA_FACTOR = 0.85f;
        private static readonly float MIN_AIR_ALT = 0.05f;
        private static readonly float MAX_AIR_ALT = 0.5f;
        private static readonly float ALT_SPEED = 1;
        /// <summary>
        /// Within this distance, both the steering speed and the inertia are scaled down (see
        /// Execute).
        /// </summary>
        private static readonly float DECELERATION_DISTANCE = 0.1f;

        private Vector3 lastMovement = Vector3.zero;
        private AirFollower airFollower;
        private FollowTargetProvider followTarget;
        List<PathLineFactory.PathLine> pathLines = new List<PathLineFactory.PathLine>();
        bool startedDrawing = false;
        bool assignDispatcherPosition = false;

        public AirFollowTask(AirFollower airFollower, Vector3 destination, bool assignDispatcherPosition = false)
        {
            this.airFollower = airFollower;
            this.assignDispatcherPosition = assignDispatcherPosition;

            // Wrapping the fixed point as a provider lets Execute and GetDestination treat both
            // constructors alike.
            this.followTarget = () => destination;
            // Starting from the follower's stored movement keeps momentum across consecutive
            // follow tasks.
            this.lastMovement = airFollower.lastMovement;

            // Removed again in DestroyLine, which both Abort and the end of Execute call.
            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged += ChangeLineWidth;         
        }

        public AirFollowTask(AirFollower airFollower, FollowTargetProvider followTarget)
        {
            this.airFollower = airFollower;
            this.followTarget = followTarget;
            this.lastMovement = airFollower.lastMovement;

            MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged += ChangeLineWidth;
        }

        public bool PathFailed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only hides the end marker and removes the line. Unlike the normal end of Execute, it
        /// leaves speed and lastMovement on the follower as they are and does not call
        /// OnTaskFinish.
        /// </summary>
        public override void Abort()
        {
            airFollower.SetEndAirLineActive(false);
          
            DestroyLine();
        }

        public override IEnumerator Execute()
        {
            airFollower.SetEndAirLineActive(true);
          
            while (true)
            {
                var destination = followTarget();
                // Using the unit's own y keeps this task from changing the unit's altitude.
                destination = new Vector3(destination.x, airFollower.transform.position.y, destination.z);
                // Updated every frame so the end marker follows a moving target.
                airFollower.endCirclePosition = destination;

                if (airFollower.IsNearTarget(destination))
                    break;

                // This is a per-frame step with no time delta; EffectiveSpeed 2 gives a steering
                // step of 0.3.
                var speed = airFollower.EffectiveSpeed * (1 - INERTIA_FACTOR);
                var currentPosition = airFollower.transform.position;

                var inertia = lastMovement * INERTIA_FACTOR;
                // This measures the distance from the target to where inertia alone would carry
                // the unit this frame, not to the unit's current position.
                var distanceToDestination = (currentPosition - destination + inertia).magnitude;

                if (distanceToDestination <= DECELERATION_DISTANCE)
                {
                    // The scale is (1 + d/0.1)/2. It runs from 1 at the edge of the zone down to
                    // 0.5 at the target; d = 0.05 gives 0.75.
                    speed *= distanceToDestination / DECELERATION_DISTANCE + (1 - distanceToDestination / DECELERATION_DISTANCE) / 2;
                    inertia *= distanceToDestination / DECELERATION_DISTANCE + (1 - distanceToDestination / DECELERATION_DISTANCE) / 2;
                }

                var newPosition = Vector3.MoveTowards(airFollower.transform.position, destination, speed);
                // Inertia is added after MoveTowards, so the unit can pass the target; the next
                // frame's MoveTowards then steers it back.
                airFollower.transform.position = (Vector3)newPosition + inertia;
                // The recorded movement includes the inertia, which is how it feeds into the next
                // frame.
                lastMovement = airFollower.transform.position - currentPosition;
                airFollower.lastMovement = lastMovement;

                // The first frame builds the line and highlights it if the unit is selected; later
                // frames only move the line's ends.
                if (!startedDrawing)
                {
                    DrawLine();
                    startedDrawing = true;

                    if (MonoBehaviourSingleton<GameManager>.instance.selectedUnits.Contains(airFollower))
                        MonoBehaviourSingleton<PathLineHolder>.instance.ChangePathColor(airFollower.transform, true, false);
                }
                else
                    RedrawLine();

                yield return null;
            }

            airFollower.SetEndAirLineActive(false);

            DestroyLine();

            airFollower.ResetSpeed();
            // Zeroed so the next task for this unit starts from rest.
            airFollower.lastMovement = Vector3.zero;
            if (assignDispatcherPosition)
            {
                airFollower.Squad.DispatcherAssignedToPlace = airFollower.transform.position;
            }

            // GetDestination calls the provider again. A moving target therefore gives its
            // position at this moment, at the provider's own height rather than the flattened one.
            if (MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.GameMode == GameMode.MANAGEMENT)
            {
                airFollower.Squad.AssignedToPlace = GetDestination();
            }

            airFollower.OnTaskFinish();
        }

        public Vector3 GetDestination()
        {
            return followTarget.Invoke();
        }

        public bool CanMove()
        {
            return true;
        }

        public bool ShouldDrawPath()
        {
            return true;
        }

        /// <summary>
        /// Clears the endings and PathLineHolder's entry left by an earlier draw. It then builds a
        /// line from the unit to the target at the unit's height and applies the current zoom
        /// width.
        /// </summary>
        public void DrawLine()
        {
            if(pathLines.Count > 0)
            {
                foreach (var item in pathLines)
                {
                    GameObject.Destroy( item.lineEnding.gameObject );
                }
          
                MonoBehaviourSingleton<PathLineHolder>.instance.DeletePathLine(airFollower.transform);
            }

            var destination = followTarget.Invoke();
            Vector3? target = new Vector3(destination.x, airFollower.transform.position.y, followTarget.Invoke().z);
            airFollower.endCirclePosition = target.Value;

            pathLines.Clear();

            var pathPoints = new List<Vector3>();
            pathPoints.Add(airFollower.transform.position);
          
            pathPoints.Add(target.Value);

            pathLines.Add(PathLineFactory.CreateLine(pathPoints, "AirFollowTaskPathLine", PathLineFactory.PathLineType.OUTER, airFollower.transform));
            ChangeLineWidth(MonoBehaviourSingleton<CameraManager>.instance.GameCamera.transform.position.y);
        }

        /// <summary>
        /// Applies only to lines with at least two points. The last point moves to the unit's x and
        /// z, and point 0 moves to the current target, both at the height already stored in the
        /// last point. The line ending is placed above the target by additionalAirUnitLinesOffset.
        /// </summary>
        public void RedrawLine()
        {
            foreach (PathLineFactory.PathLine pathLine in pathLines)
            {
                if (pathLine.lineRender.positionCount - 1 > 0)
                {
                    var position = pathLine.lineRender.GetPosition(pathLine.lineRender.positionCount - 1);
                    position = new Vector3(airFollower.transform.position.x, position.y, airFollower.transform.position.z);
                    pathLine.lineRender.SetPosition(pathLine.lineRender.positionCount - 1, position);
                    var destination = followTarget.Invoke();
                    destination.y = position.y;
                    pathLine.lineRender.SetPosition(0, destination);
                    if (pathLine.lineEnding != null)
                    {
                        pathLine.lineEnding.transform.position = new Vector3(destination.x, destination.y + Singleton<Config>.instance.devConfig.game.units.additionalAirUnitLinesOffset, destination.z);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes from zoom only when the camera manager and its camera exist. Lines are
        /// removed backwards so indices stay valid, with each ending despawned and each renderer
        /// destroyed. PathLineHolder forgets this transform's line only if that holder exists.
        /// </summary>
        public void DestroyLine()
        {
            if (MonoBehaviourSingleton<CameraManager>.instance != null && MonoBehaviourSingleton<CameraManager>.instance.GameCamera != null)
            {
                MonoBehaviourSingleton<CameraManager>.instance.GameCamera.OnZoomChanged -= ChangeLineWidth;
            }
            for (int i = pathLines.Count - 1; i >= 0; i--)
            {
                if (pathLines[i].lineEnding != null)
                {
                    PrefabsDatabase.Despawn(pathLines[i].lineEnding);
                }
                GameObject.Destroy(pathLines[i].lineRender.gameObject);
                pathLines.Remove(pathLines[i]);
            }
            if (MonoBehaviourSingleton<PathLineHolder>.instance != null)
            {
                MonoBehaviourSingleton<PathLineHolder>.instance.DeletePathLine(airFollower.transform);
            }
        }

        /// <summary>
        /// This is the zoom handler subscribed in both constructors and removed in DestroyLine.
        /// </summary>
        void ChangeLineWidth(float cameraDistance)
        {
            //console is 0.3 close and 41 far zoom for camera
            var power = MathUtils.Remap(cameraDistance, 0.3f, 41f,  // Remapped from the values present in the unitys console.
            0.1f, 1f);

            foreach (PathLineFactory.PathLine pathLine in pathLines)
            {
            }
        }
    }
}
