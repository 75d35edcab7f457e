/*
 * Decides whether weather immobilizes units. Current wind speed and precipitation, filed as snow
 * or rain by the forecast's flag, are compared with each vehicle type's thresholds. Evaluate
 * toggles the WEATHER immobilization on live units, and WillBeImmobilized answers the same
 * question for a vehicle type at a given forecast slot.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using System.Linq;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.units.unitStates;

namespace com.drarezo.worldmaker.data.weather
{
    public class UnitsWeatherPenalty
    {
        public static void Evaluate(List<Unit> units, WeatherForecast weather, int time)
        {
            var condidtions = GetConditions(weather, time);

            for (int i = 0; i < units.Count; i++)
            {
                var immobilizedBy = units[i].Squad.VehicleType.ImmobilizedBy;
                // Only thresholds with a matching condition are checked; a vehicle type with none
                // is left unchanged. Entries are visited in order, so one below its threshold can
                // make the unit mobile before a later one meets its threshold and immobilizes it
                // again.
                foreach (var c in immobilizedBy.Where((pair) => condidtions.ContainsKey(pair.Key)))
                {
                    if (condidtions[c.Key] >= c.Value)
                    {
                        units[i].MakeImmobile(ImmobilizedBy.WEATHER);
                        break;
                    }
                    else
                    {
                        if (units[i].IsImmobilized)
                        {
                            units[i].MakeMobile(ImmobilizedBy.WEATHER);
                        }
                    }
                }
            }
        }

        private static Dictionary<IncidentTagType, float> GetConditions(WeatherForecast weather, int time)
        {
            Dictionary<IncidentTagType, float> conditions = new Dictionary<IncidentTagType, float>();
            conditions.Add(IncidentTagType.Wind, weather.windSpeed[time]);
            // Precipitation goes under Snow or Rain, never both, so while it snows, rain
            // thresholds are ignored.
            if (weather.changeRainToSnow)
            {
                conditions.Add(IncidentTagType.Snow, weather.precipitation[time]); 
            }
            else
            {
                conditions.Add(IncidentTagType.Rain, weather.precipitation[time]);
            }

            return conditions;
        }

        public static bool WillBeImmobilized(int weatherTime, VehicleType vehicleType)
        {
            WeatherForecast weatherForecast = GameManager.instance.Weather;

            if (weatherForecast != null)
            {
                var conditions = GetConditions(weatherForecast, weatherTime);
                var immobilizableTypes = vehicleType.ImmobilizedBy;
                
                // True if any matching threshold is met; a null forecast logs a message and
                // returns false.
                return immobilizableTypes.Where((pair) => conditions.ContainsKey(pair.Key))
                    .Any((pair) => conditions[pair.Key] >= pair.Value);
            }

            UnityEngine.Debug.Log("Weather forecast is null");
            return false;
        }
    }
}
