/*
 * Sets up a zombie-zone scenario event: a call or conversation anchors the event at a road point,
 * then a ring of secondary incidents is spawned around that point, and each one becomes a horde
 * scene linked back to the event. The constructor and InitParams fill planedAnswered with a
 * "howmany" choice and a "citizens" choice. SetVariablesBasedOnAnswers maps those choices to
 * presets that set the ring size, the horde per scene and the reputation outcome. StartEvent
 * queues event actions rather than acting at once, so spawning, waiting and scene linking run in
 * queue order. The event's location is shared with the incident spawner through locationCluster
 * under CALL_ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using com.drarezo.utilities.extensions;
using UnityEngine;
using Assets.Scripts.General;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.ZombieEvents
{
    [System.Serializable]
    public class EventZone : ScenarioEvent
    {
        /// <summary>
        /// World point the event is anchored to, set from a road POI in the constructor or from the
        /// "location" parameter. It is read with .Value as the ring centre when spawning, so it
        /// must hold a value by then.
        /// </summary>
        private Nullable<Vector3> position;
        [NonSerialized]
        public Scene main;

        /// <summary>
        /// Horde scenes registered by CreateSpawner, one per spawned secondary incident;
        /// GetApproxCountScenes sums over them.
        /// </summary>
        public List<Scene> listSceneDefBarque = new List<Scene>();

        /// <summary>
        /// Starts from the config call id, but the constructor overwrites it with its callId
        /// argument. It is the key for this event's location in locationCluster and the call
        /// started in StartEvent.
        /// </summary>
        private string CALL_ID = Config.instance.devConfig.eventConfig.eventZoneEventConfig.callId;

        private readonly string secondaryIncidentId = Config.instance.devConfig.eventConfig.eventZoneEventConfig.secondaryIncidentId;

        /// <summary>
        /// maxDistance is the base ring radius, randomMaxDistance the extra random radius drawn per
        /// point, and minIncydentDistance the spacing wanted between ring points.
        /// </summary>
        private readonly float maxDistance = Config.instance.devConfig.eventConfig.eventZoneEventConfig.maxDistance;

        private readonly float minIncydentDistance = Config.instance.devConfig.eventConfig.eventZoneEventConfig.minIncydentDistance;

        private readonly float randomMaxDistance = Config.instance.devConfig.eventConfig.eventZoneEventConfig.randomMaxDistance;

        private static readonly EventZoneConfig config = Config.instance.devConfig.eventConfig.eventZoneEventConfig;

        private HordeDot hordeDot;

        /// <summary>
        /// Both presets hold the 50 entries until SetVariablesBasedOnAnswers resolves the chosen
        /// answers. howManyIncidents sets the ring size and howManyInfected the horde per scene,
        /// while the citizen preset supplies the reputation on success and on ignore.
        /// </summary>
        private IncidentEventZoneDef incidentEventZoneDef = Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_50;
        private CitizenEventZoneDef citizenEventZoneDef = Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_50;

        /// <summary>
        /// Stays NONE unless the "PoiType" parameter is given; only then does OnFailIncydentEndGame
        /// end the duty.
        /// </summary>
        private PoiType poiTypeCheckOnEndEvent = PoiType.NONE;

        /// <summary>
        /// Replaced through the out parameter of SetLocationForCall, and read by
        /// ChangeConversationScene for the incident's first scene.
        /// </summary>
        private CoroutineResponse<Incident> callIncident = new CoroutineResponse<Incident>();

        /// <summary>
        /// The location chosen here goes into locationCluster and position, and InitParams may
        /// later replace both with the "location" parameter. planedAnswered is only created when it
        /// is null, so answers already present are kept and the random choices are dropped.
        /// </summary>
        public EventZone(string eventId, EventParam[] answers, string callId) : base(eventId, callId)
        {
            Debug.Log("1EventZone Constructor");
            this.CALL_ID = callId;
            this.answers = answers;
            FillPossibleOutcome();
            string howMany = ChooseFromAnswersOrRandom("howmany", answers);
            string citizens = ChooseFromAnswersOrRandom("citizens", answers);
            var locationOfIncident = GetLocationOfIncident();
            Debug.Log("change locationCluster CALL_ID = " + CALL_ID);
            if (locationOfIncident != null) Debug.Log("change locationCluster locationOfIncident = " + locationOfIncident.position);
            GameManager.instance.IncidentSpawner.locationCluster[CALL_ID] = locationOfIncident;
            position = locationOfIncident.position;
            Debug.Log("2EventZone Constructor position=" + position);
            if (planedAnswered == null)
            {
                planedAnswered = new NiceDictionary<string, string>();
                planedAnswered.Add("howmany", howMany);
                planedAnswered.Add("citizens", citizens);
            }
           Debug.Log("3EventZone Constructor");
        }

        /// <summary>
        /// Unknown keys fall back to the 50 preset, so each key in FillPossibleOutcome needs a
        /// case here to scale.
        /// </summary>
        public static IncidentEventZoneDef GetDefaultConfig(string howMany)
        {
            switch (howMany)
            {
                case "howmany_50": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_50;
                case "howmany_100": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_100;
                case "howmany_300": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_300;
                case "howmany_500": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_500;
                case "howmany_1000": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_1000;
                case "howmany_5000": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_5000;
                case "howmany_tomany": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_tomany;
                default: return Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_50;
            }
        }
        /// <summary>
        /// Returns the smallest preset whose total infected (howManyInfected times
        /// howManyIncidents) is above howMany, checking from 50 upward. For example, if howmany_50
        /// gives 10 infected over 5 incidents, 50 in total, then a count of 40 gives "howmany_50"
        /// while a count of 50 moves on to howmany_100. A count that no preset exceeds gives
        /// "howmany_tomany".
        /// </summary>
        public static string GetDefaultConfigFromInt(int howMany)
        {
            if (Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_50.howManyInfected * Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_50.howManyIncidents > howMany) return "howmany_50";
            if (Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_100.howManyInfected * Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_100.howManyIncidents > howMany) return "howmany_100";
            if (Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_300.howManyInfected * Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_300.howManyIncidents > howMany) return "howmany_300";
            if (Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_500.howManyInfected * Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_500.howManyIncidents > howMany) return "howmany_500";
            if (Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_1000.howManyInfected * Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_1000.howManyIncidents > howMany) return "howmany_1000";
            if (Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_5000.howManyInfected * Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_5000.howManyIncidents > howMany) return "howmany_5000";
            if (Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_tomany.howManyInfected * Config.instance.devConfig.eventConfig.eventZoneEventConfig.howmany_tomany.howManyIncidents > howMany) return "howmany_tomany";
            return "howmany_tomany";
        }
        /// <summary>
        /// Any value not listed, null included, falls back to citizens_50, whose reputation values
        /// ChangeConversationScene then applies.
        /// </summary>
        public CitizenEventZoneDef GetDefaultCitizenConfig(string citizens)
        {
            switch (citizens)
            {
                case "citizens_50": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_50;
                case "citizens_100": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_100;
                case "citizens_200": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_200;
                case "citizens_300": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_300;
                case "citizens_500": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_500;
                case "citizens_1000": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_1000;
                case "citizens_2000": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_2000;
                case "citizens_5000": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_5000;
                case "citizens_10000": return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_10000;
                default: return Config.instance.devConfig.eventConfig.eventZoneEventConfig.citizens_50;
            }
        }

        /// <summary>
        /// Picks a road POI from the city area with no position constraint; the overload below
        /// takes the road POI nearest a given ground point instead.
        /// </summary>
        private Location GetLocationOfIncident()
        {
            Debug.Log("GetLocationOfIncident");
            var locationOfIncident = GameManager.instance.CityArea.GetPoiOfType(PoiType.ROAD);
            if (locationOfIncident != null) Debug.Log("GetLocationOfIncident location.position=" + locationOfIncident.position);
            return locationOfIncident;
        }
        private Location GetLocationOfIncident(float x, float z)
        {
            Debug.Log("GetLocationOfIncident float");
            var locationOfIncident = GameManager.instance.CityArea.GetClosestPoiOfTypeByDistance(PoiType.ROAD, new Vector3(x, 0, z));
            if (locationOfIncident != null) Debug.Log("GetLocationOfIncident float location.position=" + locationOfIncident.position);
            return locationOfIncident;
        }
        /// <summary>
        /// Only queues actions. With answerCalls set, the call starts after the configured delay
        /// without blocking the queue, the scene hook runs once the call scene exists, and the ring
        /// spawning is queued behind them. Otherwise it waits for eventConversation, sets the call
        /// location into callIncident, waits for that, and then queues AfterCallActions and the
        /// ring spawning.
        /// </summary>
        public override void StartEvent()
        {
            Debug.Log("1EventZone StartEvent");
            MyInitParameter();
            GameObject follow;
            // For this event id the camera follows a new object placed at this call's stored
            // location, with 5 passed as the follow value.
            if (eventId == "event_zone_LastStation")
            {
                follow = new GameObject();
                follow.transform.position = GameManager.instance.IncidentSpawner.locationCluster[CALL_ID].position;
                CameraManager.instance.GameCamera.Follow(follow.transform, 5f);
            }
            if (answerCalls)
            {
                Debug.Log("2EventZone StartEvent");
                var callSchedulingEnabled = Config.instance.devConfig.eventConfig.eventZoneEventConfig.useCallScheduling;
                EnqueueEvent(new StartCallEventAction(CALL_ID, planedAnswered, firstConversationElementId: "1", delayBeforeExecution: Config.instance.devConfig.eventConfig.eventZoneEventConfig.delayBeforeCallStart, waitForEnd: false, useScheduling: callSchedulingEnabled));
                EnqueueEvent(new WaitForCallSceneEventAction(CALL_ID, ChangeConversationScene, false, null, true));
                CreateEnqueueEventSpawningScene();
            }
            else
            {
                Debug.Log("3EventZone StartEvent");
                // The nested lambdas defer each step: SetLocationForCall and the second wait are
                // queued only once eventConversation exists, and the spawning only once
                // callIncident is set.
                EnqueueEvent(new WaitUntilEventAction(() => eventConversation != null, () =>
                {
                    EnqueueEvents(
                        new SetLocationForCall(eventConversation, out callIncident),
                        new WaitUntilEventAction(() => callIncident != null, () =>
                        {
                            EnqueueEvents(AfterCallActions(null).ToArray());
                            CreateEnqueueEventSpawningScene();
                        }));
                }));
            }
        }

        /// <summary>
        /// Builds three candidate rings of howManyIncidents road points around position and keeps
        /// the one whose average point lies nearest position. It then queues one secondary incident
        /// per point. For example, with maxDistance 100 and randomMaxDistance 50, each point aims
        /// 100 to 150 units out in a random direction and is then snapped to the nearest road POI,
        /// so a snapped point can fall outside that band.
        /// </summary>
        private void CreateEnqueueEventSpawningScene()
        {
            Debug.Log("1 CreateEnqueueEventSpawningScene");
            var vectors = new Vector3[incidentEventZoneDef.howManyIncidents];
            var furstest = float.MaxValue;
            for (int j = 0; j < 3; j++)
            {
                // Prepare multiple circles, then get the one with center closest to original event spawn
                Vector3[] circle = new Vector3[incidentEventZoneDef.howManyIncidents];

                Vector3 center = Vector3.zero;
                for (int i = 0; i < vectors.Length; i++)
                {
                    // The radius is drawn per point, so the points of one ring can sit at
                    // different distances.
                    var distance = maxDistance + UnityEngine.Random.Range(0, randomMaxDistance);
                    Location location = null;
                    var rPosition = position.Value;
                    Debug.Log("2 CreateEnqueueEventSpawningScene rPosition=" + rPosition);
                    // Up to 10 random directions are tried. If none clears minIncydentDistance to
                    // the earlier points, the last snapped position is kept anyway, and when no
                    // road POI is found rPosition keeps its previous value, starting at position.
                    for (int j2 = 0; j2 < 10; j2++)
                    {
                        var rCircle = UnityEngine.Random.insideUnitCircle;
                        // Normalising discards the length from insideUnitCircle so only the
                        // direction is random; the 2D y becomes world z below.
                        var rNormalized = rCircle.normalized;
                        var rDistanced = rNormalized * distance;
                        location = GameManager.instance.CityArea.GetClosestPoiOfTypeByDistance(PoiType.ROAD, new Vector3(position.Value.x + rDistanced.x, 0, position.Value.z + rDistanced.y));
                        if (location != null) rPosition = location.position;

                        var correctPosition = true;
                        for (int l = i; l >= 0; l--)
                        {
                            var distanceBetweenPoints = Vector3.Distance(circle[l], rPosition);
                            if (distanceBetweenPoints < minIncydentDistance)
                            {
                                correctPosition = false;
                                break;
                            }
                        }
                        if (correctPosition)
                            break;
                    }

                    circle[i] = rPosition;
                    center += circle[i];
                }
                // The ring whose average sits nearest the event position is kept, which favours
                // rings spread evenly around it.
                center /= vectors.Length;

                var centerDistance = Vector3.Distance(center, position.Value);
                if (centerDistance < furstest)
                {
                    furstest = centerDistance;
                    vectors = circle;
                }
            }

            // Enqueue call with spawning in circle
            for (int i = 0; i < incidentEventZoneDef.howManyIncidents; i++)
            {
                // Each iteration declares its own response, so every queued lambda captures the
                // incident for its own point.
                CoroutineResponse<Incident> eventZoneDefIncident;
                var vector = vectors[i];
                // Spawns secondaryIncidentId at the ring point, waits for the incident object,
                // pauses one second, and then turns the incident's first scene into a horde
                // spawner.
                EnqueueEvent(new SpawnSingleIncidentEventAction(secondaryIncidentId, out eventZoneDefIncident, null, vector));
                EnqueueEvent(new
                WaitForResponseObjectEventAction<Incident>(ref eventZoneDefIncident));
                EnqueueEvent(new WaitForSecondEventAction(1f));
                EnqueueEvent(new RunFunctionEventAction(() =>
                {
                    CreateSpawner(eventZoneDefIncident);
                }));
            }
        }

        /// <summary>
        /// Runs lazily: the logs run only when the consumer enumerates past the wait, and the
        /// ChangeConversationScene call is queued to run after the wait.
        /// </summary>
        private IEnumerable<IEventAction> AfterCallActions(IEventAction callAction)
        {
            Debug.Log("1AfterCallActions");
            // A null callAction is skipped, so StartEvent's call yields only the wait on
            // callIncident and the scene hook.
            if (callAction != null) yield return callAction;
            Debug.Log("2AfterCallActions");
            yield return new WaitForResponseObjectEventAction<Incident>(ref callIncident);
            Debug.Log("3AfterCallActions");
            yield return new RunFunctionEventAction(() => ChangeConversationScene());
            Debug.Log("4AfterCallActions");
        }

        /// <summary>
        /// Returns total number of zombies assigned to scenes - hopefully as soon as the scene is checked
        /// </summary>
        public int GetApproxCountScenes()
        {
            var approxCount = 0;
            foreach (var scene in listSceneDefBarque)
            {
                // Null scenes and scenes without onsite data add nothing.
                if (scene != null && scene.Onsite != null)
                    approxCount += scene.Onsite.GetApproxCount();
            }
            return approxCount;
        }

        /// <summary>
        /// Uses the first scene of the spawned incident, so the incident must have at least one
        /// scene. The horde size and fight scene come from the howmany preset and are set before
        /// the spawner is created. The scene is then linked back to this event and recorded so that
        /// GetApproxCountScenes counts it.
        /// </summary>
        private void CreateSpawner(CoroutineResponse<Incident> coroutineResponse)
        {

            var scene = coroutineResponse.responseObject.scenes[0];
            scene.IncidentScene.howManyZombiInHord = incidentEventZoneDef.howManyInfected;
            // A negative horde size from the preset is only logged; the value is still used.
            if (scene.IncidentScene.howManyZombiInHord < 0)
            {
                Debug.LogError("scene.IncidentScene.howManyZombiInHord");
            }
            scene.IncidentScene.hordeFightScene = incidentEventZoneDef.hordeFightScene;
            scene.Onsite.CreateIncidentZombieSpawnerOnScene();
            scene.SetRelatatToSceneScenarioEvent(this);
            listSceneDefBarque.Add(scene);
        }
        /// <summary>
        /// Picks the scene that stands for the call and makes it main. That is the call window's
        /// current conversation scene when no incident came back, and the incident's first scene
        /// otherwise. It links main to this event, applies the citizens preset's reputation values,
        /// runs the horde hint check on main's onsite data, and removes the horde dot marker given
        /// through ObjectForEvent, if there is one.
        /// </summary>
        private void ChangeConversationScene()
        {
            Scene newScene = null;
            if (callIncident.responseObject == null)
            {
                newScene = GameManager.instance.incidentInfo.CallWindow.currentConversationScene;
            }
            else if (callIncident.responseObject != null && callIncident.responseObject.scenes != null && callIncident.responseObject.scenes.Count > 0)
            {
                newScene = callIncident.responseObject.scenes[0];
            }
            main = newScene;
            main.SetRelatatToSceneScenarioEvent2(this);
            main.IncidentScene.opinionOnIgnore = citizenEventZoneDef.reputationFail;
            main.IncidentScene.opinionOnSuccess = citizenEventZoneDef.reputationSucess;
            main.IncidentScene.sceneHints.CheckHorde(main.Onsite);

            if (hordeDot != null)
            {
                hordeDot.DeleteHordeDotForEvent();
            }
        }

        /// <summary>
        /// Applies each known parameter by name and ignores any others. It then resolves the
        /// presets from planedAnswered and calls StartEvent, so the howmany preset sizes the ring
        /// before StartEvent queues the spawning.
        /// </summary>
        public override ScenarioEvent InitParams(EventParam[] customParams)
        {
            if (customParams != null)
            {
                foreach (var item in customParams)
                {
                    switch (item.name)
                    {
                        case "location":
                            {
                                // The parameter's x and y are read as world x and z. The nearest
                                // road POI replaces the stored location, and when no POI is found
                                // the constructor's location stays in place.
                                var locationOfIncident = GetLocationOfIncident(item.x, item.y);
                                if (locationOfIncident != null)
                                {
                                    Debug.Log("change locationCluster CALL_ID = " + CALL_ID);
                                    if (locationOfIncident != null) Debug.Log("change locationCluster locationOfIncident = " + locationOfIncident.position);
                                    GameManager.instance.IncidentSpawner.locationCluster[CALL_ID] = locationOfIncident;
                                    position = locationOfIncident.position;
                                    Debug.Log("InitParams position=" + position);
                                }
                                else Debug.LogError("pls write corect x y");
                            }
                            break;
                        case "howmany":
                            // Writes straight into planedAnswered, so a value not in
                            // possibleOutcome reaches GetDefaultConfig and falls back to the 50
                            // preset.
                            planedAnswered["howmany"] = item.value;
                            break;
                        case "citizens":
                            planedAnswered["citizens"] = item.value;
                            break;
                        case "PoiType":
                            poiTypeCheckOnEndEvent = HordeDot.StringToPoiType(item.value);
                            break;
                        case "ObjectForEvent":
                            // Only a HordeDot is stored; ChangeConversationScene removes it as the
                            // event's map marker.
                            if (item.objectForEvent is HordeDot)
                                hordeDot = item.objectForEvent as HordeDot;
                            else Debug.LogError("item.objectForEvent is not HordeDot");
                            break;
                    }

                }

            }

            MyInitParameter();
            SetVariablesBasedOnAnswers();
            StartEvent();

            return base.InitParams(customParams);
        }
        /// <summary>
        /// Does nothing unless a PoiType was given, or when the duty is already being ended from
        /// code. Otherwise it plays "cutscene_last" and, when that ends, force-finishes the duty
        /// with IGNORE_ALL and the failure key that CityArea gives for that POI type.
        /// </summary>
        public void OnFailIncydentEndGame()
        {
            if (poiTypeCheckOnEndEvent != PoiType.NONE)
            {
                if (GameManager.instance.EndDutyFromCode) return;
                Action onEnd = () => GameManager.instance.ForceFinishDuty(ForceFinishType.IGNORE_ALL, true, CityArea.GetRavagedPoisKey(poiTypeCheckOnEndEvent));
                com.drarezo.operator112.animation.Cutscenes.RunCutscene("cutscene_last", onEnd);
            }
        }

        /// <summary>
        /// Hospital and fire station get their own failure keys; any other type, NONE included,
        /// gets the police key.
        /// </summary>
        public string GetRavagedPoisKey(PoiType poiType)
        {
            switch (poiType)
            {
                case PoiType.HOSPITAL:
                    return "dutyFailed_station_medic";
                case PoiType.FIRE_STATION:
                    return "dutyFailed_station_fire";
                default:
                    return "dutyFailed_station_police";
            }
        }

        /// <summary>
        /// StartEvent calls this first, so a direct StartEvent also uses the current answers.
        /// </summary>
        private void MyInitParameter()
        {
            SetVariablesBasedOnAnswers();
        }

        /// <summary>
        /// Lists the values a random or given answer can take. Each howmany value has a matching
        /// case in GetDefaultConfig, and each citizens value has one in GetDefaultCitizenConfig.
        /// </summary>
        public void FillPossibleOutcome()
        {
            possibleOutcome.Add("howmany", new List<string>()
            {
                "howmany_50",
                "howmany_100",
                "howmany_300",
                "howmany_500",
                "howmany_1000",
                "howmany_5000",
                "howmany_tomany",
            });
            possibleOutcome.Add("citizens", new List<string>()
            {
                "citizens_50",
                "citizens_100",
                "citizens_200",
                "citizens_300",
                "citizens_500",
                "citizens_1000",
                "citizens_2000",
                "citizens_5000",
                "citizens_10000",
            });
        }

        /// <summary>
        /// Each lookup has its own try, so a failure in one is logged and leaves that preset
        /// unchanged while the other is still applied.
        /// </summary>
        public void SetVariablesBasedOnAnswers()
        {
            try
            {
                incidentEventZoneDef = GetDefaultConfig(planedAnswered["howmany"]);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("howMany error");
            }

            try
            {
                var citizens = planedAnswered["citizens"];
                citizenEventZoneDef = GetDefaultCitizenConfig(citizens);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("citizens error");
            }
        }

    }

}
