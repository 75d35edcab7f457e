/*
 * Schedules a plane that lands on deep city water and then sets off incidents around the landing
 * spot. The constructor finds a landing position and fixes the call answers. StartEvent turns
 * those answers into a spawn distance and an incident set. It then queues actions that obtain the
 * plane incident and move it to the landing point; once PlaneArrived flags the landing, they spawn
 * the shuffled incidents there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;


namespace com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents
{
    public class WaterLandingEvent : ScenarioEvent
    {
        public const PoiType LANDING_POI = PoiType.WATER_DEEP;

        private readonly WaterLandingEventConfig config = Config.instance.devConfig.eventConfig.waterLandingEventConfig;

        private          CoroutineResponse<Incident> planeIncident = new CoroutineResponse<Incident>();
        private bool                                planeLanded;
        /// <summary>
        /// Null until FindStartingPosition finds a deep-water POI; later code reads .Value and
        /// relies on CheckPrerequisites having rejected the null case.
        /// </summary>
        private          Vector3?                    landingPosition;
        private EventSpawnIncidentsConfig howBigIncidents;

        public WaterLandingEvent(string eventId, EventParam[] answers)
            : base(eventId, Config.instance.devConfig.eventConfig.waterLandingEventConfig.waterLandingCallId)
        {
            // Returning here leaves answers and planedAnswered unset; CheckPrerequisites then
            // rejects the event.
            if (!FindStartingPosition()) return;
            this.answers = answers;
            FillPossibleOutcome();

            string when        = ChooseFromAnswersOrRandom("when", answers);
            string howBig      = ChooseFromAnswersOrRandom("how_big", answers);
            string howManyTemp = GetHowManyBasedOnHowBig(howBig);

            planedAnswered = new NiceDictionary<string, string>
            {
                {"when", when},
                {"how_big", howBig},
                {"how_many", howManyTemp}
            };
        }

        public bool FindStartingPosition()
        {
            CityArea cityArea = GameManager.instance.CityArea;
            if (!cityArea.HasWater)
            {
                return false;
            }
            // Districts with the largest deep-water area are tried first; the first known
            // deep-water POI wins.
            var waterDistricts = cityArea.WaterDistricts.OrderByDescending(w => w.WaterPolygons.DeepWaterArea);
            foreach (var waterDistrict in waterDistricts)
            {
                Location landingLocation = waterDistrict.GetPoiOfType(LANDING_POI);
                if (!landingLocation.unknown)
                {
                    landingPosition = landingLocation.position;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lazy iterator, built only when the caller runs ToArray. By then
        /// SetVariablesBasedOnAnswers has set howBigIncidents, and planeIncident has been
        /// reassigned through out, so the later actions get the new response.
        /// </summary>
        private IEnumerable<IEventAction> AfterCallActions(IEventAction callAction)
        {
            if (callAction != null)
            {
                yield return callAction;
            }
            yield return new WaitForResponseObjectEventAction<Incident>(ref planeIncident);
            yield return new MoveSceneEventAction(ref planeIncident, config.planeSpeed, null, landingPosition.Value, PlaneArrived);
            var incidents = howBigIncidents.incidents.ToList();
            incidents.Shuffle();
            // Spawning waits on planeLanded, which only PlaneArrived sets, so incidents appear
            // after the plane reaches the landing position.
            yield return new SpawnIncidentClusterEventAction(
                incidents,
                landingPosition,
                howBigIncidents.distanceFromEvent,
                howBigIncidents.delayBetweenSpawns,
                new WaitUntil(()=>planeLanded),
                LANDING_POI
                );
        }

        public override void StartEvent()
        {
            SetVariablesBasedOnAnswers();
            if (answerCalls)
            {
                EnqueueEvents(AfterCallActions(new StartCallEventAction(
                    config.waterLandingCallId, 
                    out planeIncident,
                    planedAnswered, "1", null, true,
                    config.useCallScheduling)).ToArray());
            }
            else
            {
                // Without a call, waits for the conversation, attaches the plane location to it,
                // and queues the landing actions only once planeIncident is non-null.
                EnqueueEvent(new WaitUntilEventAction(()=>
                {
                    Debug.LogError("checking eventConversation != null;");
                    return eventConversation != null;
                }, () =>
                {
                    EnqueueEvents(
                        new SetLocationForCall(eventConversation, out planeIncident),
                        new WaitUntilEventAction(() => planeIncident != null, ()=>
                        {
                            EnqueueEvents(AfterCallActions(null).ToArray());
                        }, true)
                    );
                }, true));
            }
        }

        /// <summary>
        /// Solves the plane incident before setting planeLanded, which releases the waiting spawn
        /// action.
        /// </summary>
        private void PlaneArrived()
        {
            planeIncident.responseObject.AutoSolve(ForceFinishType.SOLVE_ALL);
            planeLanded = true;
        }

        public override bool CheckPrerequisites()
        {
            if (!landingPosition.HasValue)
            {
                return false;
            }
            return base.CheckPrerequisites();
        }

        /// <summary>
        /// The three lists are index-aligned; GetHowManyBasedOnHowBig maps by position.
        /// </summary>
        public void FillPossibleOutcome()
        {
            possibleOutcome.Add("when", new List<string> {"when1", "when2", "when3"});
            possibleOutcome.Add("how_big", new List<string> {"how_big_ans1", "how_big_ans2", "how_big_ans3"});
            possibleOutcome.Add("how_many", new List<string> {"how_many1", "how_many2", "how_many3"});
        }

        /// <summary>
        /// "how_big_ans2" has index 1 and gives "how_many2"; an unlisted value gives index -1 and
        /// the List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetHowManyBasedOnHowBig(string howBig)
        {
            var index = possibleOutcome["how_big"].IndexOf(howBig);
            return possibleOutcome["how_many"][index];
        }

        public void SetVariablesBasedOnAnswers()
        {
            SetStartingPosition(planedAnswered["when"]);
            SetIncidentsConfig(planedAnswered["how_big"]);
        }

        /// <summary>
        /// Any value other than "when1" or "when2" uses the third distance. The spawn point lies
        /// that distance from the landing position in a random direction, e.g. 50 units for
        /// distance 50, stored under the c_op_water_landing cluster key.
        /// </summary>
        public void SetStartingPosition(string when)
        {
            float distance;
            switch (when)
            {
                case "when1":
                    distance = config.planeDistanceForWhen1;
                    break;
                case "when2":
                    distance = config.planeDistanceForWhen2;
                    break;
                default:
                    distance = config.planeDistanceForWhen3;
                    break;
            }
            Vector3 spawnPoint = landingPosition.Value + UnityEngine.Random.insideUnitCircle.normalized.ToVector3WithoutY() * distance;
            GameManager.instance.IncidentSpawner.locationCluster["c_op_water_landing"] = new Location(null, spawnPoint);
        }

        /// <summary>
        /// Unknown answers fall back to the third incident set.
        /// </summary>
        public void SetIncidentsConfig(string howBig)
        {
            switch (howBig)
            {
                case "how_big_ans1":
                    howBigIncidents = config.howBig1Incidents;
                    break;
                case "how_big_ans2":
                    howBigIncidents = config.howBig2Incidents;
                    break;
                default:
                    howBigIncidents = config.howBig3Incidents;
                    break;
            }
        }
    }
}
