/*
 * Keeps a fire unit working one big-fire scene by repeatedly driving next to the nearest burning
 * cell and running an ExtinguishGridFireTask there. While the scene's tag is null the unit waits.
 * The task ends when the scene is gone, when the grid has no burning tiles, or when a periodic
 * check finds the scene gone or untagged. During a drive the target is re-checked every 70 units
 * of game time, and the drive restarts toward another cell when the target has become too hot or
 * has no burning neighbours, or when a road path failed. The retry and abort flags are shared
 * between Execute and UpdateTarget. At the end the unit is sent to another fire scene of the same
 * incident if the grid has one, and its siren is turned off.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class ExtinguishAnyGridFireTask : GenericTask, IFollowable, ITaskWithDestination
    {
        /// <summary>
        /// The distance the stopping point is pulled back from the target cell toward the unit.
        /// </summary>
        private const float GRID_DISTANCE = 0.25f;
        private Unit unit;
        private BigFireGrid grid;
        private Vector3 nodeToGo = Vector3.zero;
        private float timeToReschedule;
        private ITaskWithDestination moveTask;
        private ExtinguishGridFireTask extinguishGridFireTask;
        private Scene bigFireScene;
        private Incident startingIncident;
        private Vector3 startingPosition;
        private const float MAX_SEARCH_DISTANCE = 5f;
        /// <summary>
        /// retry restarts the current drive with a new cell; abort ends the whole task.
        /// </summary>
        bool retry=false,abort=false;
        private RoadMoveTask roadMove;

        public ExtinguishAnyGridFireTask(Unit unit, BigFireGrid grid, Scene scene)
        {
            this.unit = unit;
            this.grid = grid;
            startingPosition = scene.transform.position;
            bigFireScene = scene;
            startingIncident = scene.incident;
    }
        public override void Abort()
        {
            if (moveTask != null)
            {
                moveTask.Abort();
                moveTask = null;
            }
            if (extinguishGridFireTask != null)
            {
                extinguishGridFireTask.Abort();
                extinguishGridFireTask = null;
            }
        }

        public override IEnumerator Execute()
        {
            while (bigFireScene != null && !abort)
            {
                moveTask = null;
                if (bigFireScene.tag == null)
                {
                    yield return null;
                    continue;
                }

                // Cells chosen during one pass are excluded from later picks in the same pass, so
                // each retry tries a different burning cell.
                var alreadyCheckedPositions = new List<Vector2Int>();

                do
                {
                    unit.TurnOnSiren();
                    if(grid.BurningTiles.Count == 0)
                    {
                        abort = true;
                        break;
                    }
                    retry = false;
                    nodeToGo = grid.GetNearestBurningCellFromScene(bigFireScene, unit.transform.position, alreadyCheckedPositions);
                    alreadyCheckedPositions.Add(grid.FireGridCell(nodeToGo));

                    moveTask = unit.GetMoveTask(GetTargetWithOffset(nodeToGo));
                    roadMove = null;

                    // Only a road move is checked for PathFailed after the drive.
                    if (moveTask is RoadMoveTask)
                    {
                        roadMove = moveTask as RoadMoveTask;
                        roadMove.checkLastNodeDistance = false;
                    }


                    var moveEnumerator = moveTask.Execute();

                    const float updatePathInterval = 70f; 
                    var timeToUpdate = updatePathInterval;

                    while (moveEnumerator.MoveNext() && !retry)
                    {
                        timeToUpdate -= TimeController.GameTimeDelta;

                        // UpdateTarget returns true once the countdown has reached zero and the
                        // check has run, which restarts the 70-unit interval. With a delta of 1
                        // per frame, that is every 70 frames.
                        if(UpdateTarget(timeToUpdate))
                        {
                            timeToUpdate = updatePathInterval;
                        }
                        if (abort)
                        {
                            break;
                        }
                        // A retry raised during this step skips the yield, and the while condition
                        // then ends the drive.
                        if (!retry)
                        {
                            yield return moveEnumerator.Current;
                        }
                    }
                    if(roadMove != null)
                    {
                        if (roadMove.PathFailed)
                            retry = true;
                    }
                } while (retry&&!abort);
                if (!abort)
                {
                   
                    // Extinguishing starts from wherever the unit stopped, not from the exact
                    // target cell.
                    extinguishGridFireTask = new ExtinguishGridFireTask(unit, grid, unit.transform.position, true);
                    yield return extinguishGridFireTask.Execute();
                }
                yield return null;
            }

            // Sub-tasks are cleared before the unit is handed a follow-on fire of the same
            // incident.
            Abort();

            var newFire = grid.GetSceneForIncident(startingIncident);
            if (newFire != null)
            {
                unit.TryEnqueueTask(new ExtinguishAnyGridFireTask(this.unit, this.grid, newFire));
            }

            unit.TurnOffSiren();
        }

        private bool UpdateTarget(float timeToUpdate)
        {
          
            if (timeToUpdate > 0)
            {
                return false;
            }
            if(bigFireScene == null || bigFireScene.tag == null)
            {
                abort = true;
                return false;
            }

           
            var gridCell = grid.FireGridCell(nodeToGo);

            var fire = grid.GetFire(gridCell);
            var adjacentFire = grid.GetMaxAdjacentFire(gridCell);

          
            // A fire value above 5 on the cell, or no burning neighbour, abandons the current
            // drive.
            if (grid.GetFire(gridCell) > 5f || grid.GetMaxAdjacentFire(gridCell) <= 0f)
            {
                if (moveTask != null)
                {
                    moveTask.Abort();
                    retry = true;
                }
            }

            return true;
        }

        public Vector3 GetTargetWithOffset(Vector3 target)
        {
            // The target is offset by GRID_DISTANCE along the horizontal axis where the unit is
            // furthest from it, toward the unit. For example, with the unit at (3,0,1) and the
            // target at (0,0,0), x dominates and is positive, so the result is (0.25,0,0). Ties go
            // to the z axis.
            Vector3 distance = unit.transform.position - target;
            distance.y = 0;
            if (Mathf.Abs(distance.x) > Mathf.Abs(distance.z))
            {
                if (distance.x > 0)
                {
                    distance.x = GRID_DISTANCE;
                    distance.z = 0;
                }

                else
                {
                    distance.x = -GRID_DISTANCE;
                    distance.z = 0;
                }
            }
            else
            {
                if (distance.z > 0)
                {
                    distance.z = GRID_DISTANCE;
                    distance.x = 0;
                }
                else
                {
                    distance.z = -GRID_DISTANCE;
                    distance.x = 0;
                }
            }


            return (target + distance);
        }

        #region IFollowable
        /// <summary>
        /// As a followable, the task never reports a failed path and offers no path; its transform
        /// and executer are the scene's.
        /// </summary>
        public bool PathFailed => false;
        public Vector3 AttachedToNode => nodeToGo;
        public Pathfinding.Path path => null;
        public Transform transform => bigFireScene.transform;
        public TaskExecuter TaskExecuter => bigFireScene.sceneMovement.GetTaskExecuter();
        public bool isPoliceOnIncident { get => false; set { } }
        #endregion

        #region ITaskWithDestination
        public Vector3 GetDestination()
        {
            // The unit's own position is used as the destination once the scene is null.
            return bigFireScene == null ? unit.transform.position : bigFireScene.transform.position;
        }

        public bool CanMove()
        {
            return true;
        }

        public bool ShouldDrawPath()
        {
            return true;
        }
        #endregion
    }
}
