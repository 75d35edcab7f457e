/*
 * Defaults for the tsunami event: scheduling, wave type and looping, impact point thresholds,
 * incident ids, the parallel wave layout, distances and wave speed picked by level, and three
 * flood spread presets. The deep, when and high levels each select one value from a set of three.
 * Each flood preset builds a FloodConfig and sets all of its fields, including new arrays that
 * hold the same ids as FloodConfig's default lists.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class TsunamiEventConfig
    {
        public bool useCallScheduling;

        /// <summary>
        /// The parallel waves, whose count the "deep" answer sets, are the default. With repeat
        /// the waves come again timeBetweenLoops seconds after the flooded area has no incidents.
        /// </summary>
        public WaveType waveType = WaveType.DecreasingMultipleWaves;
        /// <summary>
        /// This field has no initializer, so looping is off by default.
        /// </summary>
        public bool repeat;
        public float timeBetweenLoops = 60f;

        /// <summary>
        /// This field has no initializer, so this threshold starts at 0, while the non-parallel
        /// threshold below starts at 25.
        /// </summary>
        public float minParallelLandLengthToBeImpactPointSqr;

        public string tsunamiCallId = "c_op_water_tsunami";

        public string tsunamiIncidentId = "rep_tsunami_wave";
        public string tsunamiIncidentParId = "rep_tsunami_wave_par";



        /// <summary>
        /// Read as squared lengths, as the Sqr suffix suggests, 25 corresponds to a length of 5 and
        /// the 3 below to about 1.73.
        /// </summary>
        public float minLandLengthToBeImpactPointSqr = 25;

        public float maxWaterWidthToIgnoreAfterImpactPointSqr = 3;


        public float parallelWaveDistance = 1.5f;

        public float parallelWaveAngle = 100f;

        /// <summary>
        /// Deep levels 1 to 3 give 6, 10 and 14 parallel waves, rising in steps of 4.
        /// </summary>
        public int parallelWavesForDeep1 = 6;
        public int parallelWavesForDeep2 = 10;
        public int parallelWavesForDeep3 = 14;

        /// <summary>
        /// The when levels give distances of 28, 75 and 90.
        /// </summary>
        public float distanceForWhen1 = 28f;
        public float distanceForWhen2 = 75f;
        public float distanceForWhen3 = 90f;

        public float waveSpeed = 0.2f;

        /// <summary>
        /// The starting flood value grows 6, 10, 15 across the high presets. Level 2 has the
        /// fastest transmission, 4.8. Level 3 has the lowest energy, 2, and the smallest spawn
        /// chance, 1e-11, compared with 1e-6 and 1e-5 for the other two.
        /// </summary>
        public FloodConfig floodConfigForHigh1 = new FloodConfig() { initFloodValue = 6, initEnergy = 5f, transmissionPerSec = 2f, nextCellMultiplication = 0.9f, floodCellDecay = 0.04f, spawningIncidentsPseudoChance = 0.000001f, 
                                                                             buildingIncidents = new string[] { "rep_construction", "rep_nopowerarea", "rep_trapped", "rep_collapse", "rep_flood_roofstuck" },
                                                                            roadIncidents = new string[] { "rep_water_pipe", "rep_roaddamage", "rep_electric", "rep_hydrant", "rep_roadsign", "rep_treeonroad", "rep_treeoncar", "rep_broken", "rep_underpass",
                                                       "rep_basement", "rep_billboard", "rep_flood_boat", "rep_flood_car" } };

        public FloodConfig floodConfigForHigh2 = new FloodConfig() { initFloodValue = 10, initEnergy = 5f, transmissionPerSec = 4.8f, nextCellMultiplication = 0.9f, floodCellDecay = 0.08f, spawningIncidentsPseudoChance = 0.000010f,
                                                                            buildingIncidents = new string[] { "rep_construction", "rep_nopowerarea", "rep_trapped", "rep_collapse", "rep_flood_roofstuck" },
                                                                            roadIncidents = new string[] { "rep_water_pipe", "rep_roaddamage", "rep_electric", "rep_hydrant", "rep_roadsign", "rep_treeonroad", "rep_treeoncar", "rep_broken", "rep_underpass",
                                                       "rep_basement", "rep_billboard", "rep_flood_boat", "rep_flood_car" } };

        public FloodConfig floodConfigForHigh3 = new FloodConfig() { initFloodValue = 15, initEnergy = 2f, transmissionPerSec = 2f, nextCellMultiplication = 0.9f, floodCellDecay = 0.08f, spawningIncidentsPseudoChance = 0.000000000010f,
                                                                            buildingIncidents = new string[] { "rep_construction", "rep_nopowerarea", "rep_trapped", "rep_collapse", "rep_flood_roofstuck" },
                                                                            roadIncidents = new string[] { "rep_water_pipe", "rep_roaddamage", "rep_electric", "rep_hydrant", "rep_roadsign", "rep_treeonroad", "rep_treeoncar", "rep_broken", "rep_underpass",
                                                       "rep_basement", "rep_billboard", "rep_flood_boat", "rep_flood_car" } };
    }
}
