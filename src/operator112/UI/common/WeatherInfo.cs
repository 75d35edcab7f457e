/*
 * Shows the current hour's temperature, precipitation and wind, three hourly bar charts and a
 * weather alert panel. The forecast and the hour index arrive through static LevelDataHelper
 * events, and each change reruns UpdateWeatherData, which redraws everything from the stored
 * forecast and hour. Chart hour labels start at 08:00 by day or 20:00 at night. Values are
 * converted to imperial units when the player's gameplay option asks for it. The alert shows the
 * heaviest-weighted Storm or Heat condition whose Appear test passes on the forecast.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.worldmaker.data.weather;
using LocalizationEditor;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common
{
    public class WeatherInfo : MonoBehaviour
    {
        [SerializeField]
        private Transform alertPanel;

        public TextMeshProUGUI TemperatureValue;
        public TextMeshProUGUI PrecipitationValue;
        public TextMeshProUGUI WindValue;
        public BarChart TemperatureGraph;
        public BarChart PrecipitationGraph;
        public BarChart WindGraph;
        [SerializeField]
        private UnityEngine.GameObject ShinePrefab;
        [SerializeField]
        private com.drarezo.operator112.UI.ingame.WeatherSprites weatherSprites;
        [SerializeField]
        private Image alertIcon;
        [SerializeField]
        private TextMeshProUGUI alertText;

        private WeatherForecast weather;
        /// <summary>
        /// Hour index into the forecast arrays. It stays 0 until WeatherTimeChanged fires.
        /// </summary>
        private int time;
        /// <summary>
        /// Candidate alert conditions, filled in Awake and checked by GetWeatherCondition.
        /// </summary>
        private List<WeatherCondition> weatherConditions = new List<WeatherCondition>();

        private void Awake()
        {
            LevelDataHelper.WeatherForecastChanged += UpdateWeatherForecast;
            LevelDataHelper.WeatherTimeChanged += UpdateWeatherTime;

            // Without a GameManager, the first forecast comes only from the WeatherForecastChanged
            // event.
            if (GameManager.instance != null)
            {
                weather = GameManager.instance.Weather;
                UpdateWeatherData();
            }

            // Storm weighs 0.6 and Heat 0.4, so Storm wins when both appear.
            this.weatherConditions.Add(new Storm(.6f, WeatherConditionType.Storm));
            this.weatherConditions.Add(new Heat(.4f, WeatherConditionType.Heat));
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
            // A null forecast leaves the display unchanged. Otherwise time must be a valid index
            // into the temperature, precipitation and windSpeed arrays.
            if (weather == null)
                return;

            if (TemperatureValue != null)
                TemperatureValue.text = WeatherUIHelper.GetTemperature(weather.temperature[time]);

            if (PrecipitationValue != null)
                PrecipitationValue.text = WeatherUIHelper.GetPrecipitation(weather.precipitation[time]);

            if (WindValue != null)
                WindValue.text = WeatherUIHelper.GetWindSpeed(weather.windSpeed[time]);

            WeatherIcon[] icons = WeatherIcon.GetWeatherIcons(weather, weatherSprites);

            // One sprite per forecast icon, passed to the temperature and precipitation charts.
            Sprite[] sprites = new Sprite[icons.Length];

            for (int i = 0; i < icons.Length; i++)
            {
                sprites[i] = icons[i].icon.icon;
            }

            DateTime baseTime;

            // Without a GameManager the daytime start hour is used.
            if (GameManager.instance == null || !GameManager.instance.levelData.isNight)
            {
                baseTime = new DateTime(2020, 1, 1, 8, 0, 0);
            }
            else
            {
                baseTime = new DateTime(2020, 1, 1, 20, 0, 0);
            }

            // Each bar index i is added as hours to the start hour. For example, index 3 at night
            // gives 23:00 and index 5 gives 01:00. Temperatures are shown as whole numbers.
            TemperatureGraph.UpdateGraph(weather.temperature,
                i => baseTime.AddHours(i).ToString("HH:00"),
                v => string.Format("{0:0}", Config.instance.playerConfig.options.gameplay.useImperialUnitsInWeather ? WeatherConverter.CelsiusToFahrenheit(new CelsiusValue(v)) : v),
                sprites);

            // Precipitation is rounded to two decimals in either unit.
            PrecipitationGraph.UpdateGraph(weather.precipitation,
                i => baseTime.AddHours(i).ToString("HH:00"),
                v => string.Format("{0}", Config.instance.playerConfig.options.gameplay.useImperialUnitsInWeather ? Math.Round(WeatherConverter.MillimetersPerHourToInchesPerHour(v), 2) : Math.Round(v, 2)),
                sprites);

            // Wind is padded to at least two digits, so 7 shows as "07". This chart gets wind
            // directions instead of icons.
            WindGraph.UpdateGraph(weather.windSpeed,
                i => baseTime.AddHours(i).ToString("HH:00"),
                v => string.Format("{0:00}", Config.instance.playerConfig.options.gameplay.useImperialUnitsInWeather ? WeatherConverter.MetersPerSecondToMilesPerHour(v) : v),
                null,
                weather.windDir);

            SetWeatherAlert();
        }

        private void SetWeatherAlert()
        {
            WeatherCondition weatherCondition = this.GetWeatherCondition();

            if (weatherCondition != null)
            {
                this.alertPanel.gameObject.SetActive(true);

                Sprite weatherConditionIcon = null;

                // Heat reuses the clear-day sprite. Any other type leaves the icon null.
                switch (weatherCondition.weatherType)
                {
                    case WeatherConditionType.Storm:
                        weatherConditionIcon = LevelDataHelper.GetLevelData().isNight ? this.weatherSprites.nightStorm : this.weatherSprites.dayStorm;
                        break;
                    case WeatherConditionType.Heat:
                        weatherConditionIcon = this.weatherSprites.dayClear;
                        break;
                    default:
                        break;
                }

                this.alertIcon.sprite = weatherConditionIcon;

                var weatherType = weatherCondition.weatherType.ToString();

                // Each piece uses its localized text and falls back to the raw word when that text
                // is empty. The line is the condition name and WARNING, followed, only when wind
                // speed is above zero, by a second line with the wind description, "wind" and the
                // rounded speed. For example, Storm with no wind and no localization reads "Storm
                // WARNING ".
                this.alertText.text = $"{(!string.IsNullOrEmpty(LEManager.Get("text.descriptions." + weatherType)) ? LEManager.Get("text.descriptions." + weatherType) : weatherType)} {(!string.IsNullOrEmpty(LEManager.Get("text.descriptions.WARNING")) ? LEManager.Get("text.descriptions.WARNING") : "WARNING")} {(weather.windSpeed[time] <= 0 ? string.Empty : $"\n{WeatherUIHelper.GetWindDescription(weather.windSpeed[time], weather.windDir[time])} {(!string.IsNullOrEmpty(LEManager.Get("text.descriptions.wind")) ? LEManager.Get("text.descriptions.wind") : "wind")} {WeatherUIHelper.GetWindSpeed((float)Math.Round(weather.windSpeed[time]))}")}";
            }
            else
            {
                this.alertPanel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the passing condition with the highest weight, or null when none passes. The
        /// comparison is strict, so on equal weights the earlier list entry wins.
        /// </summary>
        private WeatherCondition GetWeatherCondition()
        {
            WeatherCondition condition = null;

            for (int i = 0; i < this.weatherConditions.Count; i++)
            {
                var item = this.weatherConditions[i];

                if (item.Appear(this.weather))
                {
                    if (condition == null)
                    {
                        condition = item;
                    }
                    else
                    {
                        if (item.weight > condition.weight)
                            condition = item;
                    }
                }
            }

            return condition;
        }

        private void OnEnable()
        {
            // A fresh shine instance is added only while the alert panel is active. It becomes the
            // panel's first child, so it draws beneath the panel's other children.
            if (this.alertPanel.gameObject.activeSelf)
            {
                var go = Instantiate(ShinePrefab);
                go.transform.SetParent(this.alertPanel, false);
                go.transform.SetAsFirstSibling();
            }
        }
    }
}
