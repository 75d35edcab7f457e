/*
 * Runs a blackout scenario. At construction it decides how many districts lose power and why,
 * either from call answers or at random within config limits, and stores the chosen districts in a
 * static list. StartEvent queues a cutscene, then either a scripted call or, when answerCalls is
 * false, a wait for the event conversation and its located incident. Both paths spawn early random
 * incidents, start a first-half popularity boost per district and spawn a main incident that
 * matches the reason. They also launch coroutines that add a second-half boost at mid-duty and end
 * every boost once the main incident is solved.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.util;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.worldmaker.data;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace com.drarezo.operator112.gamelogic.scenarios {
    class BlackoutEvent : ScenarioEvent, Events.IOperatorCall {
        /// <summary>
        /// Field initializers run before the constructor body, so every config value here is read
        /// once per event, when it is constructed.
        /// </summary>
        private readonly string callId = Config.instance.devConfig.eventConfig.blackoutEventConfig.callId;
        private readonly string searchIncidentId = Config.instance.devConfig.eventConfig.blackoutEventConfig.searchIncidentId;
        private readonly string incidentId = Config.instance.devConfig.eventConfig.blackoutEventConfig.incidentId;
        private readonly string carIncidentId = Config.instance.devConfig.eventConfig.blackoutEventConfig.carIncidentId;
        private readonly float minDelayBeforeFirstIncidentsShowUp = Config.instance.devConfig.eventConfig.blackoutEventConfig.minDelayBeforeFirstIncidentsShowUp;
        private readonly float maxDelayBeforeFirstIncidentsShowUp = Config.instance.devConfig.eventConfig.blackoutEventConfig.maxDelayBeforeFirstIncidentsShowUp;

        /// <summary>
        /// ToList copies the configured tags, so the per-event lists handed to the popularity
        /// actions are separate from the config arrays.
        /// </summary>
        private List<string> tagsToIncreaseInFirstHalfOfDuty = Config.instance.devConfig.eventConfig.blackoutEventConfig.tagsToIncreaseInFirstHalfOfDuty.ToList();
        private List<string> tagsToIncreaseInSecondHalfOfDuty = Config.instance.devConfig.eventConfig.blackoutEventConfig.tagsToIncreaseInSecondHalfOfDuty.ToList();

        /// <summary>
        /// Set through the out argument of the spawn action in SpawnIncident; it stays null when
        /// the reason matches no case, which makes AddFunctionToIncidentEvent exit at once.
        /// </summary>
        private CoroutineResponse<Incident> incident;
        private ChangePopularitiesEventAction changePopularitiesEventActionTwo;
        private List<ChangePopularitiesEventAction> secondHalfChangePopularitiesEventActions = new List<ChangePopularitiesEventAction>();
        private List<ChangePopularitiesEventAction> changePopularitiesEventActions = new List<ChangePopularitiesEventAction>();

        private readonly string randomThereason;
        private CoroutineResponse<Incident> blackoutIncident;
        private GameObject blackoutCutSceneObj;

        public BlackoutEvent(string eventId, string callId, EventParam[] answers): base(eventId, callId) {
            var districtNumber = 1;
            this.answers = answers;
            FillPossibleOutcome();
            // districtNumber is a count of affected districts, not an index: "w_district1" gives
            // 1, "w_district2" gives 2, and any other value gives 3.
            if (answers?.ContainsBy(a => a.name == "where") ?? false) {
                var district = answers.First(a => a.name == "where");
                if (district.value == "w_district1") {
                    districtNumber = 1;
                } else if (district.value == "w_district2") {
                    districtNumber = 2;
                } else {
                    districtNumber = 3;
                }
            } else {
                // Random.Range with ints excludes its upper bound, hence the +1; with a min of 1
                // and a max of 3 the result is 1, 2 or 3.
                districtNumber = UnityEngine.Random.Range(Config.instance.devConfig.eventConfig.blackoutEventConfig.minDistrictAmountAffected, Config.instance.devConfig.eventConfig.blackoutEventConfig.maxDistrictAmountAffected + 1);
            }
            // Clamped so that RandomElements never asks for more districts than the city has; with
            // 3 requested and 2 districts, 2 are used.
            if (districtNumber > GameManager.instance.CityArea.Districts.Count) {
                districtNumber = GameManager.instance.CityArea.Districts.Count;
            }
            Debug.LogFormat("Blackout district amount {0}", districtNumber);
            randomThereason = ChooseFromAnswersOrRandom("thereason", answers);
            // The list is static, so each new BlackoutEvent replaces what GetDistrictName reports.
            randomDistricts = GameManager.instance.CityArea.Districts.RandomElements(districtNumber);

            foreach (var district in randomDistricts) {
                Debug.Log(district.DistrictName);
            }
            
            // FillPossibleOutcome must already have run; the count maps back to its answer string,
            // so a count of 2 is recorded as "w_district2" even when it was rolled at random.
            planedAnswered = new NiceDictionary<string, string> {
                {"where", possibleOutcome["where"][districtNumber - 1]},
                {"thereason", randomThereason}
            };
        }

        /// <summary>
        /// Shared by all instances and read by the static GetDistrictName.
        /// </summary>
        private static List<District> randomDistricts = new List<District>();

        public override void StartEvent() {
            if (answerCalls) {
                // When calls are answered, the scripted call is queued right after the cutscene,
                // and DestroyCutSceneObj is handed to it as a callback.
                EnqueueEvent(new PlayCutsceneEventAction("cutscene_blackout", null, Utils.WaitByGameplayTime(Config.instance.devConfig.eventConfig.blackoutEventConfig.delayBeforeEventStarts)));
                EnqueueEvents(new IEventAction[] {
                    new EventActions.StartCallEventAction(callId, planedAnswered, "1", null, true, Config.instance.devConfig.eventConfig.blackoutEventConfig.useCallScheduling, DestroyCutSceneObj, null)
                });
                // SpawnIncident must run before the AddFunctionToIncidentEvent coroutine starts,
                // because that coroutine checks incident for null before its first yield.
                SpawnIncidentAtStart();
                EnqueueChangeOfPopularitiesAction(randomDistricts);
                SpawnIncident(randomThereason);
                CoroutineRunner.instance.StartCoroutine(WaitToEnqueueSecondPopularitiesChange());
                CoroutineRunner.instance.StartCoroutine(AddFunctionToIncidentEvent());
            } else {
                EnqueueEvent(new PlayCutsceneEventAction("cutscene_blackout", null, Utils.WaitByGameplayTime(Config.instance.devConfig.eventConfig.blackoutEventConfig.delayBeforeEventStarts)));
                // Without answered calls, nothing beyond the cutscene is queued until
                // eventConversation exists. SetLocationForCall then fills blackoutIncident, and a
                // second wait gates the popularity and main-incident steps on it.
                EnqueueEvent(new EventActions.WaitUntilEventAction(() => eventConversation != null, () => {
                    EnqueueEvent(new SetLocationForCall(eventConversation, out blackoutIncident));
                    EnqueueEvent(new EventActions.WaitUntilEventAction(() => blackoutIncident != null, () => {
                        EnqueueChangeOfPopularitiesAction(randomDistricts);
                        SpawnIncident(randomThereason);
                        CoroutineRunner.instance.StartCoroutine(WaitToEnqueueSecondPopularitiesChange());
                        CoroutineRunner.instance.StartCoroutine(AddFunctionToIncidentEvent());
                    }));
                    // The early incidents are queued inside the first wait's callback, after the
                    // nested wait has been queued.
                    SpawnIncidentAtStart();
                }));
            } 
        }

        /// <summary>
        /// Despawns the cutscene object only if one was spawned into the field.
        /// </summary>
        private void DestroyCutSceneObj() {
            if (blackoutCutSceneObj != null) {
                PrefabsDatabase.Despawn(blackoutCutSceneObj);
            }
        }

        private void SpawnBlackoutCutScene() {
            blackoutCutSceneObj = PrefabsDatabase.instance.Spawn("cutscene_blackout");
            blackoutCutSceneObj.transform.SetParent(GameManager.instance.InGameUI.transform);
        }

        private IEnumerator WaitToEnqueueSecondPopularitiesChange() {
            // Resumes once the remaining duty time is at most half of the total; with DutyTime 600
            // it waits until 300 or less is left.
            yield return new WaitUntil(() => TimeController.DutyTime / 2f >= TimeController.DutyTimeLeft);
            foreach (var secondHalfAction in secondHalfChangePopularitiesEventActions) {
                EnqueueEvent(secondHalfAction);
            }
            // Starts the scenario event coroutine once the second-half actions have been queued.
            StartScenarioEventCoroutine();
        }

        private void SpawnIncidentAtStart() {
            for (int i = 0; i < Config.instance.devConfig.eventConfig.blackoutEventConfig.amountOfIncidentToSpawnAtStart; i++) {
                // Each early incident takes a random id from this event's spawn list, a road POI
                // in a random affected district and a delay drawn between the configured min and
                // max.
                EnqueueEvent(new SpawnSingleIncidentEventAction(incidentsToSpawnList[eventId].RandomElement().id, randomDistricts.RandomElement().GetPoiOfType(PoiType.ROAD).position, Utils.WaitByGameplayTime(UnityEngine.Random.Range(minDelayBeforeFirstIncidentsShowUp, maxDelayBeforeFirstIncidentsShowUp)), false));
            }
        }

        private void SpawnIncident(string randomThereason) {
            var district = randomDistricts.RandomElement();
            Debug.LogFormat("Main blackout incident : {0}", district.DistrictName);
            // A null reason returns after the district has been picked and logged.
            // "thereason_powerplant" matches no case, so neither reason spawns a main incident.
            if (randomThereason == null) return;
            switch (randomThereason) {
                case "thereason_search":
                    EnqueueEvent(new SpawnSingleIncidentEventAction(searchIncidentId, out incident, null, district.GetPoiOfType(PoiType.ROAD).position, district, delayBeforeExecution:1));
                    break;
                case "thereason_line":
                    EnqueueEvent(new SpawnSingleIncidentEventAction(incidentId, out incident, null, district.GetPoiOfType(PoiType.ROAD).position, district, delayBeforeExecution:1));
                    break;
                // The car reason spawns the line incident, then the car incident, passing the main
                // incident's response to the car spawn action.
                case "thereason_car":
                    var newCarIncident = new CoroutineResponse<Incident>();
                    EnqueueEvent(new SpawnSingleIncidentEventAction(incidentId, out incident, null, district.GetPoiOfType(PoiType.ROAD).position, district, delayBeforeExecution:1));
                    EnqueueEvent(new SpawnSingleIncidentEventAction(carIncidentId, out newCarIncident, incident, delayBeforeExecution:1));
                    break;
            }
        }

        private void EnqueueChangeOfPopularitiesAction(List<District> districts) {
            foreach (var district in districts) {
                Debug.LogFormat("Incident popularity change : {0}", district.DistrictName);
                // The last argument is the time remaining until mid-duty. With DutyTime 600 and
                // 100 elapsed it is 200, and each popularity value has the modifier added.
                var tmpChangePopularitiesEventAction = new ChangePopularitiesEventAction(tagsToIncreaseInFirstHalfOfDuty,
                    (i, m) => i + m, Config.instance.devConfig.eventConfig.blackoutEventConfig.popularityModifierValue, district, TimeController.DutyTime / 2 - TimeController.TimeSinceDutyStart);
                // Each district's second-half action is kept in a list, so the coroutine queues
                // the second-half boost for every district, and every instance is in the list
                // that gets ended.
                changePopularitiesEventActionTwo = new ChangePopularitiesEventAction(tagsToIncreaseInSecondHalfOfDuty,
                    (i, m) => i + m, Config.instance.devConfig.eventConfig.blackoutEventConfig.popularityModifierValue, district, TimeController.DutyTimeLeft);
                // Both actions go into the list that is ended on solve; only the first-half action
                // is queued now, and the second waits for WaitToEnqueueSecondPopularitiesChange.
                changePopularitiesEventActions.Add(tmpChangePopularitiesEventAction);
                changePopularitiesEventActions.Add(changePopularitiesEventActionTwo);
                secondHalfChangePopularitiesEventActions.Add(changePopularitiesEventActionTwo);
                EnqueueEvent(tmpChangePopularitiesEventAction);
            }
        }
        
        private IEnumerator AddFunctionToIncidentEvent() {
            if(incident == null)
                yield break;
            // Waits until the spawn action has produced the Incident object.
            yield return new WaitWhile(() => incident.responseObject == null);
            // After this, the incident's scenes no longer count down their time to react.
            StopDecreasingTimeToReactForIncident();
            // Solving the main incident ends every first-half and second-half popularity action
            // for every district.
            incident.responseObject.OnSolve += i => {
                foreach (var changePopularitiesEventAction in changePopularitiesEventActions) {
                    changePopularitiesEventAction.EndEventAction();
                }
            };
        }

        private void StopDecreasingTimeToReactForIncident() {
            foreach (var scene in incident.responseObject.scenes) {
                scene.stopDecreasingTimeToReact = true;
            }
        }

        private Incident.IncidentDelegate BringBackPopularitiesAfterIncidentEnd() {
            foreach (var changePopularitiesEventAction in changePopularitiesEventActions) {
                changePopularitiesEventAction.EndEventAction();
            }
            return null;
        }

        
        /// <summary>
        /// Must run before the constructor indexes possibleOutcome["where"].
        /// </summary>
        public void FillPossibleOutcome() {
            possibleOutcome.Add("where", new List<string>(){"w_district1", "w_district2", "w_district3"});
            possibleOutcome.Add("thereason", new List<string>(){"thereason_powerplant", "thereason_search", "thereason_line", "thereason_car"});
        }
        
        public static string GetDistrictName(int districtIndex) {
            // The index is zero-based; with 2 stored districts, index 2 yields the fallback
            // message.
            if (randomDistricts.Count >= districtIndex+1) {
                return randomDistricts[districtIndex].DistrictName;
            }
            return $"Don't have district with id: {districtIndex}";
        }

        /// <summary>
        /// The call and all three incident ids must be spawnable before the base prerequisites are
        /// checked; the || chain stops at the first failure.
        /// </summary>
        public override bool CheckPrerequisites() {
            if (!GameManager.instance.ScenarioConversations.CanSpawnCall(callId)
                || !GameManager.instance.IncidentsGenerator.CanSpawnIncident(searchIncidentId)
                || !GameManager.instance.IncidentsGenerator.CanSpawnIncident(carIncidentId)
                || !GameManager.instance.IncidentsGenerator.CanSpawnIncident(incidentId)) {
                return false;
            }
            return base.CheckPrerequisites();
        }

        public override int GetCallCount() {
            return 1;
        }
    }
}
