/*
 * Turns a forecast into one icon descriptor per slot, made of a cloud band, a precipitation type
 * and a day flag, then asks WeatherSprites for the matching UI info. The cloud, storm and
 * precipitation arrays are read at every temperature index, so they must be at least as long.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.ingame;

namespace com.drarezo.worldmaker.data.weather
{
    public class WeatherIcon
    {
        public enum CloudsType
        {
            NONE,
            CLOUDY,
            OVERCAST,
        }
        
        public enum PrecipitationType
        {
            NONE,
            SNOW,
            RAIN,
            STORM
        }

        public bool day;
        public CloudsType clouds;
        public PrecipitationType precipitation;
        public WeatherUIInfo icon;

        public static WeatherIcon[] GetWeatherIcons(WeatherForecast weather, WeatherSprites sprites)
        {
            var weatherIcons = new WeatherIcon[weather.temperature.Length];
            for (int i = 0; i < weather.temperature.Length; i++)
            {
                weatherIcons[i] = new WeatherIcon
                {
                    day = !LevelDataHelper.GetLevelData().isNight,
                    clouds = WeatherIcon.GetCloudsType(weather.clouds[i]),
                    precipitation = WeatherIcon.GetPrecipitationType(weather.storm[i], weather.precipitation[i], weather.changeRainToSnow)
                };
                
                weatherIcons[i].icon = sprites.GetWeatherUIInfo(weatherIcons[i]);
            }

            return weatherIcons;
        }

        private static CloudsType GetCloudsType(float clouds)
        {
            // Bands are below 33 none, 33 up to 66 cloudy, and 66 and up overcast, so 32.9 is NONE
            // and 66 is OVERCAST.
            if (clouds < 33)
            {
                return CloudsType.NONE;
            }
            
            if (clouds < 66)
            {
                return CloudsType.CLOUDY;
            }
            
            return CloudsType.OVERCAST;
        }

        private static PrecipitationType GetPrecipitationType(bool isStorm, float prec, bool changeRainToSnow)
        {
            // A storm wins even with zero precipitation. Otherwise any positive amount becomes
            // snow or rain according to the forecast-wide flag.
            if (isStorm)
            {
                return PrecipitationType.STORM;
            }

            if (prec > 0)
            {
                if (changeRainToSnow)
                {
                    return PrecipitationType.SNOW;
                }
                
                return PrecipitationType.RAIN;
            }

            return PrecipitationType.NONE;
        }
    }
}
