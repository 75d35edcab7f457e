/*
 * Builds the twelve-slot wind speed and direction series for the main generator. Speed starts from
 * the climate's monthly mean scaled by a random config multiplier, gets Perlin noise and is
 * clamped at zero. Direction starts from one random heading and gets noise.
 */
using com.drarezo.operator112.webservices;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.worldmaker.data.weather
{
    public class WindGenerator
    {
        private WeatherForecastGenerator mainGenerator;
        private CityClimate climate;

        private WeatherGeneration config;

        public WindGenerator(WeatherForecastGenerator mainGenerator, CityClimate climate)
        {
            this.mainGenerator = mainGenerator;
            this.climate = climate;
            this.config = Singleton<Config>.instance.devConfig.weatherConfig.generationConfig;
        }
        
        public float[] GetWindSpeed(int monthIndex)
        {
            float windSpeed = this.climate.windSpeed[monthIndex];
            // A mean of 4 with a multiplier of 1.5 fills every slot with 6 before noise.
            windSpeed *= Random.Range(this.config.minWindSpeedMultiplier, this.config.maxWindSpeedMultiplier);
            float[] windSpeedArray = this.mainGenerator.CreateAndFill(WeatherForecastGenerator.FORECAST_DIV, windSpeed);
            this.mainGenerator.ApplyNoise(windSpeedArray, this.config.windSpeedNoiseMultiplier, this.config.windSpeedNoiseDelta);
            for (int i = 0; i < windSpeedArray.Length; i++)
            {
                if (windSpeedArray[i] < 0)
                    windSpeedArray[i] = 0;
            }

            return windSpeedArray;
        }

        public float[] GetWindDirection()
        {
            // Integer Range excludes the maximum, so the heading is 0 to 359. Values are not
            // wrapped after noise and can leave that range.
            int windDirect = Random.Range(0, 360);
            float[] temp = this.mainGenerator.CreateAndFill(WeatherForecastGenerator.FORECAST_DIV, windDirect);
            this.mainGenerator.ApplyNoise(temp, this.config.windDirNoiseMultiplier, this.config.windDirNoiseDelta);
            return temp;
        }
    }
}
