/*
 * Builds a 12-entry cloud cover curve for one month. The climate's monthly cloud value is scaled
 * by a random config multiplier and spread over 12 slots. Perlin noise, stepped faster where wind
 * is stronger, is then added. Finally, slots above the temperature threshold are lowered and slots
 * with precipitation are raised to at least 40. temp, prec and windSpeed are read index by index
 * and need at least as many entries as the curve.
 */
using UnityEngine;
using com.drarezo.operator112.webservices;
using com.drarezo.operator112.util;

namespace com.drarezo.worldmaker.data.weather
{
	public class CloudsGenerator
	{
		public CloudsGenerator(WeatherForecastGenerator mainGenerator, CityClimate climate)
		{
			this.mainGenerator = mainGenerator;
			this.climate = climate;
			this.config = Singleton<Config>.instance.devConfig.weatherConfig.generationConfig;
		}
		
		public float[] Generate(int monthIndex, float[] temp, float[] prec, float[] windSpeed)
		{
			// For example, a climate value of 50 with a multiplier range of 0.8 to 1.2 gives a
			// total between 40 and 60.
			float totalClouds = this.climate.clouds[monthIndex] * Random.Range(this.config.minCloudsMultiplier, this.config.maxCloudsMultiplier);
			float[] clouds = this.mainGenerator.CreateAndFill(12, totalClouds);
			this.ApplyNoise(clouds, this.config.cloudNoiseMultiplier, this.config.cloudNoiseDeltaMultiplier, windSpeed);
			this.ApplyOtherConditions(clouds, temp, prec);

			return clouds;
		}

		public void ApplyOtherConditions(float[] clouds, float[] temp, float[] prec)
		{
			// The temperature cut runs before the precipitation floor, so a hot slot with rain
			// still ends at 40 or more. For example, 35 minus a reduction of 10 gives 25, which
			// the rain then raises to 40.
			this.ApplyTemp(clouds, temp);
			this.ApplyPrecipitation(clouds, prec);
		}
		
		/// <summary>
		/// Random seeds make each call differ. The sample position moves by i times speedMultiplier
		/// times that slot's wind speed, so stronger wind samples farther apart and gives a curve
		/// that changes faster. Subtracting the noise from 0.5 centres the change near zero before
		/// it is scaled by multiplier.
		/// </summary>
		public void ApplyNoise(float[] array, float multiplier, float speedMultiplier, float[] windSpeed)
		{
			float seedX = Random.Range(0f, 1000f);
			float seedZ = Random.Range(0f, 1000f);

			for (int i = 0; i < array.Length; i++)
			{
				array[i] += multiplier * (0.5f - Mathf.PerlinNoise(seedX + i * speedMultiplier * windSpeed[i], seedZ));
			}
		}

		private void ApplyTemp(float[] clouds, float[] temp)
		{
			for (int i = 0; i < clouds.Length; i++)
			{
				if (temp[i] > this.config.reducingCloudsTempThreshold)
				{
					clouds[i] -= this.config.highTempCloudsReduction;
				}
			}
		}

		private void ApplyPrecipitation(float[] clouds, float[] prec)
		{
			for (int i = 0; i < clouds.Length; i++)
			{
				if (prec[i] > 0)
				{
					// For example, a slot at 25 with any rain becomes 40, while a slot at 60 stays
					// at 60.
					clouds[i] = Mathf.Max(clouds[i], 40);
				}
			}
		}
		
		private WeatherForecastGenerator mainGenerator;
		private CityClimate climate;
		private WeatherGeneration config;
	}
}
