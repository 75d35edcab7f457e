/*
 * Adds points of interest to each flood fill of districts. For police, hospital and fire station
 * it makes sure there is at least one, one in each large district that has none, and a count in
 * proportion to the summed career points; a school gets only the at-least-one rule. New points sit
 * on an existing road and go both into the district and into spawnedPois. Afterwards every
 * district id is recorded in dontSpawnAt, and both random sources are seeded from the first
 * district's id, so the same input always gives the same placements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    public class AdditionalPOISpawner
    {
        private FloodFillGroup floodFillGroup;
        private SpawnedPois spawnedPois;
        private float poiToCareerPointsRatio;
        private float maxAreaWithoutPoi;

        public AdditionalPOISpawner(FloodFillGroup floodFillGroup, SpawnedPois spawnedPois)
        {
            this.floodFillGroup = floodFillGroup;
            this.spawnedPois = spawnedPois;
            poiToCareerPointsRatio = Config.instance.devConfig.cityGeometry.minPoiToCareerPointsRatio;
            maxAreaWithoutPoi = Config.instance.devConfig.cityGeometry.maxSqrKmWithoutPoi;
        }

        public void SpawnIfNeeded()
        {
            foreach (FloodFillGroup.FloodFill floodFill in floodFillGroup.FloodFills)
            {
                ProcessFloodFill(floodFill);
            }
        }

        /// <summary>
        /// Needs at least one district, since Districts[0] seeds both generators. The PseudoRandom
        /// picks roads and the System.Random picks districts; both are shared across the four
        /// types, so the call order changes each placement.
        /// </summary>
        private void ProcessFloodFill(FloodFillGroup.FloodFill floodFill)
        {
            int totalArea = GetTotalArea(floodFill.Districts);
            PseudoRandom rng = new PseudoRandom(floodFill.Districts[0].DistrictBounds.id);
            System.Random rngRange = new System.Random((int) floodFill.Districts[0].DistrictBounds.id);
            ProcessPois(floodFill, totalArea, PoiType.POLICE_STATION, "police", rng, rngRange);
            ProcessPois(floodFill, totalArea, PoiType.HOSPITAL, "hospital", rng, rngRange);
            ProcessPois(floodFill, totalArea, PoiType.FIRE_STATION, "fire_station", rng, rngRange);
            MinOnePerFloodFill(floodFill, PoiType.SCHOOL, "school", rng);
            SaveNewDistricts(floodFill);
        }

        /// <summary>
        /// Runs last, so during ProcessPois the dontSpawnAt filter excludes only districts recorded
        /// by earlier flood fills or earlier runs.
        /// </summary>
        private void SaveNewDistricts(FloodFillGroup.FloodFill floodFill)
        {
            foreach (DistrictFactory<District> df in floodFill.Districts)
            {
                if (!spawnedPois.dontSpawnAt.Contains(df.DistrictBounds.id))
                {
                    spawnedPois.dontSpawnAt.Add(df.DistrictBounds.id);
                }
            }
        }

        /// <summary>
        /// Works in three passes: at least one point in the flood fill; then one in each district
        /// larger than maxAreaWithoutPoi that lacks this type and has over 100 highways; then
        /// enough to reach floor(careerPoints × ratio). Example: 250 points, ratio 0.01 and two
        /// existing points give floor(2.5) - 2 = 0 more.
        /// </summary>
        private void ProcessPois(FloodFillGroup.FloodFill floodFill, float areaCareerPoints, PoiType type,
            String typeName, PseudoRandom rng, System.Random rngRange)
        {
            MinOnePerFloodFill(floodFill, type, typeName, rng);
            foreach (DistrictFactory<District> df in floodFill.Districts)
            {
                if (df.DistrictBounds.sqrKm > maxAreaWithoutPoi &&
                    df.GetAreaPOI().GetPoisOfType(type).Count() == 0 && df.Highways.Count > 100)
                {
                    SpawnPoi(df, rng, typeName, type);
                    Debug.Log("District " + df.DistrictBounds.name + " is big and does not have poi of type: " + type +
                              ". Spawning...");
                }
            }
            // Points from the first two passes are counted here, so they reduce the number still
            // needed.
            int needed = Mathf.FloorToInt(areaCareerPoints * poiToCareerPointsRatio) -
                         GetPois(floodFill, type).Count();
            if (needed > 0)
            {
                IEnumerable<DistrictFactory<District>> districts = floodFill.Districts
                    .Where(d => !spawnedPois.dontSpawnAt.Contains(d.DistrictBounds.id) && d.Highways.Count > 100);
                Debug.Log("Need " + needed + " more pois of type " + type + " on total area career points of " +
                          areaCareerPoints);
                for (int i = 0; i < needed; i++)
                {
                    // Picks at random, with repeats allowed, among districts not yet in
                    // dontSpawnAt that have over 100 highways. With no such district it falls back
                    // to the last one, which still gets a point only if it has over 100 highways,
                    // so needed can remain partly unmet.
                    DistrictFactory<District> df = districts != null && districts.Count() > 0
                        ? districts.ElementAt(rngRange.Next(districts.Count()))
                        : floodFill.Districts.Last();
                    if (df.Highways.Count > 100)
                        SpawnPoi(df, rng, typeName, type);
                }
            }
        }

        /// <summary>
        /// Prefers the root district. If the root has 100 highways or fewer, it takes the first
        /// district AnyMaxBy returns for highway count, whatever that count is.
        /// </summary>
        private void MinOnePerFloodFill(FloodFillGroup.FloodFill floodFill, PoiType type, string typeName,
            PseudoRandom rng)
        {
            if (GetPois(floodFill, type).Count() == 0)
            {
                DistrictFactory<District> df = floodFill.Districts[0].Highways.Count <= 100
                    ? floodFill.Districts.AnyMaxBy(d => d.Highways.Count).First()
                    : floodFill.Districts[0];
                SpawnPoi(df, rng, typeName, type);
                Debug.Log("Floodfill root district " + df.DistrictBounds.name + " does not have poi of type: " + type +
                          ". Spawning...");
            }
        }

        /// <summary>
        /// Adds the point to the district's area with the true flag and to spawnedPois under the
        /// district id with false.
        /// </summary>
        private void SpawnPoi(DistrictFactory<District> district, PseudoRandom rng, string typeName, PoiType type)
        {
            OsmPOI poi = CreatePoi(district.Highways, rng, typeName);
            district.GetAreaPOI().AddPoi(poi, type, true);
            spawnedPois.AddPoi(district.DistrictBounds.id, poi, type, false);
        }

        private IObjectOnMap[] GetPois(FloodFillGroup.FloodFill floodFill, PoiType type)
        {
            List<IObjectOnMap> result = new List<IObjectOnMap>();
            foreach (DistrictFactory<District> district in floodFill.Districts)
            {
                result.AddRange(district.GetAreaPOI().GetPoisOfType(type));
            }

            return result.ToArray();
        }

        private int GetTotalArea(List<DistrictFactory<District>> districts)
        {
            return districts.Sum(d => d.DistrictBounds.CareerPoints);
        }

        /// <summary>
        /// Prefers roads with roadClass above 0 and falls back to all highways, which must not be
        /// empty. The index is the integer part of nextFloat × count, so 0.7 with 5 roads picks
        /// index 3. The point copies that road's id and position.
        /// </summary>
        private OsmPOI CreatePoi(List<OsmRoute> highways, PseudoRandom rng, string typeName)
        {
            IEnumerable<OsmRoute> roads = highways.Where(h => h.roadClass > 0);
            if (roads.Count() == 0)
                roads = highways;
            OsmRoute road = roads.ElementAt((int) (rng.nextFloat() * roads.Count()));
            return new OsmPOI()
            {
                type = typeName,
                isBuilding = false,
                id = road.id,
                x = road.x,
                y = road.y,
                worldCoordinates = road.worldCoordinates
            };
        }
    }
}
