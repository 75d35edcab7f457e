/*
 * Holds one set of weather values: a temperature array plus single readings of wind speed, rain
 * amount and wind direction.
 */
using com.drarezo.utilities.extensions;

namespace com.drarezo.worldmaker.data.weather
{
    public class WeatherData
    {
        
        public float[] temperatureC;
        public float windSpeedMs;
        public float rainAmountMm;
        public float windDirectionDeg;

        /// <summary>
        /// Shared static instance with 24 slots at 21 degrees. It is mutable, so a change through
        /// it affects every user.
        /// </summary>
        public static WeatherData DEFAULT_CONDITIONS = new WeatherData
        {
            temperatureC = new float[24].Fill(21),
            windSpeedMs = 5f,
            rainAmountMm = 0f,
            windDirectionDeg = 0f
        };

        public WeatherData Copy()
        {
            WeatherData wd = new WeatherData();
            // Assigns the array reference, so the copy and the source share one temperature array.
            wd.temperatureC = this.temperatureC;
            wd.windSpeedMs = this.windSpeedMs;
            wd.rainAmountMm = this.rainAmountMm;
            wd.windDirectionDeg = this.windDirectionDeg;
            return wd;
        }

        public bool IsSameAs(WeatherData other)
        {
            if (other == null)
            {
                return false;
            }

            // Temperatures are compared by reference with ==, so a Copy matches but a separate
            // array with equal values does not.
            return this.temperatureC == other.temperatureC && this.windSpeedMs == other.windSpeedMs && this.rainAmountMm == other.rainAmountMm && this.windDirectionDeg == other.windDirectionDeg;
        }
    }
}
