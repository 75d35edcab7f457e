/*
 * Builds a bomb-threat evacuation scenario from five answer keys (where, beh, find, size, time).
 * Each value comes from the given answers or is picked at random, and the picks decide the site
 * and which onsite items become active. The constructor picks the values and stores a starting
 * location in the spawner's location cluster under callId. StartEvent then queues actions that
 * either start the call itself or wait for a conversation and bind a location to it. Once the
 * call's scene exists, ChangeValueOfScene activates people, evacuation work, search, package and
 * bomb items according to the picks.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.scenarios.Events;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.scenarios
{
    public class EvacuationEvent : ScenarioEvent, IOperatorCall
    {
        /// <summary>
        /// Key under which the starting location is stored in the spawner's location cluster; the
        /// started call and the scene wait also use it.
        /// </summary>
        readonly string callId = Config.instance.devConfig.eventConfig.evacuationEventConfig.callId;
        /// <summary>
        /// Set only when the site is a hospital. It makes ActivateEvacuationTechWork mark every
        /// injured item as needing a hospital instead of activating evacuation work.
        /// </summary>
        bool injuredActive;
        
        readonly float delayBeforeStart = Config.instance.devConfig.eventConfig.evacuationEventConfig.delayBeforeStart;
        readonly bool useCallScheduling = Config.instance.devConfig.eventConfig.evacuationEventConfig.useCallScheduling;

        /// <summary>
        /// The evacuation amount is added on top of the evacuation item's own amount for
        /// beh_dontgiveash. The two bomb amounts are chosen between by the size pick.
        /// </summary>
        readonly int evacuationTechWorkAmount = Config.instance.devConfig.eventConfig.evacuationEventConfig.evacuationTechWorkAmount;
        readonly int bombTechWorkAmountProffesional = Config.instance.devConfig.eventConfig.evacuationEventConfig.bombTechWorkAmountProffesional;
        readonly int bombTechWorkAmountHomemade = Config.instance.devConfig.eventConfig.evacuationEventConfig.bombTechWorkAmountHomemade;
        
        private Location startingLocation;
        /// <summary>
        /// Picked answer values, also copied into planedAnswered; they decide the site, the items
        /// switched on and the bomb's work amount.
        /// </summary>
        private string randomWhere;
        private string randomBeh;
        private string randomFind;
        private string randomSize;
        private string randomTime;
        private Scene scene;
        private List<IncidentOnsiteItem> itemsOnSite;
        /// <summary>
        /// Hospital taken out of the city's POIs while it serves as the site; a non-null value also
        /// shows one was already taken.
        /// </summary>
        private IObjectOnMap hospital;
        /// <summary>
        /// Set when no site could be found, which makes CheckPrerequisites return false.
        /// </summary>
        private bool failedToStartEvent;
        /// <summary>
        /// True once InitParams has run, so StartEvent does not take the testing path a second
        /// time.
        /// </summary>
        private bool useCampaignOptions;

        /// <summary>
        /// Filled by SetLocationForCall on the path where calls are not answered; when set,
        /// ChangeValueOfScene takes the scene from it.
        /// </summary>
        private CoroutineResponse<Incident> evacuationIncident;

        public EvacuationEvent(string id, string callId, EventParam[] answers) : base(id, callId)
        {
            this.answers = answers;
            // The lists of possible values are filled before any value is picked.
            FillPossibleOutcome();

            randomWhere = ChooseFromAnswersOrRandom("where", answers);
            randomBeh = ChooseFromAnswersOrRandom("beh", answers);
            randomFind = ChooseFromAnswersOrRandom("find", answers);
            randomSize = ChooseFromAnswersOrRandom("size", answers);
            randomTime = ChooseFromAnswersOrRandom("time", answers);
            
            // Runs after randomWhere is picked, since the site depends on it.
            FindPositions();

            // Records the picks under the answer keys; StartCallEventAction receives this when
            // calls are answered.
            this.planedAnswered = new NiceDictionary<string, string>
            {
                {"where", randomWhere}, 
                {"beh", randomBeh}, 
                {"find", randomFind}, 
                {"size", randomSize}, 
                {"time", randomTime}
            };
        }

        public override void FindPositions()
        {
            // A null location, for example a hospital site with no district holding more than one
            // hospital, marks the event as failed, and nothing is stored in the cluster.
            startingLocation = FindStartingLocation(randomWhere);

            if (startingLocation == null)
            {
                failedToStartEvent = true;
                return;
            }

            GameManager.instance.IncidentSpawner.locationCluster[callId] = startingLocation;
        }

        public override void StartEvent()
        {
            // Testing path: before campaign options are applied, InitParams runs with one fixed
            // parameter. It sets useCampaignOptions and calls StartEvent again, which then skips
            // this branch and takes the normal path below.
            if (!useCampaignOptions && Config.instance.devConfig.eventConfig.evacuationEventConfig.EvacuationCampaingEventConfig
                        .isTestingEnable)
            {
                InitParams(new []
                {
                    new EventParam
                    {
                        x = 146346,
                        y = 86340
                    }
                });
                return;
            }
            
            // The call starts after delayBeforeStart of gameplay time. The scene is set up once
            // the call's scene exists.
            if (answerCalls)
            {
                EnqueueEvent(new StartCallEventAction(callId, planedAnswered, "1",
                    Utils.WaitByGameplayTime(delayBeforeStart), false, useCallScheduling));
                EnqueueEvent(new WaitForCallSceneEventAction(callId, ChangeValueOfScene, false));
                // The event ends, and puts its hospital back, once the call's scene is over.
                EnqueueEvent(new StopScenarioEvent(this, new WaitWhile(() => !scene.Ended)));
            }
            else
            {
                // Otherwise the event waits for a conversation and binds a location to it. The
                // scene is set up only after the incident response has arrived.
                EnqueueEvent(new WaitUntilEventAction(() => eventConversation != null,
                    () =>
                    {
                        EnqueueEvent(new SetLocationForCall(eventConversation, out evacuationIncident));
                        EnqueueEvent(new WaitUntilEventAction(() => evacuationIncident != null,
                            ChangeValueOfScene, true));
                        EnqueueEvent(new StopScenarioEvent(this, new WaitWhile(() => !scene.Ended)));
                    }, true));
            }
        }

        public override ScenarioEvent InitParams(EventParam[] customParams)
        {
            // Clears the failure flag so CheckPrerequisites can pass, and marks campaign mode so
            // StartEvent does not re-enter the testing path.
            failedToStartEvent = false;
            useCampaignOptions = true;

            // Missing answers fall back to fixed values instead of random ones. For example, no
            // "where" answer gives w_internat, which FindStartingLocation maps to a generic
            // building.
            randomWhere = ChooseFromAnswersOrPredefined("where", answers, "w_internat");
            randomBeh = ChooseFromAnswersOrPredefined("beh", answers, "beh_calm");
            randomFind = ChooseFromAnswersOrPredefined("find", answers, "find_no_anon");
            randomSize = ChooseFromAnswersOrPredefined("size", answers, "size_dontknow");
            randomTime = ChooseFromAnswersOrPredefined("time", answers, "time_dontknow");
            
            this.planedAnswered = new NiceDictionary<string, string>
            {
                {"where", randomWhere}, 
                {"beh", randomBeh}, 
                {"find", randomFind}, 
                {"size", randomSize}, 
                {"time", randomTime}
            };

            // Each param's x and y become a grid position. The first fire cell found in their
            // range is the incident position, so customParams needs at least one entry whose range
            // holds a fire cell.
            var customVectorParams = customParams.Select(p => new Vector2Int((int)p.x, (int)p.y)).ToArray();
            var incidentPosition = GridLocationProvider.FireCellsInMapRange(customVectorParams).ToArray()[0];
            startingLocation = GridLocationProvider.GetLocationBaseOnPosition(incidentPosition, GameManager.instance.GridsParent.FireGrid.CellSize);
            
            GameManager.instance.IncidentSpawner.locationCluster[callId] = startingLocation;

            // StartEvent runs before the base class handles the params.
            StartEvent();

            return base.InitParams(customParams);
        }

        protected override void OnStopScenario()
        {
            // Gives back the hospital removed in FindStartingLocation so it is an ordinary POI
            // again.
            if (hospital != null)
            {
                GameManager.instance.CityArea.AddPoi(hospital, PoiType.HOSPITAL);
            }
        }

        private void ChangeValueOfScene()
        {
            // The scene comes from the incident when SetLocationForCall bound one. Otherwise it
            // comes from the conversation currently open in the call window.
            scene = evacuationIncident != null ? evacuationIncident.responseObject.scenes[0] : GameManager.instance.incidentInfo.CallWindow.currentConversationScene;
            itemsOnSite = scene.IncidentScene.onsiteItems;

            // Items are switched on first; the active state of the onsite objects is then
            // refreshed once.
            ActivateItemsOnSite();
            ActivateSearchAndBomb(scene.Onsite);

            scene.Onsite.UpdateIsActiveStateOfOnSiteObjs();
        }

        private void ActivateSearchAndBomb(com.drarezo.operator112.gamelogic.onsite.OnsiteScene onsiteScene)
        {
            // The scene must hold an item with id "bomb" and a search work item, since First finds
            // none otherwise.
            var bomb = (IncidentDefuseBombWork) itemsOnSite.First(p => p.id.Equals("bomb"));
            var search = itemsOnSite.First(i => i is IncidentSearchWork) as IncidentSearchWork;
            switch (randomFind)
            {
                // Search runs, then the bomb is turned on or stays off with a 50/50 chance.
                case "find_no_anon":
                {
                    search.isActive = true;
                    MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(
                        ActivateBombAfterOnSiteItemDone(onsiteScene, search,
                            bomb, Random.Range(0, 2) > 0));
                    break;
                }
                // Search runs and the bomb always appears once it is done.
                case "find_no_sure":
                    search.isActive = true;
                    MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(
                        ActivateBombAfterOnSiteItemDone(onsiteScene, search, bomb, true));
                    break;
                // A package item must be worked first; after it is done the bomb appears with a
                // 50/50 chance.
                case "find_package":
                {
                    var package = (IncidentDefuseBombWork) itemsOnSite.First(p => p.id.Equals("package"));
                    package.isActive = true;
                    MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(
                        ActivateBombAfterOnSiteItemDone(onsiteScene, package, 
                            bomb, Random.Range(0, 2) > 0));
                    break;
                }
                // The bomb is active at once, with no work before it.
                case "find_bomb":
                    bomb.isActive = true;
                    break;
                default:
                    Debug.LogErrorFormat("No value: {0} found in dictionary", randomFind);
                    break;
            }
            switch (randomSize)
            {
                // An unknown size picks either amount with equal chance, as the integer
                // Random.Range(0, 2) returns 0 or 1.
                case "size_dontknow":
                    bomb.workAmount = Random.Range(0, 2) > 0
                        ? bombTechWorkAmountProffesional
                        : bombTechWorkAmountHomemade;
                    break;
                case "size_homemade":
                    bomb.workAmount = bombTechWorkAmountHomemade;
                    break;
                case "size_proffesional":
                    bomb.workAmount = bombTechWorkAmountProffesional;
                    break;
                default:
                    Debug.LogErrorFormat("No value: {0} found in dictionary", randomSize);
                    break;
            }
        }

        /// <summary>
        /// Waits until the preceding work is done, then turns the bomb on if isActive is true; it
        /// is never turned off here.
        /// </summary>
        private IEnumerator ActivateBombAfterOnSiteItemDone(com.drarezo.operator112.gamelogic.onsite.OnsiteScene onsiteScene, 
            IncidentOnsiteItem techWork, IncidentDefuseBombWork bombWork, bool isActive)
        {
            yield return new WaitUntil(() => techWork.done);

            if (isActive)
            {
                bombWork.isActive = true;
                onsiteScene.UpdateIsActiveStateOfOnSiteObjs();
            }
        }

        private void ActivateItemsOnSite()
        {
            // beh_nothing activates evacuation work at its own amount, and beh_dontgiveash adds
            // evacuationTechWorkAmount to it. Panic and calm activate suspects and injured; any
            // other value activates nothing here.
            switch (randomBeh)
            {
                case "beh_nothing":
                    ActivateEvacuationTechWork(0);
                    break;
                case "beh_dontgiveash":
                    ActivateEvacuationTechWork(evacuationTechWorkAmount);
                    break;
                case "beh_panic":
                case "beh_calm":
                    ActivatePersonsOnSite();
                    ActivateInjured(false);
                    break;
            }
        }

        private void ActivateEvacuationTechWork(int amountOfTechWorkToIncrease)
        {
            // At a hospital site the injured are activated and all need a hospital, and evacuation
            // work stays off.
            if (injuredActive)
            {
                ActivateInjured(true);
            }
            else
            {
                // Needs an item with id "evacuation"; its workAmount grows by the given amount,
                // which is 0 for beh_nothing.
                var evacuationTechWork = (IncidentPoliceWork) itemsOnSite.First(p => p.id.Equals("evacuation"));
                evacuationTechWork.isActive = true;
                evacuationTechWork.workAmount += amountOfTechWorkToIncrease;
            }
        }

        private void ActivatePersonsOnSite()
        {
            // Every IncidentSuspect item in the scene is activated.
            var suspects = itemsOnSite.Where(i => i is IncidentSuspect).ToList();
            foreach (var suspect in suspects)
            {
                suspect.isActive = true;
            }
        }

        private Location FindStartingLocation(string randomWhere)
        {
            switch (randomWhere)
            {
                case "w_hospital":
                    injuredActive = true;
                    // The event's start looks again after the constructor did: the hospital taken
                    // then stays the site, rather than a second one being taken.
                    if (hospital != null)
                    {
                        return startingLocation;
                    }
                    // Only a district with more than one hospital is used, so that district keeps
                    // at least one. The first such district gives the site, and its hospital stays
                    // out of the city's POIs until the event stops.
                    if (GameManager.instance.CityArea.Districts.Count(d => d.POI.TypeToArrayMap[PoiType.HOSPITAL].Length > 1) >= 1)
                    {
                        var district = GameManager.instance.CityArea.Districts.First(d =>d.POI.TypeToArrayMap[PoiType.HOSPITAL].Length > 1);
                        
                        var poiLocation = district.GetPoiOfType(PoiType.HOSPITAL);
                        hospital = GameManager.instance.CityArea.DeletePoi(PoiType.HOSPITAL, poiLocation.position);
                        
                        return poiLocation;
                    }

                    return null;
                // Other sites take a POI of the matching type. City hall, bank, internat and
                // unknown values all use a generic building.
                case "w_school":
                    return GameManager.instance.CityArea.GetPoiOfType(PoiType.SCHOOL);
                case "w_cityhall":
                case "w_bank":
                    return GameManager.instance.CityArea.GetPoiOfType(PoiType.BUILDING);
                case "w_internat":
                    return GameManager.instance.CityArea.GetPoiOfType(PoiType.BUILDING);
                default:
                    Debug.LogErrorFormat("No value: {0} in dictionary", randomWhere);
                    return GameManager.instance.CityArea.GetPoiOfType(PoiType.BUILDING);
            }
        }

        private void ActivateInjured(bool needHospitalize)
        {
            // Each injured item is activated. Without needHospitalize, each has its own 50/50
            // chance of needing a hospital.
            var injured = itemsOnSite.Where(i => i is IncidentInjured).ToList();
            foreach (var item in injured)
            {
                var injuredItem = item as IncidentInjured;
                item.isActive = true;
                if (needHospitalize)
                {
                    injuredItem.needsHospital = true;
                }
                else
                {
                    injuredItem.needsHospital = Random.Range(0, 2) > 0;
                }
            }
        }
        
        public void FillPossibleOutcome()
        {
            // One value list per answer key; the keys match those read in the constructor and
            // stored in planedAnswered.
            possibleOutcome.Add("where", new List<string>
            {
                "w_hospital",
                "w_school",
                "w_cityhall",
                "w_bank"
            });

            possibleOutcome.Add("beh", new List<string>
            {
                "beh_nothing",
                "beh_dontgiveash",
                "beh_evacuate",
                "beh_panic",
                "beh_calm"
            });
        
            possibleOutcome.Add("find", new List<string>
            {
                "find_no_anon",
                "find_no_sure",
                "find_package",
                "find_bomb"
            });

            possibleOutcome.Add("size", new List<string>
            {
                "size_dontknow",
                "size_homemade",
                "size_proffesional"
            });

            possibleOutcome.Add("time", new List<string>
            {
                "time_dontknow"
            });
        }
        
        /// <summary>
        /// A failed site search blocks the event; otherwise the base rules decide.
        /// </summary>
        public override bool CheckPrerequisites()
        {
            return failedToStartEvent ? false : base.CheckPrerequisites();
        }

        /// <summary>
        /// The event produces one call.
        /// </summary>
        public override int GetCallCount()
        {
            return 1;
        }
    }
}
