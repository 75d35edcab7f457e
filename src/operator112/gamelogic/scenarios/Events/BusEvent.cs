/*
 * Plans a road traffic incident for an operator call. The constructor picks a random "what"
 * outcome and turns it into scene parameters: the injured answer id, a number of injured and
 * background elements to hide. It also picks a road, whose class sets the "where" answer, and
 * stores that road as the location under the configured call id. StartEvent queues one of two
 * chains. If calls are answered, it starts the call and waits for its scene. Otherwise it waits
 * for an existing conversation and creates an incident location for it. Both chains finish in
 * ChangeConversationScene, which shapes the on-site scene from the stored parameters.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events {
    public class BusEvent : ScenarioEvent, IOperatorCall {

        /// <summary>
        /// Scene shaping chosen once per event from the "what" outcome; injuredId also becomes the
        /// planned "injured" answer.
        /// </summary>
        private struct SceneParameters {
            public string injuredId;
            public int amountOfInjured;
            public string[] onSiteBackgroundElementsIdToDeactivate;

            public SceneParameters(string injuredId, int amountOfInjured, string[] onSiteBackgroundElementsIdToDeactivate, int techAmount) {
                this.injuredId = injuredId;
                this.amountOfInjured = amountOfInjured;
                this.onSiteBackgroundElementsIdToDeactivate = onSiteBackgroundElementsIdToDeactivate;
            }
        }

        /// <summary>
        /// Read once per instance; the same id keys the started call, the location cluster entry
        /// and the CanSpawnCall check.
        /// </summary>
        private readonly string CALL_ID = Config.instance.devConfig.eventConfig.busEventConfig.callId;
        private SceneParameters sceneParameters;
        /// <summary>
        /// Set only by SetLocationForCall on the non-answering path; while it stays null,
        /// ChangeConversationScene works on the call window's current conversation scene instead.
        /// </summary>
        private CoroutineResponse<Incident> busIncident;
        private string randomWhere;

        /// <summary>
        /// Cleared by GetLocationOfIncident when there is no city area or usable road, so
        /// CheckPrerequisites then refuses the event.
        /// </summary>
        private bool canSpawnEvent = true;

        /// <summary>
        /// Order matters here: "what" is drawn from possibleOutcome, so FillPossibleOutcome must
        /// run first, and GetLocationOfIncident sets randomWhere before planedAnswered reads it.
        /// </summary>
        public BusEvent(string eventId, string callId) : base(eventId, callId) {
            FillPossibleOutcome();
            var randomWhat = possibleOutcome["what"].RandomElement();
            sceneParameters = GetSceneParameters(randomWhat);
            var location = GetLocationOfIncident();
            planedAnswered = new NiceDictionary<string, string>()
            {
                { "where", randomWhere },
                { "injured", sceneParameters.injuredId },
                { "what", randomWhat }
            };

            GameManager.instance.IncidentSpawner.locationCluster[CALL_ID] = location;
        }

        public override void StartEvent() {
            if (answerCalls) {
                EnqueueEvent(new StartCallEventAction(CALL_ID, planedAnswered, "1", Config.instance.devConfig.eventConfig.busEventConfig.delayBeforeCallStart, false, Config.instance.devConfig.eventConfig.busEventConfig.useCallScheduling));
                EnqueueEvent(new WaitForCallSceneEventAction(CALL_ID, ChangeConversationScene));
            } else {
                // Without answered calls there is no call to start, so this waits for
                // eventConversation to be assigned and then requests an incident location for it.
                EnqueueEvent(
                    new WaitUntilEventAction(
                        () => eventConversation != null,
                        () => {
                            EnqueueEvent(new SetLocationForCall(eventConversation, out busIncident, Config.instance.devConfig.eventConfig.busEventConfig.delayBeforeCallStart));
                            // The scene is changed only once busIncident has been assigned, so
                            // scenes of the new incident can be read.
                            EnqueueEvent(new WaitUntilEventAction(() => busIncident != null, ChangeConversationScene, true));
                        },
                        true
                    )
                );
            }
        }

        private void ChangeConversationScene() {
            // Only the first scene of the incident is adjusted.
            Scene workingScene = busIncident != null ? busIncident.responseObject.scenes[0] : GameManager.instance.incidentInfo.CallWindow.currentConversationScene;
            foreach (string element in sceneParameters.onSiteBackgroundElementsIdToDeactivate) {
                workingScene.IncidentScene.SetBackgroundElement(element, 0f);
            }
            // Injured items are taken in scene order, so the first amountOfInjured of them are
            // switched on; the scene needs at least that many injured items.
            var injuredObjs = workingScene.IncidentScene.onsiteItems.Where(p => p is IncidentInjured).ToList();
            for (var i = 0; i < sceneParameters.amountOfInjured; i++) {

                injuredObjs[i].isActive = true;
            }
            // Runs after all flags are set so the on-site objects reflect the new active states
            // together.
            workingScene.Onsite.UpdateIsActiveStateOfOnSiteObjs();
        }

        private SceneParameters GetSceneParameters(string randomWhat) {
            if(Config.instance.devConfig.eventConfig.busEventConfig.useSceneParametersFromConfig)
                return GetSceneParametersFromConfig(randomWhat);
            else
                switch (randomWhat) {
                    case "what_bus":
                        // Random.Range with ints excludes the maximum, so this yields 6 to 9
                        // injured.
                        return new SceneParameters("injured_small", UnityEngine.Random.Range(6, 10), new string[] { "Bus2", "Car", "Truck" }, 1);

                    case "what_busa":
                        return new SceneParameters("injured_small", UnityEngine.Random.Range(6, 10), new string[] { "Car", "Bus2", "Car2", "Truck" }, 2);

                    case "what_cars":
                        return new SceneParameters("injured_some", UnityEngine.Random.Range(2, 5), new string[] { "Bus", "Bus2", "Truck" }, 3);

                    case "what_2bus":
                        return new SceneParameters("injured_medium", UnityEngine.Random.Range(10, 15), new string[] { "Car", "Truck", "Car2" }, 4);

                    case "what_truck":
                        return new SceneParameters("injured_some", UnityEngine.Random.Range(2, 5), new string[] { "Car", "Car2", "Bus", "Bus2" }, 5);
                }

            // Reached only for an unknown "what"; the default struct has a null injured id and
            // zero injured.
            Debug.LogErrorFormat("No value: {0} in dictionary", randomWhat);
            return new SceneParameters();
        }

        private SceneParameters GetSceneParametersFromConfig(string randomWhat) {
            BusEventSceneParameters busEventSceneParameters;
                switch (randomWhat) {
                    case "what_bus":
                        busEventSceneParameters = Config.instance.devConfig.eventConfig.busEventConfig.SceneParametersOption_What_Bus;
                        break;
                    case "what_busa":
                        busEventSceneParameters = Config.instance.devConfig.eventConfig.busEventConfig.SceneParametersOption_What_Busa;
                        break;
                    case "what_cars":
                        busEventSceneParameters = Config.instance.devConfig.eventConfig.busEventConfig.SceneParametersOption_What_Cars;
                        break;
                    case "what_2bus":
                        busEventSceneParameters = Config.instance.devConfig.eventConfig.busEventConfig.SceneParametersOption_What_2Bus;
                        break;
                    case "what_truck":
                        busEventSceneParameters = Config.instance.devConfig.eventConfig.busEventConfig.SceneParametersOption_What_Truck;
                        break;
                    default:
                        Debug.LogErrorFormat("No value: {0} in dictionary", randomWhat);
                        // Unknown values fall back to the bus option after logging, so the event
                        // still gets usable parameters.
                        busEventSceneParameters = Config.instance.devConfig.eventConfig.busEventConfig.SceneParametersOption_What_Bus;
                        break;
                }

                // The integer Random.Range never returns maxAmountOfInjured itself; for example,
                // min 2 and max 5 give 2, 3 or 4 injured.
                return new SceneParameters(
                    busEventSceneParameters.injuredConversationId,
                       UnityEngine.Random.Range(busEventSceneParameters.minAmountOfInjured, busEventSceneParameters.maxAmountOfInjured), 
                       busEventSceneParameters.onSiteBackgroundElementsIdToDeactivate, 
                       busEventSceneParameters.techAmount);
        }

        private Location GetLocationOfIncident(){
            if(GameManager.instance.CityArea == null){
                canSpawnEvent = false;
                return null;
            }
            var chosenRoad = GameManager.instance.CityArea.GetPoiOfType(PoiType.ROAD);
            if(chosenRoad == null || chosenRoad.road == null){
                canSpawnEvent = false;
                return null;
            }

            // Road classes map as follows: below 20 is "w_highway", 20 to 29 is "w_major", and
            // above 29 is "w_minor". For example, class 25 gives "w_major" and class 12 gives
            // "w_highway".
            randomWhere = chosenRoad.road.roadClass <= 29 ? "w_major" : "w_minor";
            if (chosenRoad.road.roadClass < 20) randomWhere = "w_highway";
           
            // The chosen road POI itself serves as the incident location.
            return chosenRoad;
        }

        /// <summary>
        /// Lists the answers each question may take; the constructor draws only "what" from it,
        /// while "where" and "injured" come from the road and the scene parameters.
        /// </summary>
        public void FillPossibleOutcome() {
            possibleOutcome.Add("where", new List<string> { "w_highway", "w_major", "w_minor" });
            possibleOutcome.Add("injured", new List<string> { "injured_some", "injured_small", "injured_medium" });
            possibleOutcome.Add("what", new List<string> { "what_bus", "what_busa", "what_2bus", "what_cars", "what_truck" });
        }

        public override bool CheckPrerequisites() {
            // Refuses before the base checks when no road was found or the call cannot be spawned
            // now.
            if (!canSpawnEvent || !GameManager.instance.ScenarioConversations.CanSpawnCall(CALL_ID)) return false;
            return base.CheckPrerequisites();
        }

        /// <summary>
        /// The event always drives exactly one operator call.
        /// </summary>
        public override int GetCallCount(){
            return 1;
        }
    }
}
