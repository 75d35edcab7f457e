/*
 * Holds weather tuning as nested plain data. WeatherConfig owns a WeatherGeneration, which owns a
 * WeatherGameplayGeneration, and each is created by its field initializer. WeatherNotifications
 * keeps its thresholds apart, and the snow-burial fields sit directly on WeatherConfig. Values
 * marked as percentages are stored as fractions, so 75.0f / 100.0f becomes 0.75.
 */
using System;
using UnityEngine;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class WeatherNotifications
    {
        /// <summary>
        /// Thresholds with their units in the names: 30 and -10 for temperature, 15 for wind speed
        /// and 7 for rain.
        /// </summary>
        public float hotTmpC = 30;
        public float coldTmpC = -10;
        public float windSpeedMs = 15;
        public float rainAmountMm = 7;
    }
    [Serializable]
    public class WeatherConfig
    {
        public bool buryUnitInSnowTest;
        public bool changeWeather = true;
        public WeatherGeneration generationConfig = new WeatherGeneration();

        /// <summary>
        /// The two burial thresholds (-6 and 6) and the chance (8) are ints, while the interval is
        /// a float defaulting to 5.
        /// </summary>
        public int temperatureNeededToBuryUnitInSnow = -6;
        public int precipitationNeededToBuryUnitInSnow = 6;
        public int chanceToBuryUnitInSnow = 8;
        public float buryUnitInSnowInterval = 5;
    }
    [Serializable]
    public class WeatherGeneration
    {
        // temperature
        public float dayTemperatureIncrease = 0.75f;
        public float tempNoiseMultiplier = 10;
        public float tempNoiseDelta = 0.2f;
        public float tempFrostDecrease = 5;
        public float tempRainDecreaseRatio = 0.7f;
        public float maxTempDecreasedByRain = 5f;

        // precipitation
        public float minPrecMultiplier = 0.5f;
        public float maxPrecMultiplier = 1.5f;
        public float precNoiseMultiplier = 20;
        public float precNoiseDelta = 0.15f;

        // wind speed
        public float minWindSpeedMultiplier = 0.5f;
        public float maxWindSpeedMultiplier = 1.5f;
        public float windSpeedNoiseMultiplier = 20;
        public float windSpeedNoiseDelta = 0.15f;

        // wind direction
        public float windDirNoiseMultiplier = 200;
        public float windDirNoiseDelta = 0.25f;

        // clouds
        public float minCloudsMultiplier = 0.5f;
        public float maxCloudsMultiplier = 1.2f;
        public float reducingCloudsTempThreshold = 25;
        public float highTempCloudsReduction = 40;
        public float cloudNoiseMultiplier = 100;
        /// <summary>
        /// The division gives 0.1.
        /// </summary>
        public float cloudNoiseDeltaMultiplier = 10.0f / 100.0f;  // % * DELTA

        // storm
        public float stormTempThreshold = 15;
        public float stormRainThreshold = 2;
        /// <summary>
        /// The division gives 0.75, stored as a fraction rather than a whole percentage.
        /// </summary>
        public float stormChance = 75.0f / 100.0f;  // %

        /// <summary>
        /// The gameplay generation values form a separate object with their own noise multipliers
        /// and deltas, so they can differ from the ones above. By default, its deltas are all 0.15.
        /// </summary>
        public WeatherGameplayGeneration gameplayGeneration = new WeatherGameplayGeneration();
    }

    [Serializable]
    public class WeatherGameplayGeneration
    {
        // temperature
        public float tempNoiseMultiplier = 10;
        public float tempNoiseDelta = 15.0f / 100.0f;     // %

        // precipitation
        public float precNoiseMultiplier = 10;
        public float precNoiseDelta = 15.0f / 100.0f; // %

        // wind speed
        public float windSpeedNoiseMultiplier = 10;
        public float windSpeedNoiseDelta = 15.0f / 100.0f;    // %

        // wind direction
        public float windDirNoiseMultiplier = 100;
        public float windDirNoiseDelta = 15.0f / 100.0f;  // %

        // clouds        
        public float cloudNoiseMultiplier = 20;
        public float cloudNoiseDeltaMultiplier = 15.0f / 100.0f;  // % * DELTA
    }
}
