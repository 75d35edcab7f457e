/*
 * A tooltip that shows one time step of the current weather forecast: wind speed, direction and
 * arrow, icon, temperature, description and precipitation. It listens to two static
 * LevelDataHelper events. A new forecast rebuilds the per-step icon array, and a new time changes
 * the step index. Either event redraws through UpdateUI, which draws nothing until a forecast has
 * arrived.
 */
using System;
using com.drarezo.operator112.gamelogic;
using com.drarezo.worldmaker.data.weather;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class WeatherTooltip : MonoBehaviour
    {
        [SerializeField] private RectTransform windArrow;
        [SerializeField] private GameObject windlessArrow;
        [SerializeField] private AnimationCurve arrowCurve;
        [SerializeField] private TextMeshProUGUI windSpeed;
        [SerializeField] private TextMeshProUGUI windDirection;
        [SerializeField] private Image weatherIcon;
        [SerializeField] private WeatherSprites weatherSprites;
        [SerializeField] private TextMeshProUGUI temperature;
        [SerializeField] private TextMeshProUGUI weatherDescription;
        [SerializeField] private TextMeshProUGUI precipitation;
        [SerializeField] private TextMeshProUGUI precipitationType;
        
        private Coroutine arrowCoroutine;
        /// <summary>
        /// Index into the forecast's per-step arrays and into icons; it stays 0 until the first
        /// time event arrives.
        /// </summary>
        private int time;
        private WeatherForecast weather;
        private WeatherIcon[] icons;

        private void Awake()
        {
            // These are static events, so they are subscribed here and removed in OnDestroy;
            // otherwise they would keep calling a destroyed tooltip.
            LevelDataHelper.WeatherForecastChanged += WeatherForecastChanged;
            LevelDataHelper.WeatherTimeChanged += WeatherTimeChanged;
        }

        private void OnDestroy()
        {
            if (arrowCoroutine != null)
            {
                StopCoroutine(arrowCoroutine);
                arrowCoroutine = null;
            }
            
            LevelDataHelper.WeatherForecastChanged -= WeatherForecastChanged;
            LevelDataHelper.WeatherTimeChanged -= WeatherTimeChanged;
        }

        private void WeatherTimeChanged(int time)
        {
            this.time = time;
            UpdateUI();
        }

        private void WeatherForecastChanged(WeatherForecast weather)
        {
            this.weather = weather;
            icons = WeatherIcon.GetWeatherIcons(weather, weatherSprites);
            
            UpdateUI();
        }

        private void UpdateUI()
        {
            // A time change can arrive before any forecast; returning here avoids indexing a null
            // forecast.
            if (weather == null)
            {
                return;
            }
            
            windSpeed.text = WeatherUIHelper.GetWindSpeed(weather.windSpeed[time]);
            windDirection.text = WeatherUIHelper.GetWindDescription(weather.windSpeed[time], weather.windDir[time]);
            // Toggles the arrow and windless objects and scales the arrow before the rotation
            // below is applied.
            UpdateWind();
            // In Unity, a positive Euler angle about Z turns counterclockwise, so negating windDir
            // turns the arrow clockwise by that many degrees.
            windArrow.localRotation = Quaternion.Euler(0, 0, -weather.windDir[time]);
            // icons is rebuilt with each forecast and indexed by the same time step as the
            // forecast arrays.
            var weatherIconInfo = icons[time].icon;
            weatherIcon.sprite = weatherIconInfo.icon;
            temperature.text = WeatherUIHelper.GetTemperature(weather.temperature[time]);
            weatherDescription.text = weatherIconInfo.text;

            // The type label shows snow or rain for the whole forecast according to
            // changeRainToSnow, not per time step.
            var precipitationTypeName =
                weather.changeRainToSnow
                    ? LEManager.Get("text.descriptions.snow")
                    : LEManager.Get("text.descriptions.Rain");
            precipitation.text = WeatherUIHelper.GetPrecipitation(weather.precipitation[time]);
            precipitationType.text = precipitationTypeName;
        }

        private void UpdateWind()
        {
            // Speeds that round to 0.00 count as calm: for example, 0.004 shows the windless
            // marker, while 0.006 rounds to 0.01 and shows the arrow.
            if (Math.Round(weather.windSpeed[time], 2) > 0)
            {
                weatherDescription.text =
                    $"{WeatherUIHelper.GetWindSpeed(weather.windSpeed[time])} {WeatherUIHelper.GetWindDescription(weather.windSpeed[time], weather.windDir[time])}";
                
                windArrow.gameObject.SetActive(true);
                WeatherUIHelper.UpdateWindArrowSize(windArrow, weather.windSpeed[time]);
                windlessArrow.SetActive(false);
                windDirection.gameObject.SetActive(true);
            } else
            {
                windArrow.gameObject.SetActive(false);
                windlessArrow.gameObject.SetActive(true);
                weatherDescription.text = LEManager.Get("text.descriptions.Windless");
                windDirection.gameObject.SetActive(false);
            }
        }
    }
}
