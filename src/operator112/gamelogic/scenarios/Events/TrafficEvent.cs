/*
 * Builds a traffic-jam scenario. The constructor fills the option lists, fixes the first
 * conversation element, reads that element's on-site settings from config, and picks injured and
 * traffic answers, forcing no injured for lights and roadworks. It stores a road location under
 * CALL_ID and records the planned answers last. StartEvent either starts the call itself or
 * attaches to an existing conversation, and both routes end in ChangeConversationScene. That
 * method blocks the road, starts a congestion scaled by the traffic answer, and switches on
 * police, injured and tech-work on-site items using the values prepared in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    public class TrafficEvent : ScenarioEvent, IOperatorCall
    {
        /// <summary>
        /// Taken from config rather than from the constructor's callId. The spawner location, call
        /// start, scene wait and prerequisite check all use this value.
        /// </summary>
        private readonly string CALL_ID = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.callId;
        private readonly string randomFirstConversationElementId;
        /// <summary>
        /// Number of injured on-site items ChangeConversationScene switches on; it is 0 for lights
        /// and roadworks.
        /// </summary>
        private int amountOfInjured;
        /// <summary>
        /// Multiplier applied to the congestion size; it is 1 when the traffic answer is unknown.
        /// </summary>
        private float amountOfTraffic;
        /// <summary>
        /// Multiplies the first police work item's workAmount; it stays 0 if SetOnSiteParameter
        /// falls to its default case.
        /// </summary>
        private int policeWorkModifier;
        private string randomWhat;
        /// <summary>
        /// Ids of tech-work items to switch on; null for an unknown element id, in which case
        /// ChangeConversationScene skips the tech-work step.
        /// </summary>
        private string[] techWorkToActivate;
        /// <summary>
        /// Background elements set to 0 on the scene; null for an unknown element id, in which case
        /// that step is skipped.
        /// </summary>
        private string[] onSiteBackgroundElementsToDeactivate;

        private CoroutineResponse<Incident> trafficIncident;
        /// <summary>
        /// SetOnSiteParameter has a case for each of these six ids.
        /// </summary>
        private static readonly string[] firstConversationElementIds = {"1_lights", "1_crash", "1_collision", "1_sewers", "1_tram", "1_roadworks"};

        public TrafficEvent(string eventId, string callId) : base(eventId, callId)
        {
            // Must run first, because the next lines read the injured and traffic lists it adds to
            // possibleOutcome.
            FillPossibleOutcome();

            randomFirstConversationElementId = firstConversationElementIds.RandomElement();

            string randomInjured = possibleOutcome["injured"].RandomElement();
            string randomTraffic = possibleOutcome["traffic"].RandomElement();
            
            // Only the lights scenario is used for now
            randomFirstConversationElementId = "1_lights";

            // Sets policeWorkModifier, randomWhat, techWorkToActivate and the background list for
            // the chosen element; randomWhat may still be adjusted below.
            SetOnSiteParameter(randomFirstConversationElementId);

            // Lights and roadworks have no injured, so the count is 0 and the randomly picked
            // injured answer is overwritten with injured_none to match.
            if (randomFirstConversationElementId.Equals("1_roadworks") || randomFirstConversationElementId.Equals("1_lights"))
            {
                amountOfInjured = 0;
                randomInjured = "injured_none";
            }
            else
            {
                amountOfInjured = GetInjuredAmount(randomInjured);
            }
            
            amountOfTraffic = GetTrafficAmount(randomTraffic);

            // With 0 injured, a config value of whatmedpol is replaced by whatpol in the planned
            // answers.
            if (amountOfInjured == 0)
            {
                if(randomWhat == "whatmedpol") randomWhat = "whatpol";
            }

            // Any road POI from the city area becomes this call's location in the spawner, keyed
            // by CALL_ID.
            Location farthrestLocation = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetPoiOfType(PoiType.ROAD);
            MonoBehaviourSingleton<GameManager>.instance.IncidentSpawner.locationCluster[CALL_ID] = farthrestLocation;
            // Built last so it holds the adjusted injured and what values.
            planedAnswered = new NiceDictionary<string, string> {{"injured", randomInjured}, {"traffic", randomTraffic}, {"what", randomWhat}};
        }

        public override void StartEvent()
        {
            // This path leaves trafficIncident null, so ChangeConversationScene then takes the
            // scene from the call window instead.
            if (answerCalls)
            {
                EnqueueEvent(new StartCallEventAction(CALL_ID, planedAnswered, randomFirstConversationElementId, null, false, Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.useCallScheduling));
                EnqueueEvent(new WaitForCallSceneEventAction(CALL_ID, ChangeConversationScene));
            }
            else
            {
                // SetLocationForCall fills trafficIncident, and ChangeConversationScene waits for
                // it and then uses the incident's first scene.
                EnqueueEvent(new WaitUntilEventAction(() => eventConversation != null, () =>
                {
                    EnqueueEvent(new SetLocationForCall(eventConversation, out trafficIncident));
                    EnqueueEvent(new WaitUntilEventAction(() => trafficIncident != null, ChangeConversationScene));
                }));
            }
        }

        /// <summary>
        /// Random.Range with int bounds excludes the maximum; for example, min 1 and max 4 gives 1,
        /// 2 or 3. injured_none and unknown values give 0.
        /// </summary>
        private int GetInjuredAmount(string randomInjured)
        {
            switch (randomInjured)
            {
                case "injured_few":
                    return Random.Range(Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.InjuredConfig.injured_few.minAmount, Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.InjuredConfig.injured_few.maxAmount);
                case "injured_several":
                    return Random.Range(Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.InjuredConfig.injured_several.minAmount, Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.InjuredConfig.injured_several.maxAmount);
            }

            return 0;
        }

        /// <summary>
        /// Unknown values return 1, which leaves the congestion size unscaled.
        /// </summary>
        private float GetTrafficAmount(string randomTraffic)
        {
            switch (randomTraffic)
            {
                case "traffic_cross":
                    return Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.trafficAmount_traffic_cross;
                case "traffic_roadhuge":
                    return Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.trafficAmount_traffic_roadhuge;
                case "traffic_roadmedium":
                    return Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.trafficAmount_traffic_roadmedium;
            }

            return 1;
        }

        private void ChangeConversationScene()
        {
            // Uses the incident's first scene when SetLocationForCall produced an incident, and
            // otherwise the conversation scene currently open in the call window.
            Scene cs = trafficIncident != null ? trafficIncident.responseObject.scenes[0] : MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.currentConversationScene;

            cs.IncidentScene.roadBlock = 1;
            // Blocks the road, starts a congestion on the scene's road, then scales its size; for
            // example, a traffic factor of 1.5 turns size 10 into 15.
            cs.IncidentScene.jamTree = MonoBehaviourSingleton<GameManager>.instance.roadblockJamController.StartCongestion(cs.IncidentScene.Location.road, false, 1100);
            cs.IncidentScene.jamTree.size *= amountOfTraffic;

            List<IncidentOnsiteItem> onsitePolicies = cs.IncidentScene.onsiteItems.Where(p => p is IncidentPoliceWork).ToList();
            // Only the first police work item is switched on. Its workAmount is multiplied, so 10
            // with a modifier of 3 becomes 30, and a modifier of 0 makes it 0.
            if (onsitePolicies.Count > 0)
            {
                onsitePolicies[0].isActive = true;
                IncidentPoliceWork polWork = (IncidentPoliceWork) onsitePolicies[0];
                polWork.workAmount *= policeWorkModifier;
            }
            
            if (onSiteBackgroundElementsToDeactivate != null)
            {
                foreach (string backgroundElementId in onSiteBackgroundElementsToDeactivate)
                {
                    cs.IncidentScene.SetBackgroundElement(backgroundElementId, 0); 
                }
            }

            List<IncidentOnsiteItem> onsitesInjured = cs.IncidentScene.onsiteItems.Where(p => p is IncidentInjured).ToList();
            // Switches on the first amountOfInjured injured items in list order; the scene must
            // contain at least that many injured items.
            for (int i = 0; i < amountOfInjured; i++)
            {
                onsitesInjured[i].isActive = true;
            }

            if (techWorkToActivate != null)
            {
                List<IncidentOnsiteItem> onsiteTechWork = cs.IncidentScene.onsiteItems.Where(p => p is IncidentTechWork).ToList();

                // Switches on the tech-work items whose id appears in the configured list; listed
                // ids with no matching item have no effect.
                foreach (IncidentTechWork techWork in onsiteTechWork.Where(techWork => techWorkToActivate.Contains(techWork.id)))
                {
                    techWork.isActive = true;
                }
            }

            // Called after every isActive flag is set so that the on-site objects reflect the new
            // flags.
            cs.Onsite.UpdateIsActiveStateOfOnSiteObjs();
        }

        /// <summary>
        /// Copies the four on-site settings for the element id from config. An unknown id logs an
        /// error and sets only randomWhat to whatpol, leaving the modifier at 0 and both arrays
        /// null.
        /// </summary>
        private void SetOnSiteParameter(string randomFirstConversationElementId)
        {
            switch (randomFirstConversationElementId)
            {
                case "1_lights":
                    policeWorkModifier = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_lights.policeWorkAmount;
                    randomWhat = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_lights.randomWhat;
                    techWorkToActivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_lights.techWorkToActivate;
                    onSiteBackgroundElementsToDeactivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_lights.onSiteBackgroundElementsToDeactivate;
                    break;
                case "1_tram":
                    policeWorkModifier = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_tram.policeWorkAmount;
                    randomWhat = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_tram.randomWhat;
                    techWorkToActivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_tram.techWorkToActivate;
                    onSiteBackgroundElementsToDeactivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_tram.onSiteBackgroundElementsToDeactivate;
                    break;
                case "1_roadworks":
                    policeWorkModifier = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_roadworks.policeWorkAmount;
                    randomWhat = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_roadworks.randomWhat;
                    techWorkToActivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_roadworks.techWorkToActivate;
                    onSiteBackgroundElementsToDeactivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_roadworks.onSiteBackgroundElementsToDeactivate;
                    break;
                case "1_sewers":
                    policeWorkModifier = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_sewers.policeWorkAmount;
                    randomWhat = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_sewers.randomWhat;
                    techWorkToActivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_sewers.techWorkToActivate;
                    onSiteBackgroundElementsToDeactivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_sewers.onSiteBackgroundElementsToDeactivate;
                    break;
                case "1_crash":
                    policeWorkModifier = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_crash.policeWorkAmount;
                    randomWhat = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_crash.randomWhat;
                    techWorkToActivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_crash.techWorkToActivate;
                    onSiteBackgroundElementsToDeactivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_crash.onSiteBackgroundElementsToDeactivate;
                    break;
                case "1_collision":
                    policeWorkModifier = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_collision.policeWorkAmount;
                    randomWhat = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_collision.randomWhat;
                    techWorkToActivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_collision.techWorkToActivate;
                    onSiteBackgroundElementsToDeactivate = Singleton<Config>.instance.devConfig.eventConfig.trafficEventConfig.OnSiteConfig.onSite_collision.onSiteBackgroundElementsToDeactivate;
                    break;
                default:
                    Debug.LogErrorFormat("Value: {0} isn't handel", randomFirstConversationElementId);
                    randomWhat = "whatpol";
                    break;
            }
        }

        public void FillPossibleOutcome()
        {
            // Only injured and traffic are chosen at random; the what answer comes from the
            // on-site config instead.
            possibleOutcome.Add("injured", new List<string> {"injured_none", "injured_few", "injured_several"});
            possibleOutcome.Add("traffic", new List<string> {"traffic_cross", "traffic_roadhuge", "traffic_roadmedium"});
        }

        public override bool CheckPrerequisites()
        {
            // The only check added on top of the base prerequisites is whether CALL_ID can spawn.
            if (!MonoBehaviourSingleton<GameManager>.instance.ScenarioConversations.CanSpawnCall(CALL_ID)) return false;

            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            // The event drives exactly one call, CALL_ID.
            return 1;
        }
    }
}
