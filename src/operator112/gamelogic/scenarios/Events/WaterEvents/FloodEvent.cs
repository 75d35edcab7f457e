/*
 * Sets up a river flood. The constructor searches for flood points and stores them, and creates
 * the shared FloodGrid on GridsParent only when points are found. If a FloodGrid already exists,
 * the constructor stops early and leaves floodPoints null, so CheckPrerequisites refuses the
 * event. StartEvent makes sure the grid exists, then queues a barrier-spawning cluster with one
 * barrier per flood point, followed by a flood process that is given that spawn action and the
 * grid.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents
{
    public class FloodEvent : ScenarioEvent
    {
        /// <summary>
        /// Stays null when another flood already exists and is null or empty when no points were
        /// found. Either case blocks the event in CheckPrerequisites.
        /// </summary>
        private List<Vector3> floodPoints;
        private readonly FloodEventConfig config = Config.instance.devConfig.eventConfig.floodEventConfig;

        public FloodEvent(string eventId) : base(eventId, null)
        {
            // The single FloodGrid slot on GridsParent allows only one flood at a time.
            if (GameManager.instance.GridsParent.FloodGrid != null)
            {
                Debug.Log("Other flood event is started already");
                return;
            }

            floodPoints = FloodSetup.FindFloodStartingPoints(config);
            if (!floodPoints.IsNullOrEmpty())
            {
                GameManager.instance.GridsParent.FloodGrid = new FloodGrid();
                GameManager.instance.GridsParent.FloodGrid.Init(
                    GameManager.instance.GridsParent.transform, 
                    GameManager.instance.cityGameObject, 
                    GameManager.instance.GridsParent.FireGrid, config.floodConfig);
            }
        }

        public override void StartEvent()
        {
            // Creates the grid here if it is null at start time, using the same Init arguments as
            // the constructor.
            if (GameManager.instance.GridsParent.FloodGrid == null)
            {
                GameManager.instance.GridsParent.FloodGrid = new FloodGrid();
                GameManager.instance.GridsParent.FloodGrid.Init(
                    GameManager.instance.GridsParent.transform, 
                    GameManager.instance.cityGameObject, 
                    GameManager.instance.GridsParent.FireGrid, config.floodConfig);
            }

            // The count equals the number of positions, so one barrier is spawned at each flood
            // point.
            var spawnIncidents = new SpawnIncidentClusterEventAction(
                config.floodBarrierIncidentId,
                floodPoints.Count,
                delayBetweenIncidents: config.delayBetweenBarriersSpawns,
                positions: floodPoints);

            // The flood process receives the spawn action itself. It starts checking barriers
            // after the initial delay, converted with WaitByGameplayTime, and then rechecks at the
            // configured interval.
            var floodProcess = new StartFloodEventAction(
                spawnIncidents,
                GameManager.instance.GridsParent.FloodGrid,
                config.delayBetweenCheckingBarriers,
                Utils.WaitByGameplayTime(config.delayBeforeCheckingBarriersStarts));

            EnqueueEvents(new IEventAction[] {spawnIncidents, floodProcess});
        }

        public override bool CheckPrerequisites()
        {
            // IsNullOrEmpty covers both the early return in the constructor and a failed point
            // search.
            if (floodPoints.IsNullOrEmpty())
            {
                return false;
            }
            return base.CheckPrerequisites();
        }
    }
}
