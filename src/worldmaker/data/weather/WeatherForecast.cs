/*
 * Holds a forecast as parallel arrays of FORECAST_DIV slots plus one snow flag for the whole
 * period. GenerateGameplayForecast builds a perturbed twin without touching this instance, giving
 * each series its own fresh Perlin noise from the gameplay config. Precipitation and wind speed
 * stay non-negative and remain zero wherever they were zero. The CloudsGenerator then adjusts
 * clouds from the perturbed temperature and precipitation, and storms are recomputed from the same
 * values.
 */
using System.Linq;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.worldmaker.data.weather
{
	public class WeatherForecast
	{
		//size - WeatherForecastGenerator.FORECAST_DIV

		public float[] temperature;
		public float[] precipitation;
		public float[] windSpeed;
		public float[] windDir;
		public float[] clouds;
		public bool[] storm;
		public bool changeRainToSnow;

		/// <summary>
		/// Default forecast: 18 degrees in every slot and every other series zero. The field is
		/// readonly, but its arrays can still be written.
		/// </summary>
		public static readonly WeatherForecast DEFAULT_CONDITIONS = new WeatherForecast
		{
			temperature = new float[WeatherForecastGenerator.FORECAST_DIV]
				.Fill(18),
			precipitation = new float[WeatherForecastGenerator.FORECAST_DIV]
				.Fill(0),
			windSpeed = new float[WeatherForecastGenerator.FORECAST_DIV]
				.Fill(0),
			windDir = new float[WeatherForecastGenerator.FORECAST_DIV]
				.Fill(0),
			clouds = new float[WeatherForecastGenerator.FORECAST_DIV]
				.Fill(0),
			storm = new bool[WeatherForecastGenerator.FORECAST_DIV]
				.Fill(false),
			changeRainToSnow = false
		};
		
		public WeatherForecast()
		{
		}

		public WeatherForecast GenerateGameplayForecast(WeatherForecastGenerator generator)
		{
			WeatherGameplayGeneration gameplayGeneration = Singleton<Config>.instance.devConfig.weatherConfig.generationConfig.gameplayGeneration;
			
			float[] modifiedPrecipitation = this.ModifiedPositiveValues(this.precipitation, gameplayGeneration.precNoiseMultiplier,
				gameplayGeneration.precNoiseDelta);
			float[] modifiedTemperature =
				this.ModifiedValues(this.temperature, gameplayGeneration.tempNoiseMultiplier, gameplayGeneration.tempNoiseDelta);
			float[] modifiedWindSpeed = this.ModifiedPositiveValues(this.windSpeed,
				gameplayGeneration.windSpeedNoiseMultiplier,
				gameplayGeneration.windSpeedNoiseDelta);
			float[] modifiedWindDir = this.ModifiedValues(this.windDir, gameplayGeneration.windDirNoiseMultiplier, gameplayGeneration.windDirNoiseDelta);
			float[] modifiedClouds =
				this.ModifiedValues(this.clouds, gameplayGeneration.cloudNoiseMultiplier, gameplayGeneration.cloudNoiseDeltaMultiplier);
			
			generator.CloudsGenerator.ApplyOtherConditions(modifiedClouds, modifiedTemperature, modifiedPrecipitation);

			bool[] modifiedStorm = generator.PrecipitationGenerator.GetStormOccurrence(modifiedTemperature, modifiedPrecipitation);

			return new WeatherForecast
			{
				precipitation = modifiedPrecipitation,
				temperature = modifiedTemperature,
				windSpeed = modifiedWindSpeed,
				windDir = modifiedWindDir,
				clouds = modifiedClouds,
				storm = modifiedStorm,
				changeRainToSnow = this.changeRainToSnow
			};
		}

		private float[] ModifiedValues(float[] array, float multiplier, float stepDiv)
		{
			float[] modifiedArray = new float[array.Length];
			float[] noise = WeatherForecastGenerator.GetPerlinNoiseArray(array.Length, stepDiv);
			for (int i = 0; i < array.Length; i++)
			{
				// Noise near 0.5 leaves a value almost unchanged. Value 10, multiplier 4 and noise
				// 0.8 give 10 + 4 * -0.3 = 8.8.
				modifiedArray[i] = array[i] + multiplier * (0.5f - noise[i]);
			}

			return modifiedArray;
		}

		private float[] ModifiedPositiveValues(float[] array, float multiplier, float stepDiv)
		{
			float[] modifiedArray = new float[array.Length];
			float[] noise = WeatherForecastGenerator.GetPerlinNoiseArray(array.Length, stepDiv);
			for (int i = 0; i < array.Length; i++)
			{
				// A dry slot stays dry, so noise cannot invent precipitation or wind. A value of
				// 0.3 with multiplier 2 and noise 0.9 becomes -0.5 and is clamped to 0.
				if (array[i] > 0)
				{
					modifiedArray[i] = Mathf.Max(0, array[i] + multiplier * (0.5f - noise[i]));
				}
				else
				{
					modifiedArray[i] = 0;
				}
			}

			return modifiedArray;
		}

	}
}
