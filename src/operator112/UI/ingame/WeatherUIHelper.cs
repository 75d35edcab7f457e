/*
 * Static helpers for the weather HUD. They sort a wind bearing into one of 16 compass sectors and
 * turn it into a localised direction phrase or a short code. They also size the wind arrow by
 * speed and format temperature, wind speed and precipitation. Metric or imperial units follow the
 * player's option, which is read from Config on each formatting call.
 */
using System;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data.weather;
using LocalizationEditor;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.UI.ingame
{
    public static class WeatherUIHelper
    {
        private const float WIND_CHANGE_DURATION = 2.0f;
        
        /// <summary>
        /// Sixteen compass points clockwise from north, 22.5 degrees apart, plus UNKNOWN for a
        /// value no range matches.
        /// </summary>
        private enum WindDirection
        {
            N,
            NNE,
            NE,
            ENE,
            E,
            ESE,
            SE,
            SSE,
            S,
            SSW,
            SW,
            WSW,
            W,
            WNW,
            NW,
            NNW,
            UNKNOWN
        }
        
        /// <summary>
        /// Each sector spans 11.25 degrees either side of its point, and north wraps around 0. For
        /// example 100 falls in 78.75 to 101.25 and gives E, and 350 gives N. Any negative value or
        /// one of 348.75 or more also gives N, while NaN matches no range and gives UNKNOWN.
        /// </summary>
        private static WindDirection GetWindDirection(float wd)
        {
            var dir = WindDirection.UNKNOWN;

            if (wd >= 348.75f || wd < 11.25f)
                dir = WindDirection.N;
            else if (wd >= 11.25f && wd < 33.75f)
                dir = WindDirection.NNE;
            else if (wd >= 33.75f && wd < 56.25)
                dir = WindDirection.NE;
            else if (wd >= 56.25f && wd < 78.75f)
                dir = WindDirection.ENE;
            else if (wd >= 78.75f && wd < 101.25)
                dir = WindDirection.E;
            else if (wd >= 101.25f && wd < 123.75f)
                dir = WindDirection.ESE;
            else if (wd >= 123.75f && wd < 146.25f)
                dir = WindDirection.SE;
            else if (wd >= 146.25f && wd < 168.75f)
                dir = WindDirection.SSE;
            else if (wd >= 168.75f && wd < 191.25f)
                dir = WindDirection.S;
            else if (wd >= 191.25f && wd < 213.75f)
                dir = WindDirection.SSW;
            else if (wd >= 213.75f && wd < 236.25f)
                dir = WindDirection.SW;
            else if (wd >= 236.25f && wd < 258.75f)
                dir = WindDirection.WSW;
            else if (wd >= 258.75f && wd < 281.25f)
                dir = WindDirection.W;
            else if (wd >= 281.25f && wd < 303.75f)
                dir = WindDirection.WNW;
            else if (wd >= 303.75f && wd < 326.25f)
                dir = WindDirection.NW;
            else if (wd >= 326.25f && wd < 348.75f)
                dir = WindDirection.NNW;
            
            return dir;
        }

        /// <summary>
        /// Returns the enum name such as NNE, not a localised text.
        /// </summary>
        public static string GetWindDirectionDescription(WeatherData weatherData)
        {
            return GetWindDirection(weatherData.windDirectionDeg).ToString();
        }

        /// <summary>
        /// Builds the phrase by appending, with no separator added here, the localised Strong text
        /// when speed is above 10 and then the compass point opposite the bearing's sector. For
        /// example 45 degrees at 12 gives Strong followed by the Southwest text; UNKNOWN appends
        /// nothing.
        /// </summary>
        public static string GetWindDescription(float windSpeedMs, float windDirectionDeg)
        {
            string result = String.Empty;
            
            if(windSpeedMs > 10)
            {
                result += LEManager.Get("text.descriptions.Strong");
            }
            
            switch (GetWindDirection(windDirectionDeg))
            {
                case WindDirection.N:
                    result += LEManager.Get("text.descriptions.South");       
                    break;
                case WindDirection.NNE:
                    result += LEManager.Get("text.descriptions.South-Southwest");
                    break;
                case WindDirection.NE:
                    result += LEManager.Get("text.descriptions.Southwest");
                    break;
                case WindDirection.ENE:
                    result += LEManager.Get("text.descriptions.West-Southwest");
                    break;
                case WindDirection.E:
                    result += LEManager.Get("text.descriptions.West");
                    break;
                case WindDirection.ESE:
                    result += LEManager.Get("text.descriptions.West-Northwest");
                    break;
                case WindDirection.SE:
                    result += LEManager.Get("text.descriptions.Northwest");
                    break;
                case WindDirection.SSE:
                    result += LEManager.Get("text.descriptions.North-Northwest");
                    break;
                case WindDirection.S:
                    result += LEManager.Get("text.descriptions.North");
                    break;
                case WindDirection.SSW:
                    result += LEManager.Get("text.descriptions.North-Northeast");
                    break;
                case WindDirection.SW:
                    result += LEManager.Get("text.descriptions.Northeast");
                    break;
                case WindDirection.WSW:
                    result += LEManager.Get("text.descriptions.East-Northeast");
                    break;
                case WindDirection.W:
                    result += LEManager.Get("text.descriptions.East");
                    break;
                case WindDirection.WNW:
                    result += LEManager.Get("text.descriptions.East-Southeast");
                    break;
                case WindDirection.NW:
                    result += LEManager.Get("text.descriptions.Southeast");
                    break;
                case WindDirection.NNW:
                    result += LEManager.Get("text.descriptions.South-Southeast");
                    break;
                case WindDirection.UNKNOWN:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            return result;
        }

        /// <summary>
        /// Arrow width grows in three steps with speed: 9 up to 5, 12 above 5 up to 10, and 15
        /// above 10. The height keeps the current rect height, and NaN matches no branch and leaves
        /// the size unchanged.
        /// </summary>
        public static void UpdateWindArrowSize(RectTransform windArrow, float windSpeed)
        {
            if (windSpeed <= 5)
            {   
                windArrow.sizeDelta = new Vector2(9, windArrow.rect.height);
            }
            else if (windSpeed >5 && windSpeed<=10)
            {
                windArrow.sizeDelta = new Vector2(12, windArrow.rect.height);
            }
            else if (windSpeed > 10)
            {
                windArrow.sizeDelta = new Vector2(15, windArrow.rect.height);
            }
        }
        
        /// <summary>
        /// Rounds to a whole degree, and with the imperial option the value is converted first, so
        /// 20 gives 68°F. Mathf.RoundToInt sends a .5 value to the even integer, so 20.5 gives
        /// 20°C.
        /// </summary>
        public static string GetTemperature(float temperatureInCelsius)
        {
            if (Config.instance.playerConfig.options.gameplay.useImperialUnitsInWeather)
                return $"{Mathf.RoundToInt(WeatherConverter.CelsiusToFahrenheit(new CelsiusValue(temperatureInCelsius)))}°F";

            return $"{Mathf.RoundToInt(temperatureInCelsius)}°C";
        }
        
        /// <summary>
        /// One decimal place either way; the imperial branch converts to miles per hour before
        /// formatting.
        /// </summary>
        public static string GetWindSpeed(float speedInMps)
        {
            if (Config.instance.playerConfig.options.gameplay.useImperialUnitsInWeather)
                return $"{WeatherConverter.MetersPerSecondToMilesPerHour(speedInMps):0.0} Mph";

            return $"{speedInMps:0.0} m/s";
        }
        
        /// <summary>
        /// Also one decimal place, so a rate such as 0.03 shows as 0.0 mm/h.
        /// </summary>
        public static string GetPrecipitation(float precipitation)
        {
            if (Config.instance.playerConfig.options.gameplay.useImperialUnitsInWeather)
                return $"{WeatherConverter.MillimetersPerHourToInchesPerHour(precipitation):0.0} in/h";

            return $"{precipitation:0.0} mm/h";
        }
    }
}
