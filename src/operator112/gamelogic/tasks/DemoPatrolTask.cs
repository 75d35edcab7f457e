/*
 * Makes a unit patrol without end near where it started, alternating a map move to a random
 * navigation connection with a random pause. Connections within maxRange of the starting position
 * are gathered once in the constructor, so later targets always come from that fixed set. Each
 * target is picked to lie at least minRange from the unit's current position when any such
 * connection exists. Abort forwards only to the most recent move task.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.worldmaker.data;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using com.drarezo.operator112.gamelogic.content;
using System.Timers;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class DemoPatrolTask : GenericTask
    {
        private float waitTimeMin;
        private float waitTimeMax;
        private float minRange;
        private NavConnection[] connections;
        private GenericTask currentMoveTask;
        private bool drawLine;
        private District district;
        private Vector3 startPosition;
        private TaskExecuter taskExecuter;

        public DemoPatrolTask(TaskExecuter taskExecuter, District district, float maxRange, float minRange,
            bool drawLine = true, float waitTimeMin = 2f, float waitTimeMax = 5f)
        {
            
            this.minRange = minRange;
            this.waitTimeMin = waitTimeMin;
            this.waitTimeMax = waitTimeMax;

            // The candidate set is fixed at construction from the position at that moment, so the
            // patrol area does not follow the unit.
            connections = district.GetNavConnectionsInRange(taskExecuter.transform.position, maxRange);

            this.drawLine = drawLine;
            this.taskExecuter = taskExecuter;
            this.district = district;
            this.startPosition = taskExecuter.transform.position;
        }

        public override IEnumerator Execute()
        {
            while (true)
            {
                currentMoveTask = GenerateMoveTask();
                yield return currentMoveTask.Execute();

                // Random.Range with float bounds gives a pause between waitTimeMin and
                // waitTimeMax, which default to 2 and 5.
                var waitTask = new WaitTask(UnityEngine.Random.Range(waitTimeMin, waitTimeMax));
                yield return waitTask.Execute();
            }
        }

        private GenericTask GenerateMoveTask()
        {
            var nextPos = FindNextTarget();
            return new MapMoveTask(taskExecuter, nextPos, true, 0, false, null, false);
        }

        public override void Abort()
        {
            if (currentMoveTask != null)
            {
                currentMoveTask.Abort();
            }
        }

        private Vector3 FindNextTarget()
        {
            // The array is shuffled in place each time, so the first far-enough connection found
            // is a random one. Comparing squared lengths avoids a square root: with minRange 10, a
            // point qualifies when its squared distance is at least 100.
            ListShuffle.Shuffle(connections);
            for (int i = 0; i < connections.Length; i++)
            {
                if (Vector3.SqrMagnitude(connections[i].GetPoint() - taskExecuter.transform.position) >= (minRange * minRange))
                {
                    return connections[i].GetPoint();
                }
            }
            // When no connection is far enough, any connection is used, even one close to the
            // unit.
            return connections.RandomElement().GetPoint();
        }

    }



}
