/*
 * Finds places to put flood barriers. It tries water districts that contain rivers, largest water
 * area first, and returns the first non-empty result. For one district, it takes points on an
 * offset outline of the water and keeps those that sit on road cells, stay clear of the grid
 * border, are spaced apart and lie in a city district. The longest river is then sampled into
 * points and thinned to the configured maximum, and each river point is snapped to its nearest
 * barrier candidate with duplicates dropped. A district that ends up below minFloodPoints at
 * either stage yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using EPPZ.Geometry.Model;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents
{
    public class FloodSetup
    {
        public static List<Vector3> FindFloodStartingPoints(FloodEventConfig config)
        {
            var waterDistricts = GameManager.instance.CityArea.WaterDistricts
                .Where(w => !w.WaterPolygons.Rivers.IsNullOrEmpty())
                .OrderByDescending(w => w.WaterPolygons.Water.absArea);
            // Declared outside the loop, so after all districts fail the method returns the last
            // district's result, which is null or empty.
            List<Vector3> startPointsForDistrict = null;
            foreach (var waterDistrict in waterDistricts)
            {
                try
                {
                    startPointsForDistrict = FindStartingPointsForDistrict(waterDistrict, config);
                }
                catch (Exception e)
                {
                    // An exception in one district is logged, and the search moves on to the next
                    // district.
                    Debug.LogError("error trying to find pos for flood: " + e.Message + e.StackTrace);
                }


                if (!startPointsForDistrict.IsNullOrEmpty())
                {
                    return startPointsForDistrict;
                }
            }

            return startPointsForDistrict;
        }

        public static List<Vector3> FindStartingPointsForDistrict(WaterDistrict waterDistrict, FloodEventConfig config)
        {
            // First cannot find an empty list here, because callers only pass districts whose
            // Rivers list is non-empty.
            var riverToFlood = waterDistrict.WaterPolygons.Rivers.OrderByDescending(r => r.Length).First();

            Polygon waterPolygon = waterDistrict.WaterPolygons.Water.SimplifiedAndRoundedOffsetPolygon(config.floodPointsOffset);

            List<Vector2> pointsAroundWater = waterPolygon.GetAllPoints().ToList();
            List<Vector3> barrierPoints = new List<Vector3>();

            // The cell must satisfy margin < x < Width − margin. For example, with width 100 and
            // margin 5, x must be 6 to 94.
            int xMax = GameManager.instance.GridsParent.FireGrid.Width - config.minCellsDistanceFromBorder;
            int yMax = GameManager.instance.GridsParent.FireGrid.Height - config.minCellsDistanceFromBorder;

            // Going backwards decides which of two close points wins the spacing check: the later
            // outline point is kept.
            for (int i = pointsAroundWater.Count - 1; i >= 0; i--)
            {
                var cell = GameManager.instance.GridsParent.FireGrid.VectorToGridIndex(pointsAroundWater[i]);
                if (
                    GameManager.instance.GridsParent.FireGrid.HasRoad(cell)
                    && cell.x > config.minCellsDistanceFromBorder && cell.x < xMax
                    && cell.y > config.minCellsDistanceFromBorder && cell.y < yMax
                    )
                {
                    var point = pointsAroundWater[i].ToVector3WithoutY();
                    // The squared distance is compared directly with minDistanceBetweenBarricades,
                    // so the config value is in squared units; 25 means 5 units apart. The point
                    // must also resolve to a city district.
                    if (!barrierPoints.Any(b => (b - point).sqrMagnitude < config.minDistanceBetweenBarricades) &&
                        GameManager.instance.CityArea.GetDistrictForPoint(pointsAroundWater[i]))
                    {
                        barrierPoints.Add(point);
                    }
                }
            }

            if (barrierPoints.Count == 0)
            {
                return null;
            }

            var riverPoints = riverToFlood.GetFloodPoints(config.distanceBetweenFloodPoints);
            // The river is too short to give enough points at the configured spacing.
            if (riverPoints.Count < config.minFloodPoints)
            {
                return null;
            }

            if (riverPoints.Count > config.maxFloodPoints)
            {
                riverPoints = ReduceRiverPointsNumber(riverPoints, config);
            }

            List<Vector3> floodPoints = new List<Vector3>();
            foreach (var riverPoint in riverPoints)
            {
                // Several river points can snap to the same barrier, and Contains removes repeats.
                // That is why the count is checked again against minFloodPoints afterward.
                var possibleFloodPoint = FindClosestBarricadePoint(riverPoint, barrierPoints);
                if (!floodPoints.Contains(possibleFloodPoint))
                {
                    floodPoints.Add(possibleFloodPoint);
                }
            }

            if (floodPoints.Count < config.minFloodPoints)
            {
                return null;
            }

            return floodPoints;
        }

        /// <summary>
        /// Linear scan for the smallest squared distance. With an empty list, it returns riverPoint
        /// itself.
        /// </summary>
        public static Vector3 FindClosestBarricadePoint(Vector3 riverPoint, List<Vector3> barricadePoints)
        {
            float bestSqrMagnitude = float.MaxValue;
            var bestPoint = riverPoint;
            foreach (var pos in barricadePoints)
            {
                float currentSqrMagnitude = Vector3.SqrMagnitude(pos - riverPoint);
                if (currentSqrMagnitude < bestSqrMagnitude)
                {
                    bestSqrMagnitude = currentSqrMagnitude;
                    bestPoint = pos;
                }
            }
            return bestPoint;
        }

        /// <summary>
        /// Keeps roughly evenly spaced points. It is only called when Count &gt; maxFloodPoints, so
        /// the step is above 1. For example, 10 points with a max of 4 give a step of 2.5, and the
        /// kept indices are 2, 5 and 7. Because of the strict comparison, that is 3 points, fewer
        /// than the max.
        /// </summary>
        public static List<Vector3> ReduceRiverPointsNumber(List<Vector3> list, FloodEventConfig config)
        {
            // The float cast keeps the fractional step; integer division would give 2 in the
            // example.
            float remove = (float) list.Count / config.maxFloodPoints;
            float count = 0;
            var newPositions = new List<Vector3>();
            for (int i = 0; i < list.Count; i++)
            {
                count++;
                if (count > remove)
                {
                    count -= remove;
                    newPositions.Add(list[i]);
                }
            }

            return newPositions;
        }
    }
}
