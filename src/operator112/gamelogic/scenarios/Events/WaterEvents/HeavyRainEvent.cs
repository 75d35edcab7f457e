/*
 * Sets up a heavy-rain event that needs the water DLC. The constructor fills the outcome table and
 * takes "when" and "howlong" from the given answers or picks them at random. StartEvent turns
 * those into a start delay and a duration, then reads the weather forecast at the slot where the
 * rain would end. From that forecast it sets the "wind", "thunder" and "where" answers and a start
 * point on the city edge. It then builds a HeavyRainSetup, sets "stonks" by whether the setup has
 * rivers, optionally queues the call, and always queues the rain action afterwards.
 */
using com.drarezo.utilities.templates;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.weather;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents
{
    public class HeavyRainEvent : ScenarioEvent
    {
        /// <summary>
        /// These three fields are filled in StartEvent, before HeavyRainSetup.CreateSetup reads
        /// them.
        /// </summary>
        private float startingDelay;
        private float duration;
        private Vector3 startPoint;
        private readonly HeavyRainEventConfig config = Config.instance.devConfig.eventConfig.heavyRainEventConfig;

        public HeavyRainEvent(string eventId, EventParam[] answers) : base(eventId, Config.instance.devConfig.eventConfig.heavyRainEventConfig.heavyRainCallId)
        {
            this.answers = answers;
            // The table has to exist before ChooseFromAnswersOrRandom, which can fall back to a
            // random entry.
            FillPossibleOutcome();
            string when = ChooseFromAnswersOrRandom("when", answers);
            string howLong = ChooseFromAnswersOrRandom("howlong", answers);
            planedAnswered = new Assets.Scripts.General.NiceDictionary<string, string> {
                {"when", when},
                {"howlong", howLong}
            };
        }

        public override void StartEvent()
        {
            // Order matters here. SetAnswersBasedOnWeather needs the duration set by this call,
            // and CreateSetup needs the start point that it sets.
            SetVariablesBasedOnAnswers();
            SetAnswersBasedOnWeather();
            HeavyRainSetup setup = HeavyRainSetup.CreateSetup(config, startingDelay, duration, startPoint);
            // Set only after the setup exists, because the value depends on whether that setup has
            // rivers.
            planedAnswered["stonks"] = setup.HasRivers ? "stonks2" : "stonks2b";
            CoroutineResponse<Incident> callIncidentResponse = new CoroutineResponse<Incident>();
            if (answerCalls)
            {
                EnqueueEvent(new StartCallEventAction(
                    config.heavyRainCallId, out callIncidentResponse, planedAnswered, "1", useScheduling: config.useCallScheduling));
            }
            // Queued whether or not answerCalls is set. When it is set, this comes after the call.
            EnqueueEvent(new HeavyRainOccurancesEventAction(setup));
        }

        public override bool CheckPrerequisites()
        {
            if (!DLCInfo.WATER)
            {
                return false;
            }
            return base.CheckPrerequisites();
        }

        /// <summary>
        /// Only "when" and "howlong" are picked from this table. StartEvent overwrites "wind",
        /// "thunder" and "where" from the weather.
        /// </summary>
        public void FillPossibleOutcome()
        {
            possibleOutcome.Add(
                "when",
                new System.Collections.Generic.List<string> {
                        "when1",
                        "when2",
                        "when3"
                });

            possibleOutcome.Add(
              "howlong",
              new System.Collections.Generic.List<string> {
                        "howlong_1",
                        "howlong_2",
                        "howlong_3"
              });

            possibleOutcome.Add(
                "wind",
                new System.Collections.Generic.List<string> {
                        "wind_no",
                        "wind_medium",
                        "wind_strong"
                });

            possibleOutcome.Add(
                "thunder",
                new System.Collections.Generic.List<string> {
                        "thunder_no",
                        "thunder_mdeium",
                        "thunder_lot"
                });

            possibleOutcome.Add(
                "where",
                new System.Collections.Generic.List<string> {
                        "where_n",
                        "where_s",
                        "where_e",
                        "where_w"
                });
        }

        public void SetVariablesBasedOnAnswers()
        {
            SetStartingDelay(planedAnswered["when"]);
            SetDuration(planedAnswered["howlong"]);
        }

        public void SetStartingDelay(string when)
        {
            // Any value other than when1 or when2, including null, uses the when3 delay.
            switch (when)
            {
                case "when1":
                    startingDelay = config.delayBeforeStartForWhen1;
                    break;
                case "when2":
                    startingDelay = config.delayBeforeStartForWhen2;
                    break;
                default:
                    startingDelay = config.delayBeforeStartForWhen3;
                    break;
            }
        }

        public void SetDuration(string howlong)
        {
            // Any value other than howlong_1 or howlong_2 falls back to the howlong_3 duration.
            switch (howlong)
            {
                case "howlong_1":
                    duration = config.timeForHowLong1;
                    break;
                case "howlong_2":
                    duration = config.timeForHowLong2;
                    break;
                default:
                    duration = config.timeForHowLong3;
                    break;
            }
        }

        public void SetAnswersBasedOnWeather()
        {
            WeatherForecast weather = GameManager.instance.Weather;
            // The forecast has 12 slots covering DutyTime. For example, with DutyTime 720 each
            // slot is 60. A duration of 150 then rounds 2.5 to 2 slots, because RoundToInt rounds
            // halves to even. Starting from slot 10, that gives 12, which the next line clamps to
            // 11.
            int futureWeatherTime = GameManager.instance.currentWeatherTime + Mathf.RoundToInt(duration / (TimeController.DutyTime / 12f));
            futureWeatherTime = Mathf.Clamp(futureWeatherTime, 0, 11);

            SetWindBasedOnWeather(weather, futureWeatherTime);
            SetThunderBasedOnWeather(weather, futureWeatherTime);
            SetDirectionBasedOnWeather(weather, futureWeatherTime);
        }

        public void SetWindBasedOnWeather(WeatherForecast weather, int time)
        {
            // The wind bands are below 10 for none, 10 up to but not including 15 for medium, and
            // 15 or more for strong. For example, 12 gives wind_medium.
            if (weather.windSpeed[time] < 10f)
            {
                planedAnswered["wind"] = "wind_no";
            }
            else
            {
                if (weather.windSpeed[time] < 15)
                {
                    planedAnswered["wind"] = "wind_medium";
                }
                else
                {
                    planedAnswered["wind"] = "wind_strong";
                }
            }
        }

        public void SetThunderBasedOnWeather(WeatherForecast weather, int time)
        {
            if (!weather.storm[time])
            {
                planedAnswered["thunder"] = "thunder_no";
            }
            else
            {
                // A stormy slot has an even chance of either thunder level.
                planedAnswered["thunder"] = Random.value < 0.5f ? "thunder_medium" : "thunder_lot";
            }
        }

        public void SetDirectionBasedOnWeather(WeatherForecast weather, int time)
        {
            // Wind angles in degrees are mapped to sectors. Anything at 45 or below, or above 315,
            // falls to the south branch.
            float angle = weather.windDir[time];
            string where;

            // The city spans x from 0 to width and z from 0 to −height, and the start point is the
            // middle of one side. For example, with a width of 1000 and a height of 800, where_e
            // gives (1000, 0, −400).
            float width = GameManager.instance.cityGameObject.gridSpanW * Config.instance.devConfig.cityGeometry.quadSize;
            float height = GameManager.instance.cityGameObject.gridSpanH * Config.instance.devConfig.cityGeometry.quadSize;

            if (angle > 45 && angle <= 135)
            {
                where = "where_w";
                startPoint = new Vector3(0, 0, -height / 2f);
            }
            else if (angle > 135 && angle <= 225)
            {
                where = "where_n";
                startPoint = new Vector3(width / 2f, 0, 0);
            }
            else if (angle > 225 && angle <= 315)
            {
                where = "where_e";
                startPoint = new Vector3(width, 0, -height / 2f);
            }
            else
            {
                where = "where_s";
                startPoint = new Vector3(width / 2f, 0, -height);
            }
            planedAnswered["where"] = where;
        }
    }
}
