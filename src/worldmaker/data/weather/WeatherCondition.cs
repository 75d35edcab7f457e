/*
 * Abstract base for a weather condition with a weight and a type; subclasses decide in Appear
 * whether it shows up in a forecast.
 */
namespace com.drarezo.worldmaker.data.weather
{
    public abstract class WeatherCondition
    {
        public float weight { get; protected set; }
        public WeatherConditionType weatherType { get; protected set; }

        public WeatherCondition(float weight, WeatherConditionType weatherType)
        {
            this.weight = weight;
            this.weatherType = weatherType;
        }

        public abstract bool Appear(WeatherForecast weather);
    }
}
