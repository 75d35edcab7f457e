/*
 * Defaults for the flood event, together with FloodConfig, the shared type that holds flood spread
 * values. FloodEventConfig sets where flood points and barricades go and how barrier incidents are
 * spawned and checked. FloodConfig holds the spread numbers and the lists of building and road
 * incident ids. The heavy rain and tsunami configs each build their own FloodConfig with different
 * numbers.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class FloodEventConfig
    {
        public float floodPointsOffset = 0.25f;
        public float riverLeftRightOffset = 0.5f;

        public float distanceBetweenFloodPoints = 2f;

        /// <summary>
        /// By default a flood has between 5 and 20 points.
        /// </summary>
        public int minFloodPoints = 5;
        public int maxFloodPoints = 20;

        public float minDistanceBetweenBarricades = 0.1f;

        public string floodBarrierIncidentId = "rep_flood_barrier";

        public float delayBetweenBarriersSpawns = 3f;

        public float delayBeforeCheckingBarriersStarts = 300f;

        public float delayBetweenCheckingBarriers = 100f;

        public int minCellsDistanceFromBorder = 5;

        public FloodConfig floodConfig = new FloodConfig();
    }

    [Serializable]
    public class FloodConfig
    {
        public float initFloodValue = 15f;
        public float initEnergy = 5f;
        public float transmissionPerSec = 0.02f;
        public float nextCellMultiplication = 0.9f;
        public float floodCellDecay = 0.02f;
        /// <summary>
        /// The default is 1e-9. A config that sets this value in an object initializer replaces it;
        /// the heavy rain config, for example, uses 1e-4.
        /// </summary>
        public float spawningIncidentsPseudoChance = 0.000000001f;

        /// <summary>
        /// These arrays are created for each FloodConfig instance. An object initializer that also
        /// sets them, as the tsunami presets do, replaces them after the defaults are built.
        /// </summary>
        public string[] buildingIncidents = new string[] { "rep_construction", "rep_nopowerarea", "rep_trapped", "rep_collapse", "rep_flood_roofstuck" };
        public string[] roadIncidents = new string[] { "rep_water_pipe", "rep_roaddamage", "rep_electric", "rep_hydrant", "rep_roadsign", "rep_treeonroad", "rep_treeoncar", "rep_broken", "rep_underpass",
                                                       "rep_basement", "rep_billboard", "rep_flood_boat", "rep_flood_car" };
    }
}
