/*
 * Shows a weather warning icon when any forecast value crosses the limits in Config devConfig, and
 * posts heat or rain mails when LevelDataHelper reports a new forecast. The icon and the mails use
 * separate limits: the icon reads config, while the mails use fixed values.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data.weather;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.UI.management.notifications
{
    public class WeatherNotification : MonoBehaviour
    {
        private void Awake()
        {
            LevelDataHelper.WeatherForecastChanged += UpdateIcon;
            LevelDataHelper.WeatherForecastChanged += SendMails;

            gameObject.SetActive(false);
            // Passing null hides the icon until the first forecast arrives.
            UpdateIcon(null);
        }

        private void OnDestroy()
        {
            LevelDataHelper.WeatherForecastChanged -= SendMails;
            LevelDataHelper.WeatherForecastChanged -= UpdateIcon;
        }

        private void UpdateIcon(WeatherForecast weather)
        {
            if (weather == null)
            {
                gameObject.SetActive(false);
                return;
            }

            var thresholds = Config.instance.devConfig.weatherNotifications;
            // The forecast's temperature, wind and precipitation sequences are scanned, and one
            // value past any limit is enough to show the icon.
            var shouldBeVisible = weather.temperature.Any(t => t >= thresholds.hotTmpC) ||
                    weather.temperature.Any(t => t <= thresholds.coldTmpC) ||
                    weather.windSpeed.Any(w => w >= thresholds.windSpeedMs) ||
                    weather.precipitation.Any(p => p >= thresholds.rainAmountMm);

            gameObject.SetActive(shouldBeVisible);
        }

        /// <summary>
        /// Each loop breaks after the first match, so a forecast gives at most one heat mail (any
        /// temperature of 30 or more) and one rain mail (any precipitation of 10 or more).
        /// </summary>
        private void SendMails(WeatherForecast weather)
        {
            foreach (var t in weather.temperature)
            {
                if (t >= 30)
                {
                    LevelDataHelper.AddMail(Mails.WeatherHeat());
                    break;
                }
            }

            foreach (var p in weather.precipitation)
            {
                if (p >= 10)
                {
                    LevelDataHelper.AddMail(Mails.WeatherRain());
                    break;
                }
            }
        }
    }
}
