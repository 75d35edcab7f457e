/*
 * Internal holder that carries one WeatherForecast reference and nothing else.
 */
using com.drarezo.worldmaker.data.weather;

namespace com.drarezo.operator112.gamelogic.incidents
{
    internal class ExpressionsData
    {
        public WeatherForecast weather;
    }
}
