/*
 * Runs an infected-attack scenario event. It chooses a horde size, picks a random known building
 * of the listed types as the call location, obtains the call's incident, spawns that many fighting
 * zombies at it and, for police, fire and hospital locations, finds the matching city POI object.
 * StartEvent sets the location first, then either places the call itself or waits for an external
 * conversation and attaches the location to it; both paths end with the same queued steps from
 * AfterCallActions. If the incident later fails at a station, OnFailIncydentEndGame either ends
 * the duty or disables that POI.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.General;
using com.drarezo.operator112.animation;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.horde;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.ZombieEvents
{
    class InfectedAttackEvent : ScenarioEvent
    {
        /// <summary>
        /// Read once when the class is first used and shared by all instances; the constructor
        /// already needs its callId for the base call.
        /// </summary>
        private static readonly LastAttackEventConfig config = Config.instance.devConfig.eventConfig.lastAttackEventConfig;
        /// <summary>
        /// Candidate location types; BUILDING has no answer of its own and maps to
        /// "building_house", which GetPoiType turns into NONE.
        /// </summary>
        private static readonly PoiType[] POSSIBLE_LOCATIONS =
        {
            PoiType.HOSPITAL,
            PoiType.POLICE_STATION,
            PoiType.FIRE_STATION,
            PoiType.AIRPORT,
            PoiType.BUILDING,
            PoiType.SCHOOL,
        };

        /// <summary>
        /// Station type resolved after the incident exists; OnFailIncydentEndGame acts only when
        /// this is a police station, fire station or hospital.
        /// </summary>
        private PoiType poiTypeCheckOnEndEvent;
        /// <summary>
        /// City POI object at the chosen location, found by CheckLastStationAndEndGameIfNeed and
        /// disabled on failure when it is not the last station.
        /// </summary>
        private POIObject poi;
        
        /// <summary>
        /// Replaced through out parameters by StartCallEventAction or SetLocationForCall before the
        /// wait action reads it.
        /// </summary>
        private CoroutineResponse<Incident> callIncident = new CoroutineResponse<Incident>();
        /// <summary>
        /// Known location per candidate type, filled by SetCallLocation and reused to find the
        /// station POI.
        /// </summary>
        private Dictionary<PoiType, Location> possibleLocations = new Dictionary<PoiType, Location>();

        public InfectedAttackEvent(string eventId, EventParam[] answers) : base(eventId, config.callId)
        {
            this.answers = answers;
            FillPossibleOutcome();
            var howMany = ChooseFromAnswersOrRandom("howmany", answers);
            planedAnswered = new NiceDictionary<string, string>
            {
                {"howmany", howMany},
            };
        }

        /// <summary>
        /// Steps that run once the call exists: wait for the incident, hook its failure, spawn
        /// zombies, then resolve the station POI. callIncident is passed by ref while the sequence
        /// is enumerated, and StartEvent enumerates it with ToArray only after the
        /// StartCallEventAction argument has assigned callIncident through its out parameter, so
        /// the wait action sees the new response.
        /// </summary>
        private IEnumerable<IEventAction> AfterCallActions(IEventAction callAction)
        {
            if (callAction != null)
            {
                yield return callAction;
            }

            yield return new WaitForResponseObjectEventAction<Incident>(ref callIncident);
            yield return new RunFunctionEventAction(AddToIncydentOnFailFunction);
            yield return new RunFunctionEventAction(SpawnInfected);
            yield return new RunFunctionEventAction(CheckLastStationAndEndGameIfNeed);
        }

        void AddToIncydentOnFailFunction()
        {
            callIncident.responseObject.OnFail += ResponseObject_OnFail;
        }


        private void ResponseObject_OnFail(Incident thisIncident)
        {
            OnFailIncydentEndGame();
        }
        
        public override void StartEvent()
        {
            // Must run before the call starts, because it stores the "building" answer and
            // registers the call's location in the spawner's locationCluster under config.callId.
            SetCallLocation();
            if (answerCalls)
            {
                EnqueueEvents(
                    AfterCallActions(
                        new StartCallEventAction(
                            config.callId, 
                            out callIncident, 
                            planedAnswered, 
                            "1", 
                            returnCallIncident: true)).ToArray());
            }
            else
            {
                // Without answered calls, waits for an external conversation, lets
                // SetLocationForCall produce the incident for it, then waits for that response
                // before queueing the shared follow-up steps with no call action.
                EnqueueEvent(
                    new WaitUntilEventAction(() => eventConversation != null,
                        () =>
                        {
                            EnqueueEvents(new SetLocationForCall(eventConversation, out callIncident),    
                                new WaitUntilEventAction(() => callIncident != null ,
                                    () => EnqueueEvents(AfterCallActions(null).ToArray()), waitForFinish: true)
                            );
                        }, waitForFinish: true)); 
            }
        }

        public override bool CheckPrerequisites()
        {
            return base.CheckPrerequisites();
        }

        public void FillPossibleOutcome()
        {
            possibleOutcome.Add("howmany", new List<string> {"howmany_1", "howmany_2", "howmany_3" });
        }

        public void CheckLastStationAndEndGameIfNeed()
        {
            // Despite its name this only resolves the target: the type comes from the "building"
            // answer, and for stations the matching POIObject is looked up; ending the game
            // happens in OnFailIncydentEndGame.
            poiTypeCheckOnEndEvent = GetPoiType();
            if (poiTypeCheckOnEndEvent==PoiType.POLICE_STATION ||
                poiTypeCheckOnEndEvent==PoiType.FIRE_STATION ||
                poiTypeCheckOnEndEvent==PoiType.HOSPITAL)
            {
                if(possibleLocations.ContainsKey(poiTypeCheckOnEndEvent))
                {
                    var location = possibleLocations[poiTypeCheckOnEndEvent];
                    Vector3 locPosition = location.position;
                    var pois = GameManager.instance.CityArea.gameObject.GetComponentsInChildren<POIObject>();
                    foreach (POIObject poiObject in pois)
                    {
                        // A POI matches when it is not marked full, has the same type and lies
                        // within 0.001 units of the chosen location in the XZ plane, ignoring
                        // height; the first match wins.
                        if (poiObject.poi != null && !poiObject.poi.GetMarkFull() && poiTypeCheckOnEndEvent == poiObject.GetPoiType())
                        {
                            var distance = Vector2.Distance(poiObject.transform.position.ToVector2WithoutY(), locPosition.ToVector2WithoutY());
                            if(distance<0.001f)
                            {
                                poi = poiObject;
                                break;
                            }
                        }
                    }
                    if(poi == null)
                    {
                        Debug.LogError("why poi is null");
                    }
                }
                else
                {
                    Debug.LogError("129 why possibleLocations not contains poiTypeCheckOnEndEvent");
                }
            }
        }

        public void OnFailIncydentEndGame()
        {
            Debug.Log("OnFailIncydentEndGame");
            if (poiTypeCheckOnEndEvent == PoiType.FIRE_STATION ||
                poiTypeCheckOnEndEvent == PoiType.POLICE_STATION ||
                poiTypeCheckOnEndEvent == PoiType.HOSPITAL)
            {
                // When HordeDot reports this as the last station of its type, the duty is
                // force-finished with IGNORE_ALL after the "cutscene_last" cutscene, unless the
                // duty is already ending from code; otherwise only this station's POI is disabled.
                var isLast = HordeDot.CheckLastStation(poiTypeCheckOnEndEvent);
                if (isLast)
                {
                    if (GameManager.instance.EndDutyFromCode)
                        return;
                    void ForceEnd()
                    {
                        GameManager.instance.ForceFinishDuty (ForceFinishType.IGNORE_ALL, true, CityArea.GetRavagedPoisKey(poiTypeCheckOnEndEvent));
                    }
                    Cutscenes.RunCutscene("cutscene_last",ForceEnd, false);
                }
                else if (poi != null)
                {
                    GameManager.instance.CityArea.DisablePoi(poi, false);
                }
                else
                {
                    Debug.LogError("why poi is null");
                }
            }
        }

        public void SpawnInfected()
        {
            var incident = callIncident.responseObject;
            // For example, "howmany_1" spawns config.howMany1 zombies, each at a random XZ offset
            // of up to 3 units and given a WaitForTargetTask on the incident scene.
            var number = GetInfectedCount();
            for (var i = 0; i < number; i++)
            {
                var zombie = incident.scenes[0].Onsite.MakeItem(CreateZombie(), Random.insideUnitCircle.ToVector3WithoutY() * 3);
                var suspect = zombie.GetComponent<OnsiteSuspect>().suspectObject;
                suspect.EnqueueTask(new WaitForTargetTask(suspect, incident.scenes[0].Onsite.IncidentScene));
            }
        }

        public int GetInfectedCount()
        {
            // "howmany_3" and "howmany_1" use their own counts; "howmany_2" and any other value
            // use howMany2.
            switch (planedAnswered["howmany"])
            {
                case "howmany_3":
                    return config.howMany3;
                case "howmany_1":
                    return config.howMany1;
            }
            return config.howMany2;
        }

        private IncidentSuspect CreateZombie()
        {
            IncidentSuspect personData;
            IncidentSuspect incidentSuspect = new IncidentSuspect();
            incidentSuspect.zombie = true;
            incidentSuspect.onsiteItemType = OnsiteItemType.SUSPECT_FIGHTING;
            personData = incidentSuspect;
            personData.BuildPersonDetails();
            return personData;
        }
        
        public void SetCallLocation()
        {
            var cityArea = GameManager.instance.CityArea;
            foreach (var possibleLocationType in POSSIBLE_LOCATIONS)
            {
                // Only locations that exist and are not marked unknown become candidates.
                var location = cityArea.GetPoiOfType(possibleLocationType);
                if (location != null && !location.unknown)
                {
                    possibleLocations.Add(possibleLocationType, location);
                }
            }

            // With no candidates nothing is recorded: no "building" answer and no location for the
            // call.
            if (possibleLocations.Count == 0)
            {
                return;
            }

            // For example, if only a hospital and a school are known, one is picked at random, the
            // answer becomes "building_hospital" or "building_school", and that location is
            // registered for config.callId.
            var choosedLocation = possibleLocations.RandomElement();
            planedAnswered.Add("building", GetAnswerForPoiType(choosedLocation.Key));
            GameManager.instance.IncidentSpawner.locationCluster[
                config.callId
            ] = choosedLocation.Value;
        }
        
        public PoiType GetPoiType()
        {
            // Inverse of GetAnswerForPoiType for the five named buildings; "building_house" and
            // any other value give NONE.
            switch (planedAnswered["building"])
            {
                case "building_hospital":
                    return PoiType.HOSPITAL;
                case "building_police":
                    return PoiType.POLICE_STATION;
                case "building_fire":
                    return PoiType.FIRE_STATION;
                case "building_school":
                    return PoiType.SCHOOL;
                case "building_airport":
                    return PoiType.AIRPORT;
            }

            return PoiType.NONE;
        }
        
        public string GetAnswerForPoiType(PoiType poiType)
        {
            // BUILDING and every other type not listed fall back to "building_house".
            switch (poiType)
            {
                case PoiType.HOSPITAL:
                    return "building_hospital";
                case PoiType.POLICE_STATION:
                    return "building_police";
                case PoiType.FIRE_STATION:
                    return "building_fire";
                case PoiType.SCHOOL:
                    return "building_school";
                case PoiType.AIRPORT:
                    return "building_airport";
                default: 
                    return "building_house";
            }
        }
    }
}
