/*
 * An air unit that flies at a fixed altitude in straight lines. Move requests become AirFollowTask
 * instances, paths have exactly two points, and every location counts as reachable. While a task
 * runs, each frame redraws two line renderers, one from the unit and one from endCirclePosition,
 * down to whatever a downward raycast hits. When the unit is not solving a scene, each frame pulls
 * it back up to altitude if it is at or below it and turns the siren off. CheckIfAreaChanged moves
 * the unit's registration to the district under it.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.pathfinding;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace com.drarezo.operator112.units
{
    public class AirFollower : Unit
    {
        public float altitude;

        public LayerMask rayMask;

        /// <summary>
        /// Reused by every RedrawAirLine call instead of declaring a local per raycast.
        /// </summary>
        private RaycastHit hit;

        private Vector3 destination;

        public Vector3 endCirclePosition;

        [SerializeField]
        public LineRenderer airLine;

        public LineRenderer endAirLine;

        private float lineWidth = 2f;

        private float circleRadius = 0.02f;

        public Vector3 lastMovement = Vector3.zero;

        public override bool IsAirUnit()
        {
            return true;
        }

        private void Start()
        {
            // Snaps the starting height to altitude before the first lines are drawn, so the lines
            // begin at flight height.
            base.transform.position = new Vector3(base.transform.position.x, altitude, base.transform.position.z);
            RedrawAirLine(base.transform.position, airLine);
            RedrawAirLine(endCirclePosition, endAirLine);
            // The unit's line is shown only while atOnsite is null. CustomUpdate repeats this
            // check every frame.
            airLine.gameObject.SetActive(atOnsite == null);
        }

        public override void CustomUpdate()
        {
            base.CustomUpdate();
            // Lines are redrawn only while a task is running. A parked unit keeps the last
            // positions it drew.
            if(GetTaskExecuter().IsExecutingTask)
            {
                RedrawAirLine(base.transform.position, airLine);
                RedrawAirLine(endCirclePosition, endAirLine);
            }
            // This applies only when y is at or below altitude. A unit above altitude is left
            // where it is.
            if(tagStacker.SolvingScene == null && base.transform.position.y <= altitude)
            {
                Vector3 position = base.transform.position;
                base.transform.position = new Vector3(position.x, altitude, position.z);
                sirenOn = false;
            }
            airLine.gameObject.SetActive(atOnsite == null);
        }

        private Vector3 ChangeTargetToAirCoordinates(Vector3 target)
        {
            return new Vector3(target.x, altitude, target.z);
        }

        public override void EnqueueMoveTask(Vector3 target, bool assignDispatcherPosition = false)
        {
            // The target keeps its x and z and takes the unit's altitude as y. The flattened point
            // is kept in destination.
            destination = ChangeTargetToAirCoordinates(target);
            TryEnqueueTask(new AirFollowTask(this, destination, assignDispatcherPosition));
        }

        public override ITaskWithDestination GetMoveTask(Vector3 target, bool exactPosition = false, bool fromPatrolTask = false)
        {
            // Unlike EnqueueMoveTask, the target is passed through without flattening, and
            // exactPosition and fromPatrolTask are ignored.
            return new AirFollowTask(this, target);
        }

        public override GenericTask GetMoveTask(IFollowable target)
        {
            // The lambda reads the target's position each time the provider is queried, so the
            // task follows a target that moves.
            return new AirFollowTask(this, new FollowTargetProvider(() => target.transform.position));
        }

        /// <summary>
        /// Finishes in the same step without waiting. Example: a unit at (0,50,0) and a target at
        /// (10,0,5) give the path (0,50,0) to (10,50,5).
        /// </summary>
        public override IEnumerator GetMovePath(Vector3 target, CoroutineResponse<List<Vector3>> result)
        {
            List<Vector3> list = new List<Vector3>();
            list.Add(base.transform.position);
            list.Add(new Vector3(target.x, base.transform.position.y, target.z));
            result.responseObject = list;
            yield break;
        }

        public override void CheckIfAreaChanged()
        {
            // The district is looked up with the x and z position only. A null result, meaning
            // outside any district, leaves the current registration unchanged.
            District districtForPoint = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetDistrictForPoint(base.transform.position.ToVector2WithoutY());
            if (districtForPoint == null)
            {
                return;
            }
            // On the first lookup the unit is only registered. On a later district change it is
            // unregistered from the old district before being registered with the new one.
            if (District == null)
            {
                districtForPoint.RegisterUnit(this);
            }
            else if (districtForPoint != District)
            {
                District.UnregisterUnit(this);
                districtForPoint.RegisterUnit(this);
            }
        }

        public override bool CanGoToLocation(Location loc)
        {
            return true;
        }

        private void RedrawAirLine(Vector3 from, LineRenderer currentAirLine)
        {
            if (currentAirLine == null)
            {
                return;
            }
            // If the raycast hits nothing on rayMask, the lower end of the line stays at the world
            // origin.
            Vector3 to = Vector3.zero;
            if(Physics.Raycast(from, -Vector3.up, out hit, float.PositiveInfinity, rayMask))
            {
                Vector3 point = hit.point;
                to = new Vector3(point.x, hit.point.y, hit.point.z);
            }
            // Only the top end is lifted by the configured offset. The ground end stays at the hit
            // point.
            Vector3 from2 = new Vector3(from.x, from.y + Singleton<Config>.instance.devConfig.game.units.additionalAirUnitLinesOffset, from.z);
            currentAirLine.SetPosition(0, from2);
            currentAirLine.SetPosition(1, to);
        }

        public void SetEndAirLineActive(bool active)
        {
            endAirLine.gameObject.SetActive(active);
        }
    }
}
