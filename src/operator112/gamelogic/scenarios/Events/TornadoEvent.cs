/*
 * Sets up a tornado scenario. The constructor picks the where, size and when answers, and derives
 * the howdev answer from size. It then turns when into a start delay, turns size into incident
 * spacing and spawn distance, and resolves a border-road start location stored under the call id.
 * StartEvent either queues a real operator call or waits for an existing conversation, and both
 * paths end in StartMovingTornado once the incident exists. That method queues a scene move and an
 * incident spawner that share the same tornadoIncident reference, and when the move finishes the
 * incident is auto-solved and the scenario stops.
 */
using System.Collections.Generic;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    public class TornadoEvent : ScenarioEvent, IOperatorCall
    {
        /// <summary>
        /// Key used for the spawner location, the call start, the call-scene wait and the
        /// CanSpawnCall prerequisite check.
        /// </summary>
        private readonly string tornadoCallId;
        /// <summary>
        /// Filled through the out parameter of StartCallEventAction or SetLocationForCall;
        /// StartMovingTornado and the move's finish callback both read its responseObject.
        /// </summary>
        private CoroutineResponse<Incident> tornadoIncident;
        private PoiInfo startingPosition;
        /// <summary>
        /// Read once from config when the instance is created, and passed as the delay on both ways
        /// of starting the call.
        /// </summary>
        private readonly float delayBeforeEventStart = Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.delayBeforeEventStart;
        private float delayBetweenIncidents;
        /// <summary>
        /// Held as object because it is the wait value returned by Utils.WaitByGameplayTime, handed
        /// unchanged to MoveSceneEventAction.
        /// </summary>
        private object delayBeforeMovingStart;
        private float maxDistanceToSpawnIncident;
        private string randomWhere;

        public TornadoEvent(string eventId, string callId, EventParam[] answers) : base(eventId, callId)
        {
            this.answers = answers;
            tornadoCallId = callId;

            // possibleOutcome receives its option lists here, before any of the answers below are
            // chosen.
            FillPossibleOutcome();

            randomWhere = ChooseFromAnswersOrRandom("where", answers);
            string size = ChooseFromAnswersOrRandom("size", answers);
            string randomWhen = ChooseFromAnswersOrRandom("when", answers);
            // howdev is not chosen independently but follows size one to one; for example,
            // size_medium gives howdev_2.
            string randomHowDev = GetHowDevOption(size);

            planedAnswered = new NiceDictionary<string, string> {{"where", randomWhere}, {"size", size}, {"when", randomWhen}, {"howdev", randomHowDev}};

            delayBeforeMovingStart = GetDelayBeforeMovingStart(randomWhen);

            SetValueBasedOnTornadoSize(size);

            // Runs inside the constructor so startingPosition is already set when
            // CheckPrerequisites reads its unknown flag.
            FindPositions();
        }

        public override void FindPositions()
        {
            // The reference point is the map centre lifted into the XZ plane, so its y becomes z,
            // then shifted 1000 units according to where. For example, centre (500, 300) with
            // w_north gives (500, 0, -700). That point is passed to GetFarthestSpawnpointOfType
            // for BORDER_ROAD spawnpoints.
            startingPosition = MonoBehaviourSingleton<GameManager>.instance.CityArea.GetFarthestSpawnpointOfType(PoiType.BORDER_ROAD,
                GetStartingPosition(randomWhere, new Vector3(MonoBehaviourSingleton<GameManager>.instance.CityArea.MapCenterPoint.x, 0, MonoBehaviourSingleton<GameManager>.instance.CityArea.MapCenterPoint.y)));
            Location farthrestLocation = new Location(null, startingPosition, PoiType.BORDER_ROAD);
            MonoBehaviourSingleton<GameManager>.instance.IncidentSpawner.locationCluster[tornadoCallId] = farthrestLocation;
        }

        public override void StartEvent()
        {
            // With answerCalls set, the event starts its own call with the planned answers and
            // waits for its scene. Otherwise it waits for an existing conversation and only sets
            // that conversation's location.
            if (answerCalls)
            {
                EnqueueEvents(
                    new StartCallEventAction(tornadoCallId, out tornadoIncident, planedAnswered, "1", delayBeforeEventStart, false, Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.useCallScheduling),
                    new WaitForCallSceneEventAction(tornadoCallId, StartMovingTornado)
                );
            }
            else
            {
                // The two inner actions are enqueued only from this callback, once
                // eventConversation is non-null.
                EnqueueEvent(new WaitUntilEventAction(() => eventConversation != null, () =>
                {
                    EnqueueEvent(new SetLocationForCall(eventConversation, out tornadoIncident, delayBeforeEventStart));
                    // StartMovingTornado reads tornadoIncident, so it waits until
                    // SetLocationForCall has filled it.
                    EnqueueEvent(new WaitUntilEventAction(() => tornadoIncident != null, StartMovingTornado));
                }));
            }
        }

        private void StartMovingTornado()
        {
            // Both actions take tornadoIncident by ref and so act on the incident the call actions
            // produced. The move starts after delayBeforeMovingStart, and spawning uses the list
            // keyed by eventId together with the size-based spacing and distance.
            EnqueueEvents(
                new MoveSceneEventAction(ref tornadoIncident, Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.tornadoSpeed, null, default, () =>
                {
                    // On finishing the move, the incident is auto-solved with SOLVE_ALL and the
                    // whole scenario event is stopped.
                    tornadoIncident.responseObject.AutoSolve(ForceFinishType.SOLVE_ALL);
                    StopScenarioEvent();
                }, delayBeforeMovingStart),
                new KeepSpawningIncidentsEventAction(incidentsToSpawnList[eventId], ref tornadoIncident, delayBetweenIncidents, maxDistanceToSpawnIncident: maxDistanceToSpawnIncident));
        }

        /// <summary>
        /// Maps when_1 to when_3 onto gameplay-time waits from config. An unknown value logs an
        /// error and yields a wait of 0.
        /// </summary>
        private object GetDelayBeforeMovingStart(string randomWhen)
        {
            switch (randomWhen)
            {
                case "when_1":
                    return Utils.WaitByGameplayTime(Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.delayBeforeMainIncidentSpawnConfig.when_1);
                case "when_2":
                    return Utils.WaitByGameplayTime(Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.delayBeforeMainIncidentSpawnConfig.when_2);
                case "when_3":
                    return Utils.WaitByGameplayTime(Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.delayBeforeMainIncidentSpawnConfig.when_3);
            }

            Debug.LogErrorFormat("No value: {0} in dictionary", randomWhen);
            return Utils.WaitByGameplayTime(0);
        }

        public void FillPossibleOutcome()
        {
            possibleOutcome.Add("where", new List<string> {"w_east", "w_north", "w_south", "w_west"});
            possibleOutcome.Add("size", new List<string> {"size_small", "size_medium", "size_large"});
            possibleOutcome.Add("when", new List<string> {"when_1", "when_2", "when_3"});
            possibleOutcome.Add("howdev", new List<string> {"howdev_1", "howdev_2", "howdev_3"});
        }

        /// <summary>
        /// Offsets the given centre by 1000 units along one axis chosen by where. An unknown value
        /// logs an error and returns Vector3.zero, discarding the centre.
        /// </summary>
        private Vector3 GetStartingPosition(string where, Vector3 startingPosition)
        {
            switch (where)
            {
                case "w_east":
                    return startingPosition + Vector3.left * 1000;
                case "w_north":
                    return startingPosition + Vector3.back * 1000;
                case "w_south":
                    return startingPosition + Vector3.forward * 1000;
                case "w_west":
                    return startingPosition + Vector3.right * 1000;
            }

            Debug.LogErrorFormat("No value: {0} in dictionary", where);
            return Vector3.zero;
        }

        /// <summary>
        /// Both values stay 0 for an unknown size, because the default case only logs.
        /// </summary>
        private void SetValueBasedOnTornadoSize(string size)
        {
            switch (size)
            {
                case "size_small":
                    maxDistanceToSpawnIncident = Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.IncidentSpawnMaxDistanceConfig.size_small;
                    delayBetweenIncidents = Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.delayBetweenIncidentsConfig.size_small;
                    break;
                case "size_medium":
                    maxDistanceToSpawnIncident = Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.IncidentSpawnMaxDistanceConfig.size_medium;
                    delayBetweenIncidents = Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.delayBetweenIncidentsConfig.size_medium;
                    break;
                case "size_large":
                    maxDistanceToSpawnIncident = Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.IncidentSpawnMaxDistanceConfig.size_large;
                    delayBetweenIncidents = Singleton<Config>.instance.devConfig.eventConfig.tornadoEventConfig.delayBetweenIncidentsConfig.size_large;
                    break;

                default:
                    Debug.LogErrorFormat("No value: {0} in dictionary", size);
                    break;
            }
        }

        /// <summary>
        /// An unknown size logs an error and falls back to howdev_1, the same answer size_small
        /// gets.
        /// </summary>
        public string GetHowDevOption(string size)
        {
            switch (size)
            {
                case "size_small":
                    return "howdev_1";
                case "size_medium":
                    return "howdev_2";
                case "size_large":
                    return "howdev_3";
            }

            Debug.LogErrorFormat("Tornado size {0} is not  handel in GetHowDevOption", size);
            return "howdev_1";
        }

        public override bool CheckPrerequisites()
        {
            // Blocks the event when the call can't be spawned or when FindPositions found no
            // usable start position.
            if (!MonoBehaviourSingleton<GameManager>.instance.ScenarioConversations.CanSpawnCall(tornadoCallId) || startingPosition.unknown) return false;

            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            // The event drives exactly one call, tornadoCallId.
            return 1;
        }
    }
}
