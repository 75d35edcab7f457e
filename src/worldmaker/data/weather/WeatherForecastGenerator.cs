/*
 * Generates a weather forecast for a city climate and a month. The constructor wires four
 * sub-generators that keep a reference back to this object for CreateAndFill and ApplyNoise.
 * Generate runs them in a fixed order: precipitation first, since temperature is cooled by it,
 * then the snow flag from temperature, then wind. Clouds follow from temperature, precipitation
 * and wind speed, and storms from temperature and precipitation. The scripted overloads overlay
 * designer arrays onto a generated or existing forecast and recompute the snow flag.
 */
using System;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.webservices;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;

namespace com.drarezo.worldmaker.data.weather
{
	public class WeatherForecastGenerator
	{
		/// <summary>
		/// Slot count of every forecast series; TemperatureGenereator also uses 12 directly.
		/// </summary>
		public const int FORECAST_DIV = 12;
		
		public PrecipitationGenerator PrecipitationGenerator { get; private set; }
		public CloudsGenerator CloudsGenerator { get; private set; }

		private CityClimate climate;
		
		private TemperatureGenereator temperatureGenerator;
		private WindGenerator windGenerator;

		public WeatherForecastGenerator(CityClimate climate)
		{
			this.climate = climate;
			this.temperatureGenerator = new TemperatureGenereator(this, this.climate);
			this.PrecipitationGenerator = new PrecipitationGenerator(this, this.climate);
			this.windGenerator = new WindGenerator(this, this.climate);
			this.CloudsGenerator = new CloudsGenerator(this, this.climate);
		}

		public WeatherForecast Generate(int month, bool isDay)
		{
			// month is 1-based and index is the 0-based position in the climate's monthly tables.
			// month itself still goes to DateTime for day counts.
			int index = month - 1;
			float[] precipitation = this.PrecipitationGenerator.Generate(month, index);
			float[] temperature = this.temperatureGenerator.Generate(month, index, isDay, precipitation);
			bool changeRainToSnow = this.ShouldChangeRainToSnow(temperature);
			float[] windSpeed = this.windGenerator.GetWindSpeed(index);
			float[] windDir = this.windGenerator.GetWindDirection();
			float[] clouds = this.CloudsGenerator.Generate(index, temperature, precipitation, windSpeed);
			bool[] storm = this.PrecipitationGenerator.GetStormOccurrence(temperature, precipitation);

			return new WeatherForecast
			{
				temperature = temperature,
				precipitation = precipitation,
				windDir = windDir,
				windSpeed = windSpeed,
				clouds = clouds,
				changeRainToSnow = changeRainToSnow,
				storm = storm
			};
		}

		public WeatherForecast Generate(ScriptedWeather scriptedWeather, int month, bool isDay)
		{
			var result = Generate(month, isDay);
			
			this.BoundedCopy(scriptedWeather.clouds,               result.clouds,       "clouds");
			this.BoundedCopy(scriptedWeather.precipitation,        result.precipitation,"precipitation");
			this.BoundedCopy(scriptedWeather.storm,                result.storm,        "storm");
			this.BoundedCopy(scriptedWeather.temperature,          result.temperature,  "temperature");
			this.BoundedCopy(scriptedWeather.windDirection,        result.windDir,      "windDirection");
			this.BoundedCopy(scriptedWeather.windSpeed,            result.windSpeed,    "windSpeed");
			
			// Only the snow flag is recomputed after the overlay; clouds and storms keep the
			// generated or scripted values.
			result.changeRainToSnow = this.ShouldChangeRainToSnow(result.temperature);

			return result;
		}
		
		public WeatherForecast Generate(ScriptedWeather scriptedWeather, WeatherForecast weatherForecast)
		{
			// Arrays are duplicated with ToArray so the overlay does not write into the passed-in
			// forecast.
			WeatherForecast result = new WeatherForecast()
			{
				changeRainToSnow    = weatherForecast.changeRainToSnow,
				clouds              = weatherForecast.clouds.ToArray(),
				precipitation       = weatherForecast.precipitation.ToArray(),
				storm               = weatherForecast.storm.ToArray(),
				temperature         = weatherForecast.temperature.ToArray(),
				windDir             = weatherForecast.windDir.ToArray(),
				windSpeed           = weatherForecast.windSpeed.ToArray()
			};
			
			this.BoundedCopy(scriptedWeather.clouds,               result.clouds,       "clouds");
			this.BoundedCopy(scriptedWeather.precipitation,        result.precipitation,"precipitation");
			this.BoundedCopy(scriptedWeather.storm,                result.storm,        "storm");
			this.BoundedCopy(scriptedWeather.temperature,          result.temperature,  "temperature");
			this.BoundedCopy(scriptedWeather.windDirection,        result.windDir,      "windDirection");
			this.BoundedCopy(scriptedWeather.windSpeed,            result.windSpeed,    "windSpeed");
			
			result.changeRainToSnow = this.ShouldChangeRainToSnow(result.temperature);

			return result;
		}

		private void BoundedCopy<T>(T[] from, T[] to, string name)
		{
			// A null or empty scripted array means that series is not scripted and keeps its
			// values.
			if (from == null || from.Length == 0)
				return;
			
			if (from.Length != to.Length)
				Debug.LogWarningFormat("Scripted weather data sameple mismatch on '{0}'", name);
			
			// Copies only the overlap: a 6-value script over 12 slots replaces slots 0 to 5 and
			// keeps 6 to 11.
			for(int i = 0; i < Math.Min(from.Length, to.Length); i++)
				to[i] = from[i];
		}
		
		public float[] CreateAndFill(int size, float initialValue)
		{
			float[] temp = new float[size];
			temp.Fill(initialValue);
			return temp;
		}

		public void ApplyNoise(float[] array, float multiplier, float stepDiv)
		{
			float[] noise = WeatherForecastGenerator.GetPerlinNoiseArray(array.Length, stepDiv);
			for (int i = 0; i < array.Length; i++)
			{
				// Changes the array in place by up to half the multiplier in either direction.
				array[i] = array[i] + multiplier * (0.5f - noise[i]);
			}
		}

		public static float[] GetPerlinNoiseArray(int length, float step)
		{
			// A random origin gives each call an independent noise sequence.
			float x = UnityEngine.Random.Range(0f, 1000f);
			float y = UnityEngine.Random.Range(0f, 1000f);
			float[] vs = new float[length];
			for (int i = 0; i < length; i++)
			{
				// Samples along x at spacing step with y fixed. A small step keeps neighbouring
				// samples close, so the series changes smoothly from slot to slot.
				vs[i] = Mathf.PerlinNoise(x + i * step, y);
			}

			return vs;
		}

		/// <summary>
		/// Snow only when every slot is at or below zero, so one slot at 0.5 keeps the whole
		/// forecast as rain. An empty array yields true.
		/// </summary>
		private bool ShouldChangeRainToSnow(float[] temp) => temp.All(t => t <= 0);
	}
}
