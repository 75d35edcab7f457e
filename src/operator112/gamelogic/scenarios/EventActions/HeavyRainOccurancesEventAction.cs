/*
 * Runs a scripted heavy-rain episode. Building the action captures the current weather and derives
 * a storm forecast from it at once. Execute then starts a coroutine that waits for the configured
 * duty time, switches to the storm forecast, spawns each rain occurrence with a gameplay-time gap,
 * and restores the captured weather at the end if the game is still on duty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.weather;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.scenarios.EventActions
{
    public class HeavyRainOccurancesEventAction : IEventAction, ICallSource
    {
        /// <summary>
        /// Supplies the start time, the occurrence list and the delay between occurrences. It is
        /// read both at construction and when the coroutine runs.
        /// </summary>
        private HeavyRainSetup setup;

        public HeavyRainOccurancesEventAction(HeavyRainSetup setup)
        {
            this.setup = setup;
            // Runs in the constructor, so basicWeather is the forecast current when the action is
            // built, not when Execute is called.
            SetStormWeather();
        }

        public Coroutine ActionCoroutine { get; set; }

        public object DelayBeforeExecution { get; set; }

        public bool WaitForFinish => false;

        private WeatherForecast basicWeather;
        private WeatherForecast stormWeather;

        public void Execute()
        {
            ActionCoroutine = CoroutineRunner.instance.StartCoroutine(StartRainOccurances());
        }

        private IEnumerator StartRainOccurances()
        {
            // The wait also ends as soon as the mode leaves DUTY. In that case the storm forecast
            // below is still applied before the loop's mode check returns.
            while (GameManager.instance.GameMode == GameMode.DUTY && TimeController.TimeSinceDutyStart < setup.StartTime)
            {
                yield return null;
            }
            LevelDataHelper.UpdateWeatherForecast(stormWeather);

            // The delay follows every occurrence, including the last one, so the weather is
            // restored one full DelayBetweenOccurances after the final spawn.
            for (var i = 0; i < setup.HeavyRainOccurances.Count; i++)
            {
                // Checked before each spawn. Leaving duty ends the coroutine without restoring
                // basicWeather.
                if (GameManager.instance.GameMode != GameMode.DUTY)
                    yield break;

                setup.HeavyRainOccurances[i].Spawn();
                yield return Utils.WaitByGameplayTime(setup.DelayBetweenOccurances);
            }
            if (GameManager.instance.GameMode == GameMode.DUTY)
            {
                LevelDataHelper.UpdateWeatherForecast(basicWeather);
            }
        }

        private void SetStormWeather()
        {
            basicWeather = GameManager.instance.Weather;
            var weatherForecastGenerator = GameManager.instance.CityArea.WeatherForecastGenerator;
            var scriptedWeather = new ScriptedWeather();
            scriptedWeather.clouds = weatherForecastGenerator.CreateAndFill(12, 100);
            scriptedWeather.storm = new bool[12];
            scriptedWeather.storm.Fill(true);
            scriptedWeather.precipitation = new float[basicWeather.precipitation.Length];
            // One random offset is drawn and added to every hour alike. For example, basic values
            // 2 and 5 with an offset of 10 become 12 and 15.
            float additionalPrecipitation = UnityEngine.Random.Range(7f, 15f);
            for (int i = 0; i < basicWeather.precipitation.Length; i++)
            {
                scriptedWeather.precipitation[i] = basicWeather.precipitation[i] + additionalPrecipitation;
            }

            // The generator builds the storm forecast from the scripted values together with the
            // basic forecast.
            stormWeather = weatherForecastGenerator.Generate(scriptedWeather, basicWeather);
        }
        
        public int GetCallCount()
        {
            return 0;
        }

        public void UnhookStaticEvent()
        {

        }
    }
}
