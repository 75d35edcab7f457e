/*
 * Plans a heavy-rain event as a list of occurrences, each either a flood started on the flood grid
 * or an incident spawned at a road point. CreateSetup clamps the event window and sizes the total
 * count from the configured delay. It gives up to a quarter of that count to floods in river
 * districts and the rest to road incidents, then sorts everything by distance from the start
 * point. When any flood is kept, it also builds and initialises the FloodGrid that
 * HeavyRainFlood.Spawn later writes to. The returned setup holds only positions and timing; Spawn
 * on each occurrence applies its effect.
 */
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents
{
    public class HeavyRainSetup
    {
        public List<HeavyRainOccurance> HeavyRainOccurances { get; private set; }
        public float StartTime { get; private set; }
        public float DelayBetweenOccurances { get; private set; }
        public bool HasRivers { get; private set; }

        public static HeavyRainSetup CreateSetup(HeavyRainEventConfig config, float startDelay, float duration, Vector3 startPoint)
        {
            float startTime = TimeController.TimeSinceDutyStart + startDelay;
            // The window ends at the earlier of start plus duration and 95% of the duty time.
            // Example: DutyTime 600, start 100 and duration 600 give endTime 570 and duration 470;
            // a start past 570 makes the duration negative.
            float endTime = Mathf.Min(startTime + duration, TimeController.DutyTime * 0.95f);
            duration = endTime - startTime;

            // Calculate total amount of spawns in delay
            var occurancesCount = Mathf.RoundToInt(duration / config.delayBetweenRainOccurances);
            // With a duration of 470 and a delay of 10 the count is 47. A negative duration gives
            // a negative count, which the minimum applied below lifts again.
            var occurances = new List<HeavyRainOccurance>();
            var hasRivers = false;

            // Check if can have flood effects
            occurances.AddRange(GetFloodOccurances(config, (int)(occurancesCount * 0.25f)));
            if (occurances.Count > 0)
            {
                // Floods may take at most (int)(47 * 0.25) = 11 slots, and whatever they use is
                // subtracted so that incidents fill the remainder.
                occurancesCount -= occurances.Count;

                // The grid is created only when at least one flood survived, so
                // HeavyRainFlood.Spawn depends on this branch having run.
                GameManager.instance.GridsParent.FloodGrid = new FloodGrid();
                GameManager.instance.GridsParent.FloodGrid.Init(GameManager.instance.GridsParent.transform, GameManager.instance.cityGameObject, GameManager.instance.GridsParent.FireGrid, config.floodConfig);
                hasRivers = true;
            }

            // Guarantees at least minIncidentOccurances incidents, even when floods used the whole
            // budget or the window was empty.
            occurancesCount = Mathf.Max(config.minIncidentOccurances, occurancesCount);
            occurances.AddRange(GetIncidentOccurances(config, occurancesCount));

            // Order the occurances by distance from start
            occurances = occurances.OrderBy(o => Vector3.SqrMagnitude(o.position - startPoint)).ToList();
            return new HeavyRainSetup
            {
                HeavyRainOccurances = occurances,
                StartTime = startTime,
                DelayBetweenOccurances = config.delayBetweenRainOccurances,
                HasRivers = hasRivers
            };
        }

        /// <summary>
        /// Each river district adds RoundToInt(area / amountOfFloodPerWaterArea) + 1 entries,
        /// because the loop runs from that value down to zero inclusive. Example: area 230 with 100
        /// per flood gives round(2.3) = 2, so 3 entries.
        /// </summary>
        public static List<HeavyRainOccurance> GetFloodOccurances(HeavyRainEventConfig config, int max)
        {
            var waterDistricts = GameManager.instance.CityArea.WaterDistricts.Where(w => !w.WaterPolygons.Rivers.IsNullOrEmpty());
            var occurances = new List<HeavyRainOccurance>();

            foreach (var waterDistrict in waterDistricts)
            {
                var waterPoints = waterDistrict.WaterPolygons.Water.GetAllPoints().ToList();
                var rainPositionCount = Mathf.RoundToInt(waterDistrict.WaterPolygons.Water.absArea / config.amountOfFloodPerWaterArea);

                for (var i = rainPositionCount; i >= 0; i--)
                {
                    occurances.Add(new HeavyRainFlood
                    {
                        position = waterPoints.RandomElement().ToVector3WithoutY()
                    });
                }
            }

            // Remove excess occurances
            while (occurances.Count > 0 && occurances.Count > max)
                occurances.RemoveAt(Random.Range(0, occurances.Count));

            // Random removal keeps a random subset instead of favouring the first districts; a max
            // of zero or less empties the list.
            return occurances;
        }

        /// <summary>
        /// Draws count + 1 road points, because the loop runs while count is still zero or more, so
        /// 5 gives 6 draws. The HashSet drops repeated positions, so the result can hold fewer
        /// entries, all with the same configured incident id.
        /// </summary>
        public static List<HeavyRainOccurance> GetIncidentOccurances(HeavyRainEventConfig config, int count)
        {
            // Get spawn positions
            var roads = GameManager.instance.CityArea.GetPoisOfType(PoiType.ROAD);
            var positions = new HashSet<Vector3>();

            // Select random positions
            while (count >= 0)
            {
                count--;
                positions.Add(roads.RandomElement().GetPoint());
            }

            var occurances = new List<HeavyRainOccurance>();
            foreach (var position in positions)
            {
                occurances.Add(new HeavyRainIncident { position = position, incidentId = config.heavyRainIncidentId});
            }

            return occurances;
        }


        /// <summary>
        /// Base for a planned rain effect: a world position plus Spawn, which applies the effect at
        /// that position when called.
        /// </summary>
        public abstract class HeavyRainOccurance
        {
            public Vector3 position;

            public abstract void Spawn();
        }

        public class HeavyRainIncident : HeavyRainOccurance
        {
            public string incidentId;

            public override void Spawn()
            {
                // The spawn runs as a coroutine, and the response object is not stored, so nothing
                // here reads the spawned incident back.
                CoroutineRunner.instance.StartCoroutine(GameManager.instance.IncidentSpawner.SpawnIncidentAt(incidentId, position, new CoroutineResponse<incidents.Incident>()));
            }
        }

        public class HeavyRainFlood : HeavyRainOccurance
        {
            
            public override void Spawn()
            {
                // Requires the FloodGrid built in CreateSetup, which exists only when flood
                // occurrences were kept there.
                GameManager.instance.GridsParent.FloodGrid.StartFlood(position);
            }
        }
    }
}
