/*
 * Defaults for the heavy rain event: call and incident ids, start delays and durations picked by
 * three levels, the flood amount per water area, the spacing between rain occurrences, a minimum
 * incident count, and its own flood spread preset.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class HeavyRainEventConfig
    {
        public bool useCallScheduling;

        public string heavyRainCallId = "c_op_heavy_rainfall";
        public string heavyRainIncidentId = "rep_road_flood";

        /// <summary>
        /// Levels 1, 2 and 3 pair a start delay with a duration: 200/300, 600/700 and 900/2400.
        /// </summary>
        public float delayBeforeStartForWhen1 = 200f;
        public float delayBeforeStartForWhen2 = 600f;
        public float delayBeforeStartForWhen3 = 900f;

        public float timeForHowLong1 = 300f;
        public float timeForHowLong2 = 700f;
        public float timeForHowLong3 = 2400f;

        public float amountOfFloodPerWaterArea = 0.1f;

        public float delayBetweenRainOccurances = 140f;

        public int minIncidentOccurances = 2;

        /// <summary>
        /// Only the six numeric values are set here, so the building and road incident lists keep
        /// FloodConfig's defaults.
        /// </summary>
        public FloodConfig floodConfig = new FloodConfig() { initFloodValue = 6, initEnergy = 5f, transmissionPerSec = 0.3f, nextCellMultiplication = 0.8f, floodCellDecay = 0.01f, spawningIncidentsPseudoChance = 0.0001f };
    }
}
