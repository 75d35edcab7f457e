/*
 * Brings one reinforcement squad in from a border road during a scenario. The constructor picks a
 * random compass direction, and InitParams can override the vehicle, direction and amount before
 * it looks up a spawn point and starts the event. StartEvent hooks CreateUnit to the call window's
 * location callback and OnHangUp to its hang-up event, then queues actions that call CreateUnit
 * once the call has finished. CreateUnit spawns the squad at most once: the createUnit flag blocks
 * repeats, and hangupNotSpawnUnit, set by OnHangUp, blocks it entirely. If the squad already
 * exists when the hang-up arrives, OnHangUp removes it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Assertions;

using com.drarezo.operator112;
using com.drarezo.utilities.extensions;

using com.drarezo.operator112.managers;

using com.drarezo.operator112.gamelogic;

using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic.equipment;

using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.utilities.templates;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.units;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.utilities;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.units.unitStates;

namespace com.drarezo.operator112.gamelogic.scenarios.Events.PandemicEvents
{
    public class ArrivalUnitEvent : ScenarioEvent, IOperatorCall
    {
        /// <summary>
        /// Cleared by FindPositions when no border-road spawn point is found, which makes
        /// StartEvent return without queueing anything.
        /// </summary>
        private bool canSpawnEvent = true;
        /// <summary>
        /// Read from config when the instance is built; OnHangUp and CreateUnit compare it with the
        /// current conversation id to tell this event's call apart from others.
        /// </summary>
        private string CALL_ID = Singleton<Config>.instance.devConfig.eventConfig.arrivalEventEventConfig.callId;

        /// <summary>
        /// GetWorkAmountLeft sums these entries after reading each one as IncidentWork.
        /// </summary>
        List<IncidentOnsiteItem> onSiteItem = new List<IncidentOnsiteItem>();
        float startingWorkAmount;
        CoroutineResponse<Incident> ArrivalIncident;

        string vehicleType;
        string where;
        PoiInfo poiInfo;
        CoroutineResponse<Incident> arrivalUnitIncident;
        Scene arrivalUnitScene;
        /// <summary>
        /// Defaults to one squad; the AmountNeeded parameter replaces it, and it scales the squad
        /// part of GetAdditionalOpinion.
        /// </summary>
        int amountNeeded = 1;

        /// <summary>
        /// StartCountDown decrements this field in place, so the remaining time is not reset
        /// between frames of the same instance.
        /// </summary>
        float timeToSendUnit = Singleton<Config>.instance.devConfig.eventConfig.arrivalEventEventConfig.timeToSendUnit;
        float basePenalty = Singleton<Config>.instance.devConfig.eventConfig.arrivalEventEventConfig.basePenalty;
        float squadPenalty = Singleton<Config>.instance.devConfig.eventConfig.arrivalEventEventConfig.squadPenalty;

        public ArrivalUnitEvent(string eventId, string callId)
            : base(eventId, callId)
        {
            Debug.Log("ArrivalUnitEvent");

            // possibleOutcome must be filled before RandomElement can pick a direction.
            FillPossibleOutcome();
            where = possibleOutcome["where"].RandomElement();
            // planedAnswered keeps the direction chosen here and is passed to
            // StartCallEventAction; a later Where parameter changes the where field but not this
            // dictionary.
            planedAnswered = new Assets.Scripts.General.NiceDictionary<string, string>()
            {
                {"where",where}
            };
        }



        /// <summary>
        /// Each of the four keys matches a case in GetIncidentLocation.
        /// </summary>
        public void FillPossibleOutcome()
        {
            possibleOutcome.Add("where", (new string[]{
                "where_east",
                "where_north",
                "where_south",
                "where_west",
            }).ToList());
        }

        public override ScenarioEvent InitParams(EventParam[] customParams) 
        {
            // Parameters are matched by exact name; an unknown name is logged as an error and the
            // loop moves on to the next parameter.
            foreach (var param in customParams)
            {
                if (param.name == "VehicleType")
                {
                    vehicleType = param.value;
                }
                else if (param.name == "Where")
                {
                    where = param.value;
                }
                else if (param.name == "AmountNeeded")
                {
                    // The cast truncates the numeric value toward zero, so 2.7 becomes 2.
                    amountNeeded = (int)param.x;
                }
                else
                {
                    Debug.LogError("param.name=" + param.name);
                }
            }

            // FindPositions must run before StartEvent, because StartEvent checks the
            // canSpawnEvent flag that FindPositions may clear.
            FindPositions();
            StartEvent();

            return base.InitParams(customParams);
        }

        public override void FindPositions()
        {
            // The target is the flattened map centre plus a 1000-unit offset, and the nearest
            // BORDER_ROAD spawn point to it is chosen; for example, where_north with the centre at
            // (500,0,500) aims at (500,0,1500).
            poiInfo = GameManager.instance.CityArea.GetClosestSpawnpointOfType(PoiType.BORDER_ROAD, GameManager.instance.CityArea.MapCenterPoint.ToVector3WithoutY() + GetIncidentLocation(where));

            if (poiInfo.unknown)
            {
                Debug.Log("2FindPositions arrivalEvent");
                canSpawnEvent = false;
                return;
            }
            Debug.Log("3FindPositions arrivalEvent");
            // Stores under the c_op_arrival_unit key a location in the district whose centre has
            // the smallest squared distance to the spawn point, taking the first of any ties. This
            // overwrites any earlier entry for that key.
            GameManager.instance.IncidentSpawner.locationCluster["c_op_arrival_unit"] = new Location(GameManager.instance.CityArea.Districts.AnyMinBy(d => Vector3.SqrMagnitude(d.CenterPoint - poiInfo.position)).FirstOrDefault(), poiInfo, PoiType.BORDER_ROAD);
        }

        private Vector3 GetIncidentLocation(string randomWhere)
        {
            switch (randomWhere)
            {
                case "where_east":
                    return Vector3.right * 1000;
                case "where_north":
                    return Vector3.forward * 1000;
                case "where_south":
                    return Vector3.back * 1000;
                case "where_west":
                    return Vector3.left * 1000;
            }
            // An unrecognised key falls back to a random point in a disc of radius 1000, so the
            // offset can be shorter than the 1000 used by the named directions.
            return UnityEngine.Random.insideUnitCircle.ToVector3WithoutY() * 1000;
        }

        public override void StartEvent()
        {
            if (canSpawnEvent == false)
            {
                Debug.LogWarning("can not spawn event becaus no borderRoad");
                return;
            }
            // Cleared so that a hang-up from an earlier start does not block this run's spawn.
            hangupNotSpawnUnit = false;
            Debug.Log("StartEvent ArrivalUnitEvent");
            // Removing each handler before adding it keeps at most one subscription from this
            // instance if StartEvent runs again.
            GameManager.instance.incidentInfo.CallWindow.setLocation -= this.CreateUnit;
            GameManager.instance.incidentInfo.CallWindow.setLocation += this.CreateUnit;
            GameManager.instance.incidentInfo.CallWindow.onHangUpNoWay -= OnHangUp;
            GameManager.instance.incidentInfo.CallWindow.onHangUpNoWay += OnHangUp;

            if (this.answerCalls)
            {
                Debug.Log("StartEvent ArrivalUnitEvent1");
                this.EnqueueEvent(
                new StartCallEventAction(this.CALL_ID, this.planedAnswered, "1", Singleton<Config>.instance.devConfig.eventConfig.arrivalEventEventConfig.delayBeforeCallStarts, false, Singleton<Config>.instance.devConfig.eventConfig.arrivalEventEventConfig.useCallScheduling)
                );

                // Queued actions run in order: the call starts, this waits until it is rolling,
                // and the next wait fires CreateUnit once it stops. The setLocation callback may
                // call CreateUnit earlier, and the createUnit flag prevents a second spawn.
                this.EnqueueEvent(
                new WaitUntilEventAction(
                 () =>
                 {
                     bool iExpect = true;
                     return GameManager.instance.incidentInfo.IsCallAndRolling() == iExpect;
                 },
                () => { Debug.Log("startCall "); }, true)
             );

                this.EnqueueEvent(
                new WaitUntilEventAction(
                 () =>
                 {
                     return GameManager.instance.incidentInfo.IsCallAndRolling() == false;
                 },
                () => { CreateUnit(); }, true)
             );
            }
            else
            {
                Debug.Log("StartEvent ArrivalUnitEvent2");
                this.EnqueueEvent(
                new WaitUntilEventAction(
                 () =>
                 {
                     return GameManager.instance.incidentInfo.IsCallAndRolling() == false;
                 },
                () =>
                {
                    // SetLocationForCall fills arrivalUnitIncident through the out parameter, and
                    // CreateUnit runs straight away instead of waiting for that queued action.
                    EnqueueEvent(new SetLocationForCall(eventConversation, out arrivalUnitIncident, Singleton<Config>.instance.devConfig.eventConfig.arrivalEventEventConfig.delayBeforeCallStarts));
                    CreateUnit();
                }, true)
             );
            }
        }

        /// <summary>
        /// Needs arrivalUnitScene to be set, because it iterates the units on site.
        /// </summary>
        private void SetNormalStateToUnitsOnScene()
        {
            foreach(var el in arrivalUnitScene.Onsite.GetUnits())
            {
                el.SetNormalState();
                
            }
        }

        /// <summary>
        /// Times out the scene's incident if there is one, then unsubscribes from DutyTimeElapsed
        /// so this runs only once per subscription.
        /// </summary>
        private void EndBackupIncident()
        {
            if (arrivalUnitScene != null)
            {
                arrivalUnitScene.incident.AutoTimeout();
            }
            GameManager.instance.DutyTimeElapsed -= EndBackupIncident;
        }

        private int GetAdditionalOpinion()
        {
            float temp = GetWorkAmountLeft();
            // Base penalty plus the fraction of work left times squads needed times the per-squad
            // penalty, truncated to int. Example: base 5, 30 of 60 work left, 2 squads, per-squad
            // 10 gives 5 + 0.5·2·10 = 15.
            int result = (int)(basePenalty + (temp / startingWorkAmount) * amountNeeded * squadPenalty);
            return result;
        }

        private IEnumerator StartCountDown() 
        {   
            // Game time is subtracted before the mode is checked. The loop ends when time runs out
            // or the game leaves DUTY, and it returns early if the scene is gone.
            while ((timeToSendUnit -= TimeController.GameTimeDelta) > 0 && GameManager.instance.GameMode==GameMode.DUTY)
            {
                if (arrivalUnitScene == null)
                {
                    yield break;
                }
                yield return null;
            }
            
            // No units on site means the incident times out; otherwise on-site units are frozen,
            // units still travelling drop their tasks, and the scene becomes unsolvable.
            if(arrivalUnitScene.Onsite.GetUnits().ToList().Count==0)
            {
                arrivalUnitScene.incident.AutoTimeout();
            }
            

            else
            {
                  // Each loop walks a copy of the collection, so changes made by MakeImmobile or
                  // AbortAllTasks do not disturb the enumeration.
                  foreach (var el in arrivalUnitScene.Onsite.GetUnits().ToList())
                {
                    el.MakeImmobile(ImmobilizedBy.INCIDENT);
                }
                    foreach (var unit in arrivalUnitScene.unitsOnWay.ToArray())
                {
                    unit.GetTaskExecuter().AbortAllTasks();
                }
                Debug.Log("3NoSolvableSceneInteraction");
                arrivalUnitScene.SceneInteraction = new NoSolvableSceneInteraction();
            }
           
            Debug.Log("4StartCountDown");
        }

        private void OnHangUp()
        {
            Debug.Log("OnHangUp");
            // Other calls raise the same hang-up event; only this event's conversation may remove
            // the unit.
            if (GameManager.instance.incidentInfo.CallWindow != null && GameManager.instance.incidentInfo.CallWindow.currentConv != null && GameManager.instance.incidentInfo.CallWindow.currentConv.id != CALL_ID)
            {
                return;
            }
            // From here on the hang-up belongs to this event: both handlers are detached, any
            // later spawn is blocked, and a squad that was already spawned is removed.
            GameManager.instance.incidentInfo.CallWindow.setLocation -= this.CreateUnit;
            GameManager.instance.incidentInfo.CallWindow.onHangUpNoWay -= OnHangUp;
            hangupNotSpawnUnit = true;
            if (createUnit == true)
            {
                Debug.Log("deleteRemove squad");
                GameManager.instance.RemoveSquad(squad);
            }
            
        }

        public bool hangupNotSpawnUnit = false;
        Squad squad;
        Unit unitSquad;
        /// <summary>
        /// Set as soon as a spawn begins; OnHangUp reads it to know that a squad exists and must be
        /// removed.
        /// </summary>
        bool createUnit = false;
        private void CreateUnit()
        {
            // Detaching first makes the location callback fire this method at most once.
            GameManager.instance.incidentInfo.CallWindow.setLocation -= this.CreateUnit;
            if (hangupNotSpawnUnit == true)
            {
                Debug.Log("Preventym create unit when Refuse");
                return;
            }
            
            // A missing window or conversation is only logged. The id check below applies only
            // when both exist, so the branch without a queued call still spawns the squad with no
            // active conversation.
            if (GameManager.instance.incidentInfo.CallWindow == null || GameManager.instance.incidentInfo.CallWindow.currentConv == null)
            {
                Debug.Log("preventym error GameManager.instance.incidentInfo.CallWindow == null || GameManager.instance.incidentInfo.CallWindow.currentConv == null");

            }

            if (GameManager.instance.incidentInfo.CallWindow != null && GameManager.instance.incidentInfo.CallWindow.currentConv != null)
            {
                if (GameManager.instance.incidentInfo.CallWindow.currentConv.id != CALL_ID)
                {
                    Debug.Log("GameManager.instance.incidentInfo.CallWindow.currentConv.id=" + GameManager.instance.incidentInfo.CallWindow.currentConv.id);
                    return;
                }
            }

            Debug.Log("CreateUnit");
            if (createUnit == true)
            {
                Debug.Log("Preventym error");
                return;
            }
            Debug.Log("CreateUnit2");
            createUnit = true;
            Debug.Log("CreateUnit");

            var allVehicles = Singleton<GameContent>.instance.GetAllVehicles();
            VehicleType vehicle = null;
            if (string.IsNullOrEmpty(vehicleType))
            {
                // Falls back to the ve_medvan vehicle id when no VehicleType parameter was given.
                vehicleType = "ve_medvan";
            }
            Debug.Log("this.vehicleType=" + this.vehicleType);
            // Linear scan of all vehicles. With duplicate ids the last match wins, and with no
            // match vehicle stays null and is passed to the factory as null.
            foreach (var vehicleRand in allVehicles)
            {
                if (vehicleRand.Id == vehicleType)
                {
                    vehicle = vehicleRand;
                }
            }
            // The suffix is the unit count plus one (4 units give "5"), or 0 when there is no unit
            // list.
            int squaSpaceSuffix = 0;
            if(GameManager.instance.unitList!=null)
            {
                squaSpaceSuffix = GameManager.instance.unitList.Count+1;
            }
            squad = ReinforcementsLabel.SquadFactory.RandomizeSquad(vehicle, squaSpaceSuffix.ToString());
            foreach(var tm in squad.members)
            {
                // Each member gets its own new hazmat gear instance.
                tm.AssignGear(new GearInstance("ge_pand_med_hazmat"));
            }

            GameManager.instance.SpawnSquad(squad, null);
            
            // Finds the spawned unit by comparing squad references and keeps the first match.
            foreach (var unit in GameManager.instance.unitList)
            {
                if (unit.Squad == squad)
                {
                    unitSquad = unit;
                    
                        break;
                    
                }
            }

            // The seat count is read once before the loop, so it is not re-read while fake
            // transported items fill every free seat.
            var freeSeats = squad.FreeSeats;
            for (int i = 0; i < freeSeats; ++i)
            {
                squad.FakeAddTransportedOnsiteItemObject();
            }
            // The unit, its task node and the squad's assigned place are all set to the spawn
            // point before the POI task is queued, so the unit starts moving from the border road.
            unitSquad.transform.position = poiInfo.position;
            var TaskExecuter = unitSquad.GetComponent<TaskExecuter>();
            TaskExecuter.AttachedToNode = poiInfo.position;
            squad.AssignedToPlace = poiInfo.position;
            unitSquad.TryEnqueueTask(new GoToPOITask(unitSquad, unitSquad.GetPoiType(), true));

            GameManager.instance.IncidentSpawner.CenterCameraOnIncidentUnit(unitSquad);
        }

        /// <summary>
        /// Adds up workAmount over every item in onSiteItem; an empty list gives 0.
        /// </summary>
        private float GetWorkAmountLeft()
        {
            float result = 0;
            foreach (var item in onSiteItem)
            {
                var work = item as IncidentWork;
                result += work.workAmount;
            }
            return result;
        }

        private string GetUnitsBaseOnHappen(string randomHappen)
        {
            // Maps an event key to a unit key. Riot and terrorists share one result, while train,
            // protests and search each split roughly 50/50 between two keys.
            switch (randomHappen)
            {
                case "happen_blackout"://happen_blackout

                    var randUnit = new string[]{
                    "units_f",
                    "units_m",
                    "units_p",
                }.RandomElement();
                    return randUnit;
                case "happen_areafire"://happen_areafire
                    return "units_f";
                case "happen_train"://happen_train
                    return (UnityEngine.Random.Range(0f, 1f) > 0.5) ? "units_f" : "units_m";
                case "happen_riot"://happen_riot
                case "happen_terrorists":
                    return "units_p";
                case "happen_protests"://happen_protests
                    return (UnityEngine.Random.Range(0f, 1f) > 0.5) ? "units_p" : "units_m";
                case "happen_search"://happen_search
                    return (UnityEngine.Random.Range(0f, 1f) > 0.5) ? "units_p" : "units_f";
            }
            // Any unmatched key is logged as an error and falls back to units_p.
            Debug.LogErrorFormat("No value: {0} in dictionary", randomHappen);
            return "units_p";
        }

        public override int GetCallCount()
        {
            return 1;
        }
    }
}
