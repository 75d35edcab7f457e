/*
 * Static unit conversions used for imperial display.
 */
namespace com.drarezo.worldmaker.data.weather
{
    public static class WeatherConverter
    {
        private const float FahrenheitMultiplier = 1.8f;
        private const ushort FahrenheitConstValue = 32;
        private const float MpsMultiplierRate = 2.2369f;
        private const float MphRate = 25.4f;
        
        public static float CelsiusToFahrenheit(CelsiusValue valueInCelsius)
        {
            // 20 °C gives 20 * 1.8 + 32 = 68 °F.
            return valueInCelsius.Value * FahrenheitMultiplier + FahrenheitConstValue;
        }

        public static float MetersPerSecondToMilesPerHour(float mps)
        {
            // 10 m/s gives about 22.4 mph.
            return mps * MpsMultiplierRate;
        }

        public static float MillimetersPerHourToInchesPerHour(float mmh)
        {
            // Divides by 25.4 mm per inch, so 25.4 mm/h is 1 in/h.
            return mmh / MphRate;
        }
    }
}
