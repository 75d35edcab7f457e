/*
 * Text-only counterpart of WeatherInfo that shows only the current hour's temperature,
 * precipitation and wind. It refreshes on the same static forecast and time events. Awake reads
 * GameManager.instance without a null check, so the GameManager must exist before this panel
 * wakes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.gamelogic;
using com.drarezo.worldmaker.data.weather;
using com.drarezo.operator112.util;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;

namespace com.drarezo.operator112.UI.common
{
    public class WeatherInfoPanel : MonoBehaviour
    {
        public Text TemperatureValue;
        public Text PrecipitationValue;
        public Text WindValue;

        private WeatherForecast weather;
        /// <summary>
        /// Hour index into the forecast arrays, 0 until WeatherTimeChanged fires.
        /// </summary>
        private int time;

        private void Awake()
        {
            LevelDataHelper.WeatherForecastChanged += UpdateWeatherForecast;
            LevelDataHelper.WeatherTimeChanged += UpdateWeatherTime;

            weather = GameManager.instance.Weather;
            UpdateWeatherData();
        }

        private void OnDestroy()
        {
            LevelDataHelper.WeatherForecastChanged -= UpdateWeatherForecast;
            LevelDataHelper.WeatherTimeChanged -= UpdateWeatherTime;
        }

        private void UpdateWeatherTime(int time)
        {
            this.time = time;

            UpdateWeatherData();
        }

        private void UpdateWeatherForecast(WeatherForecast weather)
        {
            this.weather = weather;

            UpdateWeatherData();
        }

        private void UpdateWeatherData()
        {
            // A null forecast leaves the texts unchanged. Any field left unassigned is skipped.
            if (weather == null)
                return;

            if (TemperatureValue != null)
                TemperatureValue.text = WeatherUIHelper.GetTemperature(weather.temperature[time]);

            if (PrecipitationValue != null)
                PrecipitationValue.text = WeatherUIHelper.GetPrecipitation(weather.precipitation[time]);

            if (WindValue != null)
                WindValue.text = WeatherUIHelper.GetWindSpeed(weather.windSpeed[time]);
        }
    }
}
