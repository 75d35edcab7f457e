/*
 * Turns a weather forecast and the level's night flag into one map of incident tag weights for
 * each forecast entry. The constructor and NewWeather both rebuild the whole list, and
 * GetModifiers reads one entry by index. Each weight ramps linearly from 0 to 1 between two
 * thresholds, and tags with weight 0 are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.worldmaker.data.weather;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class DutyConditions
	{
		private WeatherForecast weatherData;

		private LevelData levelData;

		private List<Dictionary<IncidentTagType, float>> modifiers;

		public DutyConditions(WeatherForecast weatherData, LevelData levelData)
		{
			this.weatherData = weatherData;
			this.levelData = levelData;
			modifiers = new List<Dictionary<IncidentTagType, float>>();
			CalculateConditions();
		}

		public Dictionary<IncidentTagType, float> GetModifiers(int index)
		{
			return modifiers[index];
		}

		public void NewWeather(WeatherForecast weatherData)
		{
			this.weatherData = weatherData;
			CalculateConditions();
		}

		/// <summary>
		/// The entry count follows the temperature array, so windSpeed and precipitation must be at
		/// least as long. Day or Night is always present with weight 1.
		/// </summary>
		private void CalculateConditions()
		{
			modifiers.Clear();
			for (int i = 0; i < weatherData.temperature.Length; i++)
			{
				Dictionary<IncidentTagType, float> dictionary = new Dictionary<IncidentTagType, float>();
				if (!levelData.isNight)
				{
					dictionary.Add(IncidentTagType.Day, 1f);
				}
				else
				{
					dictionary.Add(IncidentTagType.Night, 1f);
				}
				dictionary.Add(IncidentTagType.Wind, GetIncreasingModifier(weatherData.windSpeed[i], 10f, 15f));
				// Exactly 0 degrees goes to the Cold branch, where it gives 0 and is filtered out;
				// 25 degrees gives Hot 0.5.
				if (weatherData.temperature[i] > 0f)
				{
					dictionary.Add(IncidentTagType.Hot, GetIncreasingModifier(weatherData.temperature[i], 20f, 30f));
				}
				else
				{
					dictionary.Add(IncidentTagType.Cold, GetDecreasingModifier(weatherData.temperature[i], 0f, -10f));
				}
				if (weatherData.changeRainToSnow)
				{
					dictionary.Add(IncidentTagType.Snow, GetIncreasingModifier(weatherData.precipitation[i], 0f, 2.5f));
				}
				else
				{
					dictionary.Add(IncidentTagType.Rain, GetIncreasingModifier(weatherData.precipitation[i], 2.5f, 10f));
				}
				dictionary = (from pair in dictionary
					where pair.Value > 0f
					select pair).ToDictionary((KeyValuePair<IncidentTagType, float> d) => d.Key, (KeyValuePair<IncidentTagType, float> d) => d.Value);
				modifiers.Add(dictionary);
			}
		}

		/// <summary>
		/// With thresholds 10 and 15, 12.5 gives (12.5 - 10) / 5 = 0.5, anything below 10 gives 0
		/// and anything above 15 gives 1.
		/// </summary>
		private float GetIncreasingModifier(float x, float min, float max)
		{
			if (x < min)
			{
				return 0f;
			}
			if (x > max)
			{
				return 1f;
			}
			return GetLinearModifier(x, min, max);
		}

		/// <summary>
		/// Thresholds run downward: with 0 and -10, a value of -5 gives (-5 - 0) / (-10 - 0) = 0.5,
		/// and anything below -10 gives 1.
		/// </summary>
		private float GetDecreasingModifier(float x, float min, float max)
		{
			if (x > min)
			{
				return 0f;
			}
			if (x < max)
			{
				return 1f;
			}
			return GetLinearModifier(x, min, max);
		}

		private float GetLinearModifier(float x, float min, float max)
		{
			return (x - min) / (max - min);
		}
	}
}
