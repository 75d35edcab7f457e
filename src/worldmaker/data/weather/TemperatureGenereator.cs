/*
 * Produces the twelve-slot temperature series for one forecast. A monthly average is drawn between
 * the climate's minimum and maximum, then bent by a day or night curve scaled by the daily
 * amplitude. Perlin noise from the owning WeatherForecastGenerator roughens it, a frost day may
 * lower it, and precipitation cools it slot by slot. The precipitation array must already exist
 * and hold at least twelve values, so precipitation is generated first.
 */
using com.drarezo.operator112.updates;
using com.drarezo.utilities.extensions;
using UnityEngine;
using System;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.webservices;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.units.unitStates;

namespace com.drarezo.worldmaker.data.weather
{
    public class TemperatureGenereator
    {

        private WeatherForecastGenerator mainGenerator;
        private CityClimate climate;

        private com.drarezo.operator112.util.WeatherGeneration config;

        public TemperatureGenereator(WeatherForecastGenerator mainGenerator, CityClimate climate)
        {
            this.mainGenerator = mainGenerator;
            this.climate = climate; 
            // The config is read once here, so later config changes do not reach an existing
            // generator.
            this.config = Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.weatherConfig.generationConfig;
        }

        public float[] Generate(int month, int monthIndex, bool isDay, float[] prec)
        {
            float avgTemp = UnityEngine.Random.Range(this.climate.temperature.avgMin[monthIndex], this.climate.temperature.avgMax[monthIndex]);
            float amp = this.climate.temperature.dailyAmp[monthIndex];
            // Twelve slots, matching FORECAST_DIV in the main generator.
            float[] temp = mainGenerator.CreateAndFill(12, avgTemp);
            ApplyAmplitude(isDay, temp, amp);
            mainGenerator.ApplyNoise(temp, this.config.tempNoiseMultiplier, this.config.tempNoiseDelta);
            ApplyFrostDay(month, monthIndex, temp);
            ApplyPercipitationToTemperature(temp, prec);
            return temp;
        }

        private void ApplyAmplitude(bool isDay, float[] tmp, float amp)
        {
            for (int i = 0; i < tmp.Length; i++)
            {
                // Day gets the dayTemperatureIncrease share of the amplitude and night gets the
                // rest. With amp 10 and a share of 0.6, the day curve peaks near +5.95 and the
                // night curve dips near -3.97.
                if (!isDay)
                    tmp[i] = NightModifier(tmp[i], (1f - this.config.dayTemperatureIncrease) * amp, i);
                else
                    tmp[i] = DayModifier(tmp[i], this.config.dayTemperatureIncrease * amp, i);
            }
        }

        private float DayModifier(float tmp, float amp, int i)
        {
            float x = DayFunc(i);
            tmp += amp * x;
            return tmp;
        }

        private float DayFunc(int x)
        {
            // Maps slot 0 to -1 and slot 11 to 1, so the parabola is 0 at both ends and about 0.99
            // at slots 5 and 6.
            float x1 = (float)x / 5.5f - 1f;
            return -Mathf.Pow(x1, 2) + 1;
        }

        private float NightModifier(float tmp, float amp, int i)
        {
            float x = NightFunc(i);
            tmp += amp * x;
            return tmp;
        }

        private float NightFunc(int x)
        {
            float x1 = (float)x / 5.5f - 1f;
            // x1 to the fourth power minus one is 0 at slots 0 and 11 and near -1 in the middle,
            // with a flatter bottom than the day parabola.
            return Mathf.Pow(Mathf.Pow((x1), 2), 2) - 1;
        }

        private void ApplyFrostDay(int month, int monthIndex, float[] tmp)
        {
            // The roll is compared with frost days divided by the month's day count. The year is
            // fixed at 2020, a leap year, so February counts 29 days. A hit lowers every slot by
            // the same amount.
            if (UnityEngine.Random.value < this.climate.temperature.frostDays[monthIndex] / DateTime.DaysInMonth(2020, month))
            {
                for (int i = 0; i < tmp.Length; i++)
                {
                    tmp[i] = tmp[i] - this.config.tempFrostDecrease;
                }
            }
        }

        private void ApplyPercipitationToTemperature(float[] temp, float[] prec)
        {
            for (int i = 0; i < temp.Length; i++)
            {
                // The clamp keeps the drop between 0 and maxTempDecreasedByRain. With ratio 0.5
                // and cap 3, 4 mm cools by 2 and 10 mm cools by only 3.
                temp[i] -= Mathf.Clamp(prec[i] * this.config.tempRainDecreaseRatio, 0, this.config.maxTempDecreasedByRain);
            }
        }
    }
}
