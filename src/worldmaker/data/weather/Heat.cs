/*
 * Reports heat when any temperature value in the forecast is above 30; one such value is enough.
 */
using com.drarezo.operator112.gamelogic.incidents;

namespace com.drarezo.worldmaker.data.weather
{
    public class Heat : WeatherCondition
    {
        public Heat(float weight, WeatherConditionType weatherType) : base(weight, weatherType)
        {
        }

        public override bool Appear(WeatherForecast weather)
        {
            foreach (float temp in weather.temperature)
            {
                if (temp > 30f)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
