/*
 * Reports a storm when any slot of the forecast's storm flags is set, such as the flags
 * GetStormOccurrence produces; one set flag is enough.
 */
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;

namespace com.drarezo.worldmaker.data.weather
{
    public class Storm : WeatherCondition
    {
        public Storm(float weight, WeatherConditionType weatherType) : base(weight, weatherType)
        {
        }

        public override bool Appear(WeatherForecast weather)
        {
            foreach (bool hasStorm in weather.storm)
            {
                if (hasStorm)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
