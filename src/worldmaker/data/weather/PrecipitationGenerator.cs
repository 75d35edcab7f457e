/*
 * Produces a 12-entry precipitation curve for one month. A random draw against the climate's share
 * of wet days decides whether the curve is all zero. Otherwise the month's normal precipitation is
 * converted to a per-wet-day total, and a noisy curve is shifted until its positive entries sum to
 * it. GetStormOccurrence separately flags slots for storms.
 */
using System;
using System.Linq;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.worldmaker.data.weather
{
	public class PrecipitationGenerator
	{
		public PrecipitationGenerator(WeatherForecastGenerator mainGenerator, CityClimate climate)
		{
			this.mainGenerator = mainGenerator;
			this.climate = climate;
			this.config = Singleton<Config>.instance.devConfig.weatherConfig.generationConfig;
		}
		
		public float[] Generate(int month, int monthIndex)
		{
			int daysInMonth = DateTime.DaysInMonth(2020, month);
			if (Random.value > climate.precipitation.wetDays[monthIndex] / daysInMonth)
			{
				return mainGenerator.CreateAndFill(12, 0);
			}

			// For example, normP 2 over 30 days with 10 wet days gives 6, which is then scaled by
			// a random config multiplier.
			float totalPrec = climate.precipitation.normP[monthIndex] * daysInMonth / climate.precipitation.wetDays[monthIndex];
			totalPrec *= Random.Range(config.minPrecMultiplier, config.maxPrecMultiplier);

			return PrecipitationChart(totalPrec);
		}
		
		private float[] PrecipitationChart(float totalPrec)
		{
			float[] prec = mainGenerator.CreateAndFill(12, 100);
			mainGenerator.ApplyNoise(prec, config.precNoiseMultiplier, config.precNoiseDelta);
			FitChartToPrecipitation(prec, totalPrec);

			return prec;
		}
		
		/// <summary>
		/// Subtracts an equal share of the surplus from every positive entry and zeroes entries at
		/// 0 or below. It repeats while any entry went negative. For example, [100, 10] with a
		/// total of 50 first becomes [70, -20], and the second pass gives [50, 0].
		/// </summary>
		private void FitChartToPrecipitation(float[] prec, float totalPrec)
		{
			float currentSum = prec.Where(p => p > 0).Sum();
			float differencePerValue = (currentSum - totalPrec) / prec.Where(p => p > 0).Count();

			bool recalculate = false;
			for (int i = 0; i < prec.Length; i++)
			{
				if (prec[i] <= 0)
				{
					prec[i] = 0;
					continue;
				}
				
				prec[i] -= differencePerValue;
				if (prec[i] < 0)
				{
					recalculate = true;
				}
			}

			if (recalculate)
			{
				FitChartToPrecipitation(prec, totalPrec);
			}
		}
		
		/// <summary>
		/// A slot gets a storm only when both thresholds are exceeded and the random roll falls
		/// below stormChance.
		/// </summary>
		public bool[] GetStormOccurrence(float[] temp, float[] prec)
		{
			bool[] hasStorm = new bool[temp.Length];
			for (int i = 0; i < temp.Length; i++)
			{
				if (temp[i] > config.stormTempThreshold && prec[i] > config.stormRainThreshold 
				                                        && Random.value < config.stormChance)
				{
					hasStorm[i] = true;
				}
				else
				{
					hasStorm[i] = false;
				}
			}
			
			return hasStorm;
		}
		
		private WeatherForecastGenerator mainGenerator;
		private CityClimate climate;
		WeatherGeneration config;
	}
}
