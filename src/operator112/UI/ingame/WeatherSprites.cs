/*
 * Holds day and night weather sprites and turns a WeatherIcon into the sprite and localized
 * description shown in the UI. GetWeatherUIInfo branches first on cloud cover, then on
 * precipitation and on day versus night. It fills a fresh WeatherUIInfo with one of these sprites
 * and one LEManager text lookup.
 */
using com.drarezo.worldmaker.data.weather;
using LocalizationEditor;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    /// <summary>
    /// Lets the asset be created from the editor's Create menu under ScriptableObjects.
    /// </summary>
    [CreateAssetMenu(fileName = "WeatherSprites", menuName = "ScriptableObjects/WeatherSprites")]
    public class WeatherSprites : ScriptableObject
    {
        /// <summary>
        /// Night set with one sprite per look: clear, cloudy, rain, storm and snow; the day set
        /// below mirrors it.
        /// </summary>
        public Sprite nightClear;
        public Sprite nightCloudy;
        public Sprite nightRain;
        public Sprite nightStorm;
        public Sprite nightSnow;
        
        public Sprite dayClear;
        public Sprite dayCloudy;
        public Sprite dayRain;
        public Sprite dayStorm;
        public Sprite daySnow;

        /// <summary>
        /// A precipitation value outside the four handled cases returns the info with icon and text
        /// left at their defaults. Example: clouds CLOUDY, precipitation RAIN and day false give
        /// nightRain with the Rainy night text.
        /// </summary>
        public WeatherUIInfo GetWeatherUIInfo(WeatherIcon weather)
        {
            var info = new WeatherUIInfo();
            // Overcast skies reuse the cloudy, rain, snow and storm sprites; only the
            // no-precipitation text differs, reading Overcast rather than Cloudy.
            if (weather.clouds == WeatherIcon.CloudsType.OVERCAST)
            {
                switch (weather.precipitation)
                {
                    case WeatherIcon.PrecipitationType.NONE:
                        // The day flag picks both the sprite set and the day or night text key.
                        info.icon = weather.day?dayCloudy:nightCloudy;
                        info.text = weather.day?LEManager.Get("text.descriptions.Overcast day"):LEManager.Get("text.descriptions.Overcast night");
                        break;
                    case WeatherIcon.PrecipitationType.SNOW:
                        info.icon = weather.day?daySnow:nightSnow;
                        info.text = weather.day?LEManager.Get("text.descriptions.Snowy day"):LEManager.Get("text.descriptions.Snowy night");
                        break;
                    case WeatherIcon.PrecipitationType.RAIN:
                        info.icon = weather.day?dayRain:nightRain;
                        info.text = weather.day?LEManager.Get("text.descriptions.Rainy day"):LEManager.Get("text.descriptions.Rainy night");
                        break;
                    case WeatherIcon.PrecipitationType.STORM:
                        info.icon = weather.day?dayStorm:nightStorm;
                        info.text = weather.day?LEManager.Get("text.descriptions.Stormy day"):LEManager.Get("text.descriptions.Stormy night");
                        break;
                }
            }
            else if (weather.clouds == WeatherIcon.CloudsType.CLOUDY)
            {
                if (weather.day)
                {
                    switch (weather.precipitation)
                    {
                        case WeatherIcon.PrecipitationType.NONE:
                            info.icon = dayCloudy;
                            info.text = LEManager.Get("text.descriptions.Cloudy day");
                            break;
                        case WeatherIcon.PrecipitationType.SNOW:
                            info.icon = daySnow;
                            info.text = LEManager.Get("text.descriptions.Snowy day");
                            break;
                        case WeatherIcon.PrecipitationType.RAIN:
                            info.icon = dayRain;
                            info.text = LEManager.Get("text.descriptions.Rainy day");
                            break;
                        case WeatherIcon.PrecipitationType.STORM:
                            info.icon = dayStorm;
                            info.text = LEManager.Get("text.descriptions.Stormy day");
                            break;
                    }
                }
                else
                {
                    switch (weather.precipitation)
                    {
                        case WeatherIcon.PrecipitationType.NONE:
                            info.icon = nightCloudy;
                            info.text = LEManager.Get("text.descriptions.Cloudy night");
                            break;
                        case WeatherIcon.PrecipitationType.SNOW:
                            info.icon = nightSnow;
                            info.text = LEManager.Get("text.descriptions.Snowy night");
                            break;
                        case WeatherIcon.PrecipitationType.RAIN:
                            info.icon = nightRain;
                            info.text = LEManager.Get("text.descriptions.Rainy night");
                            break;
                        case WeatherIcon.PrecipitationType.STORM:
                            info.icon = nightStorm;
                            info.text = LEManager.Get("text.descriptions.Stormy night");
                            break;
                    }
                }
            }
            else if (weather.precipitation == WeatherIcon.PrecipitationType.NONE)
            {
                if (weather.day)
                {
                    info.icon = dayClear;
                    info.text = LEManager.Get("text.descriptions.Cloudless day");
                }
                else
                {
                    info.icon = nightClear;
                    info.text = LEManager.Get("text.descriptions.Cloudless night");
                }
            }
            else
            {
                // this should not happen
                Debug.LogWarning("NONE-CLOUD WEATHER WITH PRECIPITATION ABOVE ZERO, THAT SHOULD NOT HAPPEN");
                
                // Falls back to the clear sprite and text and ignores the precipitation value.
                if (weather.day)
                {
                    info.icon = dayClear;
                    info.text = LEManager.Get("text.descriptions.Cloudless day");
                }
                else
                {
                    info.icon = nightClear;
                    info.text = LEManager.Get("text.descriptions.Cloudless night");
                }
            }

            return info;
        }
    }
}
