/*
 * Moves a ground unit away from a big fire to a safe grid cell and then hands it back to the fire
 * task it was taken off. CreateRoadMoveTask asks the grid for a safe cell, starts a road move
 * there, and keeps that move only if the planned path ends in the same cell. Cells that fail this
 * check are banned. Execute steps the kept move and searches again whenever fire reaches the
 * chosen cell. A normal finish and Abort both re-enqueue the interrupted task when it was an
 * ExtinguishAnyGridFireTask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class EscapeFromBigFireTask : GenericTask
    {
        private GroundFollower roadMover;
        private BigFireGrid bigFireGrid;
        private RoadMoveTask move;
        private IEnumerator moving;
        private Vector2Int target;
        public EscapeFromBigFireTask(GroundFollower roadMover, BigFireGrid bigFireGrid, ITask currentTask)
        {
            this.roadMover = roadMover;
            this.bigFireGrid = bigFireGrid;
            // Only an ExtinguishAnyGridFireTask is remembered; any other current task is not
            // resumed after the escape.
            if (currentTask is ExtinguishAnyGridFireTask)
            {
                this.currentTask = currentTask as ExtinguishAnyGridFireTask;
            }
        }

        private bool enteredOnsite;
        private ExtinguishAnyGridFireTask currentTask;

        /// <summary>
        /// Banned cells persist for the task's whole life, including searches restarted because
        /// fire reached the target.
        /// </summary>
        private List<Vector2Int> banned = new List<Vector2Int>();

        public override void Abort()
        {
            if (move != null)
            {
                move.Abort();
            }
            BackToExtinguishing();
        }

        public override IEnumerator Execute()
        {
            // If no safe cell is found, move stays unset and the unit goes straight back to
            // extinguishing.
            yield return CreateRoadMoveTask();

            if (move != null)
            {
                if (roadMover != null)
                {
                    roadMover.SetStatus(UnitStatusType.CHASING);
                }
                // The first step of moving was already taken inside CreateRoadMoveTask, so this
                // loop continues from the second.
                while (move != null && moving.MoveNext())
                {
                    // Fire appearing on the destination cell aborts the move and runs a fresh
                    // search.
                    if (bigFireGrid.GetFire(target) > 0f)
                    {
                        move.Abort();
                        yield return CreateRoadMoveTask();
                    }
                    else
                    {
                        yield return moving.Current;
                    }
                }
            }

            BackToExtinguishing();
        }

        public void BackToExtinguishing()
        {
            if (currentTask != null)
            {
                roadMover.TryEnqueueTask(currentTask);
            }
        }

        private IEnumerator CreateRoadMoveTask()
        {
            while (true)
            {
                // The search covers a radius of 20 around the unit's current position and skips
                // banned cells.
                var safeCell = bigFireGrid.FindSafeCell(roadMover.GetTaskExecuter().transform.position, 20, banned);

                if (safeCell.HasValue)
                {
                    move = new RoadMoveTask(roadMover, GridFunctions.GetCellCenter(safeCell.Value, bigFireGrid.CellSize), true, 0, false, null, true, false, false);
                    moving = move.Execute();
                    // The move is stepped once before its path is checked below.
                    moving.MoveNext();
                    yield return moving.Current;

                    // A path whose last node lies in another cell cannot reach the safe cell, so
                    // that cell is banned and the search repeats on the next frame.
                    if ((!move.Path.IsNullOrEmpty()) &&
                        GridFunctions.GetCell((Vector3)move.Path [move.Path.Count - 1].position, bigFireGrid.CellSize) ==
                        safeCell.Value)
                    {
                        this.target = safeCell.Value;
                        yield break;
                    }

                    banned.Add(safeCell.Value);
                }
                else
                {
                    yield break;
                }

                yield return null;
            }
        }
    }
}
