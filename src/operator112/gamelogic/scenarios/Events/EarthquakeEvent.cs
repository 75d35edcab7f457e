/*
 * Schedules an earthquake as a queue of event actions. First comes a cutscene after a random
 * gameplay-time delay. Then comes a cluster of incidents whose size grows with the city's career
 * points, together with a popularity increase for the configured tags in every district. It places
 * no operator calls, and it can start only when every incident type in its spawn list can
 * currently be spawned.
 */
using System;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using UnityEngine;
using Assets.Scripts.General;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    public class EarthquakeEvent : ScenarioEvent
    {
        /// <summary>
        /// Read once from the earthquake config when the event is built; StartEvent passes a list
        /// copy of it to the popularity change.
        /// </summary>
        private readonly string[] tagsToIncrease =
            Singleton<Config>.instance.devConfig.eventConfig.earthquakeEventConfig.tagsToIncrease;

        public EarthquakeEvent(string eventId, string callId = null) :
            base(eventId, callId)
        {
        }

        public override void StartEvent()
        {
            // Career points times incidents per point, rounded, so 40 points at 0.25 gives 10
            // incidents; a small enough product rounds to 0.
            var amountOfIncidents = Mathf.RoundToInt(GameManager.instance.CityArea.CareerPoints *
                                                     Singleton<Config>.instance.devConfig.eventConfig
                                                         .earthquakeEventConfig.incidentsPerCP);

            var startEventTrigger = "cutscene_earthquake";

            var startEventTriggerWait = Utils.WaitByGameplayTime(UnityEngine.Random.Range(
                Singleton<Config>.instance.devConfig.eventConfig.earthquakeEventConfig.minTimeToStartEvent,
                Singleton<Config>.instance.devConfig.eventConfig.earthquakeEventConfig.maxTimeToStartEvent));
            // Queued before the spawn and popularity actions, with a delay drawn between the
            // configured minimum and maximum, so those actions sit behind it in the queue.
            EnqueueEvent(new PlayCutsceneEventAction(startEventTrigger, null, startEventTriggerWait, true));

            EnqueueEvents(
                new SpawnIncidentClusterEventAction(incidentsToSpawnList[eventId], null, 1,
                    amountOfIncidents, 0)
                , new ChangePopularitiesEventAction(
                    tagsToIncrease.ToList(),
                    (ip, m) => ip + m, 1, LevelDataHelper.CityArea.Districts,
                    TimeController.DutyTime, true));
        }

        public override bool CheckPrerequisites()
        {
            // Any element whose id the generator cannot spawn blocks the event; an empty list
            // falls through to the base checks.
            foreach (var element in incidentsToSpawnList[eventId].Elements)
            {
                if (!GameManager.instance.IncidentsGenerator.CanSpawnIncident(element.id))
                {
                    return false;
                }
            }

            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            return 0;
        }
    }
}
