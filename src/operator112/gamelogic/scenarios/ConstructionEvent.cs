/*
 * Runs a construction-site emergency built around one caller. The constructor draws a random
 * situation and a matching injury level, registers a road point of interest for the call and fills
 * the planned answers. StartEvent then queues event actions that either play the call or wait for
 * its conversation and incident. Once a scene exists, ChangeValueOfIncident switches on the
 * on-site items, background elements, timers, traffic, water coroutine or blackout spawner that
 * fit the drawn situation, and activates a random number of injured people. Both draws happen once
 * per instance, so every later step reads the same two values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.scenarios.Events;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.scenarios
{
    /// <summary>
    /// Reports a single call through GetCallCount.
    /// </summary>
    public class ConstructionEvent : ScenarioEvent, IOperatorCall
    {
        /// <summary>
        /// Read from config when the instance is built; StartEvent and CheckPrerequisites use this
        /// field, while the constructor's parameter of the same name hides it inside the
        /// constructor.
        /// </summary>
        private readonly string callId = Config.instance.devConfig.eventConfig.constructionEventConfig.callId;
        private readonly float delayBeforeStart = Config.instance.devConfig.eventConfig.constructionEventConfig.delayBeforeStart;
        private readonly bool useScheduling = Config.instance.devConfig.eventConfig.constructionEventConfig.useCallScheduling;
        
        /// <summary>
        /// Delay handed to the blackout spawner in the workers_electricity case.
        /// </summary>
        private readonly float delayBetweenElectricityIncidents = Config.instance.devConfig.eventConfig.constructionEventConfig.delayBetweenElectricityIncidents;
        /// <summary>
        /// These two set how fast the water item grows: with an increase of 5 and a wait of 2, the
        /// work amount rises by 5 at once and by 5 more after each wait.
        /// </summary>
        private readonly float timeBetweenEachWaterIncrease = Config.instance.devConfig.eventConfig.constructionEventConfig.timeBetweenEachWaterIncrease;
        private readonly float amountOfWaterIncrease = Config.instance.devConfig.eventConfig.constructionEventConfig.amountOfWaterIncrease;

        private string randomWhatsgoing;
        private string randomInjured;
        /// <summary>
        /// Set only on the path where calls are not answered, through SetLocationForCall;
        /// ChangeValueOfIncident checks it for null to choose where its scene comes from.
        /// </summary>
        private CoroutineResponse<Incident> constructionIncident;

        public ConstructionEvent(string eventId, string callId) : base(eventId, callId)
        {
            // Must run before the two draws below, which read the lists it adds; randomInjured is
            // drawn second because GetRandomInjured switches on randomWhatsgoing.
            FillPossibleOutcome();
            randomWhatsgoing = possibleOutcome["whatsgoing"].RandomElement();
            randomInjured = GetRandomInjured();

            // Here callId is the constructor argument, so the road point is stored under that key
            // for the incident spawner.
            var poi = GameManager.instance.CityArea.GetPoiOfType(com.drarezo.worldmaker.data.PoiType.ROAD);
            GameManager.instance.IncidentSpawner.locationCluster[callId] = poi;
            
            planedAnswered = new NiceDictionary<string, string>
            {
                { "whatsgoing", randomWhatsgoing },
                { "injured", randomInjured },
            };
        }

        public override void StartEvent()
        {
            // When calls are answered, the scene is taken from the call window once the call scene
            // is reached. Otherwise nothing happens until the conversation exists; only then are
            // the location and incident wait queued, so SetLocationForCall never gets a null
            // conversation.
            if (answerCalls)
            {
                EnqueueEvent(new StartCallEventAction(callId, planedAnswered, "1", delayBeforeStart, useScheduling: useScheduling));
                EnqueueEvent(new WaitForCallSceneEventAction(callId, ChangeValueOfIncident));
            }
            else
            {
                EnqueueEvent(new WaitUntilEventAction(() => eventConversation != null, () =>
                {
                    EnqueueEvent(new SetLocationForCall(eventConversation, out constructionIncident));
                    EnqueueEvent(new WaitUntilEventAction(
                        () => constructionIncident != null,
                        ChangeValueOfIncident
                    ));
                }));
            }
        }

        private string GetRandomInjured()
        {
            // Random.Range(0, 2) on ints returns 0 or 1, a coin flip. Fire gives injured_2 or
            // injured_3, scaffold_collapse gives injured_1 or injured_2, const_collapse gives any
            // of the three, and the worker cases always give injured_1. The indexes rely on the
            // list order in FillPossibleOutcome.
            switch (randomWhatsgoing)
            {
                case "fire":
                    return UnityEngine.Random.Range(0, 2) == 1 ? possibleOutcome["injured"][1] : possibleOutcome["injured"][2];
                case "scaffold_collapse":
                    return UnityEngine.Random.Range(0, 2) == 1 ? possibleOutcome["injured"][0] : possibleOutcome["injured"][1];
                case "const_collapse":
                    return possibleOutcome["injured"].RandomElement();
                case "workers_gas":
                case "workers_water":
                case "workers_electricity":
                    return possibleOutcome["injured"][0];
                default:
                    // Unknown situations fall back to the lowest injury level.
                    Debug.LogErrorFormat("No value: {0} in dictionary", randomWhatsgoing);
                    return possibleOutcome["injured"][0];
            }
        }

        private void ChangeValueOfIncident()
        {
            // constructionIncident is non-null only on the unanswered path; the answered path
            // reads the scene currently open in the call window.
            var scene = constructionIncident != null ? constructionIncident.responseObject.scenes[0] : GameManager.instance.incidentInfo.CallWindow.currentConversationScene;
            var amountOfInjured = GetAmountOfInjured();
            var onSiteIncidents = scene.IncidentScene.onsiteItems;
            // Items are sorted by type and by a substring of their id, so any id containing the
            // given prefix is picked up.
            var onSiteInjured = onSiteIncidents.Where(p => p is IncidentInjured).ToList();
            var onSiteRoadBlock = onSiteIncidents.Where(p =>
            {
                const string condition = "constrCollapse_";
                return p is IncidentTechWork && p.id.Contains(condition);
            }).ToList();
            var onSitePipes = onSiteIncidents.Where(p =>
            {
                const string condition = "scaffoldWork_";
                return p is IncidentTechWork && p.id.Contains(condition);
            }).ToList();
            var onSiteFire = onSiteIncidents.Where(p =>
            {
                const string condition = "fireTall_";
                return p is IncidentFireWork && p.id.Contains(condition);
            }).ToList();

            // Each case sets the background elements that do not fit the situation to 0, then
            // activates its own items.
            switch (randomWhatsgoing)
            {
                case "fire":
                    DeactivateOnSiteBackgroundElements(scene, new []{"Pipe", "Water", "Road", "Electric", "ElectricBox"});
                    ActivateIncidents(onSiteFire);
                    Debug.Log("IncreasEfecctivnessOfUnits");
                    break;
                case "scaffold_collapse":
                    DeactivateOnSiteBackgroundElements(scene, new []{"Pipe", "Water", "Electric", "ElectricBox"});
                    ActivateIncidents(onSitePipes);
                    CreateTraffic(scene);
                    break;
                case "const_collapse":
                    DeactivateOnSiteBackgroundElements(scene, new []{"Pipe", "Water", "Electric", "ElectricBox", "Road"});
                    ActivateIncidents(onSiteRoadBlock);
                    break;
                case "workers_gas":
                    DeactivateOnSiteBackgroundElements(scene, new []{"Building", "Road", "Electric", "ElectricBox"});
                    // The gas case expects an item with id s_gas and a timer with id s_explosion;
                    // First throws if either is missing.
                    var sGas = onSiteIncidents.First(p => p.id.Equals("s_gas")) as IncidentTechWork;
                    sGas.isActive = true;
                    var gasExplosionTimer = scene.IncidentScene.timers.First(p => p.id.Equals("s_explosion"));
                    gasExplosionTimer.isActive = true;
                    break;
                case "workers_water":
                    DeactivateOnSiteBackgroundElements(scene, new []{"Building", "Road", "Electric", "ElectricBox"});
                    var sPipe = onSiteIncidents.Where(p => p.id.Equals("s_pipe")).ToArray()[0] as IncidentTechWork;
                    sPipe.isActive = true;
                    var sWater = onSiteIncidents.Where(p => p.id.Equals("s_water")).ToArray()[0] as IncidentTechWork;
                    sWater.isActive = true;
                    // Runs on the shared CoroutineRunner, so the water keeps rising after this
                    // method returns, until the pipe item is done.
                    MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(IncreaseWaterLevel(sWater, sPipe));
                    CreateTraffic(scene);
                    break;
                case "workers_electricity":
                    DeactivateOnSiteBackgroundElements(scene, new []{"Building", "Road", "Pipe", "Water"});
                    var sElectricity = onSiteIncidents.Where(p => p.id.Equals("s_electricity")).ToArray()[0] as IncidentTechWork;
                    sElectricity.isActive = true;
                    // Wraps the scene's incident so it can be passed by ref to the spawner.
                    var incident = new CoroutineResponse<Incident> { responseObject = scene.incident };
                    EnqueueEvent(new KeepSpawningIncidentsEventAction(incidentsToSpawnList["event_blackout_1"], ref incident, delayBetweenElectricityIncidents, 1f));
                    break;
                default:
                    Debug.LogErrorFormat("No value: {0} in dictionary", randomWhatsgoing);
                    break;
            }

            // Injured items are switched on in list order, so the scene needs at least as many
            // injured items as the drawn amount.
            for (var i = 0; i < amountOfInjured; i++)
            {
                onSiteInjured[i].isActive = true;
                var incidentInjured = (IncidentInjured)onSiteInjured[i];
                // Each activated person has an even chance of needing a hospital.
                incidentInjured.needsHospital = UnityEngine.Random.Range(0, 2) == 0;
            }

            // Applies the isActive changes made above to the on-site objects.
            scene.Onsite.UpdateIsActiveStateOfOnSiteObjs();
        }

        private int GetAmountOfInjured()
        {
            // The upper bound of Random.Range is exclusive for ints: injured_1 gives 2 or 3,
            // injured_2 gives 5 to 7, injured_3 gives 10 to 14.
            switch (randomInjured)
            {
                case "injured_1":
                    return UnityEngine.Random.Range(2, 4);
                case "injured_2":
                    return UnityEngine.Random.Range(5, 8);
                case "injured_3":
                    return UnityEngine.Random.Range(10, 15);
            }
            // An unknown level activates no injured people.
            Debug.LogErrorFormat("Dictionary don't contain id: {0}", randomInjured);
            return 0;
        }
        
        private IEnumerator IncreaseWaterLevel(IncidentTechWork water, IncidentTechWork pipe)
        {
            // The pipe is checked before each increase, so a pipe that is already done leaves the
            // water untouched.
            while (!pipe.done)
            {
                water.workAmount += amountOfWaterIncrease;
                yield return Utils.WaitByGameplayTime(timeBetweenEachWaterIncrease);
            }
        }

        private void CreateTraffic(Scene scene)
        {
            // Marks the road as blocked, starts a congestion on the scene's road, then scales the
            // jam by the configured traffic size.
            scene.IncidentScene.roadBlock = 1;
            scene.IncidentScene.jamTree = GameManager.instance.roadblockJamController.StartCongestion(scene.IncidentScene.Location.road, false,1100);
            scene.IncidentScene.jamTree.size *= Config.instance.devConfig.eventConfig.constructionEventConfig.trafficSize;
        }

        private void ActivateIncidents(List<IncidentOnsiteItem> incidentOnSiteItems)
        {
            // An empty list does nothing, for example when no id matches the filter.
            foreach (var onSiteItem in incidentOnSiteItems)
            {
                onSiteItem.isActive = true;
            }
        }

        private void DeactivateOnSiteBackgroundElements(Scene scene, string[] onSiteBackgroundElements)
        {
            foreach (var element in onSiteBackgroundElements)
            {
                scene.IncidentScene.SetBackgroundElement(element, 0);
            }
        }

        public void FillPossibleOutcome()
        {
            // GetRandomInjured indexes the injured list by position, so this order must stay as it
            // is.
            possibleOutcome.Add("whatsgoing", new List<string>{ "fire", "scaffold_collapse", "const_collapse", "workers_gas", "workers_water", "workers_electricity" });
            possibleOutcome.Add("injured", new List<string>{ "injured_1", "injured_2", "injured_3" });
        }

        public override bool CheckPrerequisites()
        {
            // The scenario conversations can refuse the call before the base checks run.
            if (!GameManager.instance.ScenarioConversations.CanSpawnCall(callId))
                return false;
            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            // The event always places exactly one call.
            return 1;
        }
    }
}
