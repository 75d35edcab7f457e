/*
 * Sets up and runs a protest scenario: it picks the place, crowd size, behaviour and movement from
 * the given answers or at random, then turns them into a start location and an optional end
 * position. FindPositions resolves those positions, records the answers in planedAnswered, and
 * stores the start in the spawner's location cluster under the protest call id; its two flags are
 * later read by CheckPrerequisites. StartEvent queues a call (or, without answered calls, waits
 * for a conversation and a location), then queues a scene move, a repeating side-incident spawner,
 * a looping sound and a CheckSquads coroutine. All of these share protestIncident, which is handed
 * to several actions by ref. InitParams is a campaign variant that uses fixed defaults and a
 * grid-based start, then queues a second call that switches spawning to the aggressive set.
 */
namespace com.drarezo.operator112.gamelogic.scenarios.Events
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Scripts.General;

    using com.drarezo.operator112.gamelogic.incidents;
    using com.drarezo.operator112.gamelogic.scenarios.EventActions;
    using com.drarezo.operator112.gamelogic.storyModules;
    using com.drarezo.operator112.managers;
    using com.drarezo.operator112.units;
    using com.drarezo.operator112.util;
    using com.drarezo.utilities;
    using com.drarezo.utilities.collections;
    using com.drarezo.utilities.extensions;
    using com.drarezo.utilities.templates;
    using com.drarezo.worldmaker.data;

    using UnityEngine;

    using Random = UnityEngine.Random;

    public class ProtestEvent : ScenarioEvent, IOperatorCall
    {
        /// <summary>
        /// Cleared when no end road point can be found; CheckPrerequisites then rejects the event.
        /// InitParams sets it back to true.
        /// </summary>
        private bool endPositionExist = true;

        /// <summary>
        /// Key into incidentsToSpawnList, built as eventId plus a behaviour suffix;
        /// ChangeKeepSpawningBehavior later switches it to the aggressive suffix.
        /// </summary>
        private string incidentToSpawnId;

        private bool startPositionExist = true;

        /// <summary>
        /// Used for CanSpawnCall and as the key under which the start location is stored in the
        /// spawner's locationCluster.
        /// </summary>
        private string protestCallId = Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.callId;

        /// <summary>
        /// Holds the main protest incident once a call action fills it; a null responseObject means
        /// no live incident, which several coroutines wait on.
        /// </summary>
        private CoroutineResponse<Incident> protestIncident;

        /// <summary>
        /// Weight per unit type used by SetChanceToSpawn; as built in InitializeVariables, only
        /// police has a non-zero weight.
        /// </summary>
        private Dictionary<ManagementObject.ObjectType, float> influence;

        /// <summary>
        /// Set as a side effect of GetDelayBetweenIncident according to the crowd size.
        /// </summary>
        private float maxDistanceToSpawnIncidents;

        private float policeUnitInfluence;

        /// <summary>
        /// Becomes true in InitParams, which stops StartEvent from redirecting into InitParams
        /// again.
        /// </summary>
        private bool useCampaignOption;

        /// <summary>
        /// Gameplay-time gap between the spawn-chance recalculations in CheckSquads.
        /// </summary>
        private float checkInterval = Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.checkSquadInterval;

        private KeepSpawningIncidentsEventAction keepSpawningIncidentsEventAction;

        /// <summary>
        /// Vector3.zero marks "no movement"; StartEvent queues a MoveSceneEventAction only when
        /// this is non-zero.
        /// </summary>
        private Vector3 endPosition = Vector3.zero;

        private Location startingLocation;

        /// <summary>
        /// Holds the "where" answer key; FindStartPosition may rewrite it to match the road class
        /// it actually found.
        /// </summary>
        private string randomStartPosition;

        private string howMany;

        private string behavior;

        /// <summary>
        /// Holds the "moving" answer key; the constructor may leave it null, which makes
        /// FindPositions choose a random end.
        /// </summary>
        private string randomEndPosition;

        private float delayBetweenIncident;

        /// <summary>
        /// Conversation entry point for the first call; InitParams overrides it from a custom param
        /// or with a fixed value.
        /// </summary>
        private string firstConversationElement = "1";

        private PlaySoundEventAction protestSound;

        public ProtestEvent(string eventId, string callId, EventParam[] answers)
            : base(eventId, callId)
        {
            // The answers are stored first because the later ChooseFrom calls and FindPositions
            // read this.answers.
            this.answers = answers;
            // Fills possibleOutcome with the same keys before the ChooseFromAnswersOrRandom calls
            // below run.
            FillPossibleOutcome();
            this.randomStartPosition = ChooseFromAnswersOrRandom("where", answers);
            this.howMany = ChooseFromAnswersOrRandom("how_many", answers);
            this.behavior = ChooseFromAnswersOrRandom("behaviour", answers);
            // The predefined value is null, so without an answer the direction stays undecided
            // until FindPositions.
            this.randomEndPosition = ChooseFromAnswersOrPredefined("moving", answers, null);
            // Derives the delay, spawn id, influence weights, planedAnswered and a fresh
            // protestIncident from the answers chosen above.
            InitializeVariables();
        }

        public override void FindPositions()
        {
            // Passed by ref so FindStartPosition can relabel a street answer according to the road
            // it picked.
            this.startingLocation = this.FindStartPosition(ref this.randomStartPosition);

            // With no start the method stops early, so neither the answers nor the location
            // cluster are updated.
            if (this.startingLocation == null)
            {
                this.startPositionExist = false;
                return;
            }

            // Any direction from answers or config that DirectionFromString can resolve replaces
            // the random end. In that case the end dialog is not recomputed here.
            if (string.IsNullOrEmpty(this.randomEndPosition) || !DirectionFromString(this.randomEndPosition, this.startingLocation))
            {
                // Tries up to 100 times to find a road point at the configured distance from the
                // start.
                var endLocation = this.FindEndPosition(this.startingLocation);

                if (endLocation == null)
                {
                    this.endPositionExist = false;
                    return;
                }

                this.endPosition = endLocation.Value;
                // A random roll decides the movement text; for compass directions the text comes
                // from the vector between start and end.
                this.randomEndPosition = this.GetEndPositionDialog(ref this.endPosition, this.startingLocation.position);

                // Only reached when DirectionFromString did not resolve the direction; an existing
                // "moving" answer then replaces the rolled text, while endPosition keeps the value
                // the roll left.
                this.randomEndPosition = this.ChooseFromAnswersOrPredefined("moving", this.answers, this.randomEndPosition);
            }

            // Stores the resolved keys so that the call started later receives the actual
            // positions.
            this.planedAnswered["where"] = this.randomStartPosition;
            this.planedAnswered["moving"] = this.randomEndPosition;

            IncidentSpawner spawner = GameManager.instance.IncidentSpawner;
            // Inserts or overwrites, so running FindPositions again replaces the previous start
            // for this call id.
            if (spawner.locationCluster.ContainsKey(this.protestCallId))
            {
                spawner.locationCluster[this.protestCallId] = this.startingLocation;
            }
            else
            {
                spawner.locationCluster.Add(this.protestCallId, this.startingLocation);
            }
        }

        public override void StartEvent()
        {
            // When campaign testing is enabled, the normal flow is replaced by InitParams with a
            // single fixed grid coordinate. InitParams sets useCampaignOption and then calls
            // StartEvent again, so this branch runs at most once.
            if (!this.useCampaignOption && Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestCampaignEventConfig.isTestingEnable)
            {
                this.InitParams(new[] { new EventParam() { x = 146346, y = 86340 } });
                return;
            }

            if (this.answerCalls)
            {
                // Starts the call after the configured delay, then waits for its scene and takes
                // the incident from the current conversation scene.
                this.EnqueueEvents(new StartCallEventAction(this.protestCallId, out this.protestIncident, this.planedAnswered, this.firstConversationElement, Utils.WaitByGameplayTime(Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.delayBeforeExecution), useScheduling: Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.useScheduling), new WaitForCallSceneEventAction(this.protestCallId, this.AssignProtestIncident));

                // Zero means "moving_no" or no resolved end, so the scene stays where it is.
                if (this.endPosition != Vector3.zero)
                {
                    this.EnqueueEvent(new MoveSceneEventAction(ref this.protestIncident, Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestSpeed, null, this.endPosition, this.StopScenarioEvent));
                }

                // Uses the delay that InitializeVariables derived from the crowd size.
                this.EnqueueKeepSpawningIncidentsEventAction(this.delayBetweenIncident);

                // The sound lasts as long as WaitForEventToStop keeps running.
                this.protestSound = new PlaySoundEventAction(this.GetSoundToPlay(this.behavior), this.WaitForEventToStop());
                this.EnqueueEvent(this.protestSound);

                // Kept in actionCoroutines together with the event's other coroutines.
                this.actionCoroutines.Add(CoroutineRunner.instance.StartCoroutine(this.CheckSquads()));
            }
            else
            {
                // Without answered calls, the incident is found through the event's own
                // conversation. The code waits for that conversation, lets SetLocationForCall fill
                // protestIncident, waits until it is set, and then queues the same follow-up
                // actions as the other branch.
                EnqueueEvent(new WaitUntilEventAction(() => eventConversation != null, () =>
                {
                    EnqueueEvent(new SetLocationForCall(eventConversation, out protestIncident, Utils.WaitByGameplayTime(Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.delayBeforeExecution)));

                    EnqueueEvent(new WaitUntilEventAction(() => this.protestIncident != null, () =>
                    {
                        if (this.endPosition != Vector3.zero)
                        {
                            this.EnqueueEvent(new MoveSceneEventAction(ref this.protestIncident, Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestSpeed, null, this.endPosition, this.StopScenarioEvent));
                        }

                        this.EnqueueKeepSpawningIncidentsEventAction(this.delayBetweenIncident);

                        this.protestSound = new PlaySoundEventAction(this.GetSoundToPlay(this.behavior), this.WaitForEventToStop());
                        this.EnqueueEvent(this.protestSound);

                        this.actionCoroutines.Add(CoroutineRunner.instance.StartCoroutine(this.CheckSquads()));
                    }, true));
                }, true));
            }
        }

        /// <summary>
        /// Runs in two phases: first it waits until no incident is assigned, then until one is
        /// present again. An incident that already exists at the start keeps the first wait blocked
        /// until it clears.
        /// </summary>
        private IEnumerator WaitForEventToStop()
        {
            yield return new WaitUntil(() => protestIncident.responseObject == null);
            yield return new WaitUntil(() => protestIncident.responseObject != null);
        }

        public override ScenarioEvent InitParams(EventParam[] customParams)
        {
            // Resets the end state so the protest stays in place unless something sets a new end.
            this.endPosition = Vector3.zero;
            this.endPositionExist = true;
            this.useCampaignOption = true;

            // Falls back to fixed defaults instead of random picks when answers are missing.
            this.randomStartPosition = ChooseFromAnswersOrPredefined("where", this.answers, "w_building");
            this.howMany = ChooseFromAnswersOrPredefined("how_many", this.answers, "many_medium");
            this.behavior = ChooseFromAnswersOrPredefined("behaviour", this.answers, "beh_peacefull");
            this.randomEndPosition = this.ChooseFromAnswersOrPredefined("moving", this.answers, "moving_no");

            // A custom param named firstConversationElement chooses the call entry; without it the
            // value "1internat" is used.
            if (customParams.ContainsBy(p => p.name == "firstConversationElement"))
            {
                firstConversationElement = customParams.FirstOrDefault(p => p.name == "firstConversationElement").value;
            }
            else
            {
                firstConversationElement = "1internat";
            }

            // Each param's x and y are cast to int, which truncates them; for example (146346.7,
            // 86340.2) becomes (146346, 86340).
            Vector2Int[] customValue = customParams.Select(p => new Vector2Int((int)p.x, (int)p.y)).ToArray();

            Vector2Int fireLocation = new Vector2Int(0, 0);
            try
            {
                // Takes the first fire cell inside the map range. Any exception here, including an
                // empty result that makes the indexer throw, falls back to a random road point.
                fireLocation = GridLocationProvider.FireCellsInMapRange(customValue).ToArray()[0];
                this.startingLocation = GridLocationProvider.GetLocationBaseOnPosition(fireLocation, GameManager.instance.GridsParent.FireGrid.CellSize);
            }
            catch (System.Exception)
            {
                Debug.LogWarning("preventym fail to spawn and random to road to spawn");
                CityLocationProvider cityLocationProvider = new CityLocationProvider(GameManager.instance.CityArea, null);
                this.startingLocation = cityLocationProvider.GetPOI(PoiType.ROAD);
            }

            // Same insert-or-overwrite as in FindPositions, because this path does not call
            // FindPositions.
            IncidentSpawner spawner = GameManager.instance.IncidentSpawner;
            if (spawner.locationCluster.ContainsKey(this.protestCallId))
            {
                spawner.locationCluster[this.protestCallId] = this.startingLocation;
            }
            else
            {
                spawner.locationCluster.Add(this.protestCallId, this.startingLocation);
            }

            // Recomputes the derived values for the defaults and replaces protestIncident with a
            // fresh response before StartEvent hands it to the actions.
            this.InitializeVariables();

            // useCampaignOption is already true here, so StartEvent takes the normal path.
            this.StartEvent();

            var secondCallId = Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestCampaignEventConfig.secondCallId;
            // The second call waits one third of the duty time; for example, a duty time of 90
            // gives a delay of 30.
            var waitToStart = Utils.WaitByGameplayTime(TimeController.DutyTime / 3f);
            // When the second call starts, ChangeKeepSpawningBehavior switches the spawner to the
            // aggressive set.
            this.EnqueueEvent(new StartCallEventAction(
                secondCallId,
                null,
                "1",
                waitToStart,
                true,
                false,
                onCallStarted: this.ChangeKeepSpawningBehavior));


            return base.InitParams(customParams);
        }

        private void ChangeKeepSpawningBehavior()
        {
            // Switches to the aggressive incident set, whatever the original behaviour was.
            this.incidentToSpawnId = $"{this.eventId}{"_aggressive"}";

            // The large-crowd values also overwrite maxDistanceToSpawnIncidents and
            // policeUnitInfluence. The influence map keeps its old police weight, because only
            // InitializeVariables rebuilds it.
            float delay = this.GetDelayBetweenIncident("many_large");

            this.EnqueueKeepSpawningIncidentsEventAction(delay);
        }

        private void EnqueueKeepSpawningIncidentsEventAction(float delayBetweenIncident)
        {
            // Stops the previous spawner so that only one spawner adds incidents at a time.
            if (this.keepSpawningIncidentsEventAction != null)
            {
                this.keepSpawningIncidentsEventAction.StopSpawningIncidents();
            }

            // Takes protestIncident by ref so new incidents are placed around the main incident,
            // within maxDistanceToSpawnIncidents.
            this.keepSpawningIncidentsEventAction = new KeepSpawningIncidentsEventAction(this.incidentsToSpawnList[this.incidentToSpawnId], ref this.protestIncident, delayBetweenIncident, maxDistanceToSpawnIncident: this.maxDistanceToSpawnIncidents);
            // Sets the spawn chance once right away; CheckSquads keeps it updated afterwards.
            this.SetChanceToSpawn(this.keepSpawningIncidentsEventAction);
            this.EnqueueEvent(this.keepSpawningIncidentsEventAction);
        }

        protected override void OnStopScenario()
        {
            // Stops the looping sound before the base scenario cleanup runs.
            if (this.protestSound != null)
            {
                this.protestSound.OnStopScenario();
            }

            // Force-solves the main incident with all its parts so it does not outlive the
            // scenario.
            if (this.protestIncident.responseObject != null)
            {
                this.protestIncident.responseObject.AutoSolve(finishType: ForceFinishType.SOLVE_ALL);
            }

            base.OnStopScenario();
        }

        private void AssignProtestIncident()
        {
            // Callback for WaitForCallSceneEventAction; it takes the incident from the scene that
            // is currently open in the call window.
            this.protestIncident.responseObject = GameManager.instance.incidentInfo.CallWindow.currentConversationScene.incident;
        }

        private IEnumerator CheckSquads()
        {
            // Waits until an incident exists, then until it has at least one scene, because
            // SetChanceToSpawn reads scenes[0].
            yield return new WaitUntil(() => this.protestIncident != null && this.protestIncident.responseObject != null);

            while (this.protestIncident.responseObject == null || this.protestIncident.responseObject.scenes.IsNullOrEmpty())
            {
                yield return null;
            }

            // Recomputes the spawn chance every checkInterval and ends once the incident is gone.
            while (this.protestIncident.responseObject != null)
            {
                if (this.keepSpawningIncidentsEventAction != null)
                {
                    this.SetChanceToSpawn(this.keepSpawningIncidentsEventAction);
                }

                yield return Utils.WaitByGameplayTime(this.checkInterval);
            }
        }

        private void SetChanceToSpawn(KeepSpawningIncidentsEventAction keepSpawningIncidentsEventAction)
        {
            // No incident means there are no units to count, so the current chance is left as it
            // is.
            if (this.protestIncident.responseObject == null)
            {
                return;
            }

            try
            {
                float sumInfluence = 0;
                // Onsite units of the first scene count fully, each multiplied by its type's
                // weight.
                sumInfluence +=
                    this.protestIncident.responseObject.scenes[0].Onsite.units.Count(s => s.Squad.Type == ManagementObject.ObjectType.FIRE) * this.influence[ManagementObject.ObjectType.FIRE];
                sumInfluence +=
                    this.protestIncident.responseObject.scenes[0].Onsite.units.Count(s => s.Squad.Type == ManagementObject.ObjectType.POLICE) * this.influence[ManagementObject.ObjectType.POLICE];
                sumInfluence +=
                    this.protestIncident.responseObject.scenes[0].Onsite.units.Count(s => s.Squad.Type == ManagementObject.ObjectType.MEDICAL) * this.influence[ManagementObject.ObjectType.MEDICAL];

                // Units still on the way count only once IsInCaughtRange is true for the first
                // scene's position.
                sumInfluence +=
                    this.protestIncident.responseObject.scenes[0].unitsOnWay.Count(
                        s => s.IsInCaughtRange(this.protestIncident.responseObject.scenes[0].transform.position) && s.Squad.Type == ManagementObject.ObjectType.FIRE) * this.influence[ManagementObject.ObjectType.FIRE];
                sumInfluence +=
                    this.protestIncident.responseObject.scenes[0].unitsOnWay.Count(
                        s => s.IsInCaughtRange(this.protestIncident.responseObject.scenes[0].transform.position) && s.Squad.Type == ManagementObject.ObjectType.POLICE) * this.influence[ManagementObject.ObjectType.POLICE];
                sumInfluence +=
                    this.protestIncident.responseObject.scenes[0].unitsOnWay.Count(
                        s => s.IsInCaughtRange(this.protestIncident.responseObject.scenes[0].transform.position) && s.Squad.Type == ManagementObject.ObjectType.MEDICAL) * this.influence[ManagementObject.ObjectType.MEDICAL];

                // More influence lowers the chance toward the configured base. For example, with a
                // police weight of 0.2, three police onsite plus one in range give a sum of 0.8;
                // with a base of 0.3 the chance is 1 - 0.8 × 0.7 = 0.44. With no units the chance
                // is 1, and any sum of 1 or more gives exactly the base.
                keepSpawningIncidentsEventAction.chanceToSpawn =
                    1f - (Mathf.Clamp(sumInfluence, 0, 1)) * (1f - Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.baseChanceToSpawnIncident);
                Debug.LogFormat("KeepSpawningIncidentsEventAction chanceToSpawn : {0}", keepSpawningIncidentsEventAction.chanceToSpawn);
            }
            catch (System.Exception e)
            {
                // Any failure while counting ends the protest by force-solving its incident.
                Debug.LogError("failed to set protest, autosolving incident...");
                Debug.LogError(e);
                this.protestIncident.responseObject.AutoSolve(finishType: ForceFinishType.SOLVE_ALL);
                return;
            }
        }

        private string GetIncidentToSpawnId(string behaviour)
        {
            // Maps the behaviour key to an incident-set id, for example "beh_dontknow" to eventId
            // + "_dontknow". Unknown keys are logged and give an empty string.
            switch (behaviour)
            {
                case "beh_peacefull":
                    return $"{eventId}{"_peacefull"}";
                case "beh_dontknow":
                    return $"{eventId}{"_dontknow"}";
                case "beh_aggressive":
                    return $"{eventId}{"_aggressive"}";
            }

            Debug.LogErrorFormat("No value: {0} in dictionary", behaviour);
            return string.Empty;
        }

        private string GetSoundToPlay(string behaviour)
        {
            // Only the aggressive behaviour gets its own sound; "beh_dontknow" and any other key
            // use the peaceful one.
            switch (behaviour)
            {
                case "beh_aggressive":
                    return "riot_aggressive";
            }

            return "riot_peaceful";
        }

        private Vector3? FindEndPosition(Location startingPosition)
        {
            Location endLocation = null;
            // Asks for a road point at the configured distance up to 100 times and stops at the
            // first hit.
            for (int i = 0; i < 100; i++)
            {
                endLocation = GameManager.instance.CityArea.GetPoiOfTypeWithDistanceFromPosition(
                    PoiType.ROAD,
                    startingPosition.position,
                    Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.distanceFromStartPositionToEndPosition);
                if (endLocation != null)
                {
                    break;
                }
            }

            if (endLocation != null)
            {
                return endLocation.position;
            }

            // Returns null when all attempts fail; callers turn this into a missing end or a false
            // result.
            return null;
        }

        private string GetEndPositionDialog(ref Vector3 endLocation, Vector3 startingPosition)
        {
            // The int overload returns 0, 1 or 2.
            int random = Random.Range(0, 3);

            if (random > 2)
            {
                endLocation = Vector3.zero;
                return "moving_no";
            }

            // A roll of 2 keeps the found end as an unnamed destination.
            if (random > 1)
            {
                return "moving_location";
            }

            // Rolls of 0 or 1 describe the end by compass direction; for example, an end minus
            // start of (3, 0, -5) gives "moving_south".
            Vector3 direction = endLocation - startingPosition;
            float directionLength = direction.magnitude;
            var normalizedDirection = direction / directionLength;

            return this.GetStringDirection(normalizedDirection);
        }

        private string GetStringDirection(Vector3 direction)
        {
            // Only x and z are compared and y is ignored; when the two are equal, the result is
            // east or west.
            if (Mathf.Abs(direction.x) < Mathf.Abs(direction.z))
            {
                return direction.z >= 0 ? "moving_north" : "moving_south";
            }

            return direction.x >= 0 ? "moving_east" : "moving_west";
        }

        private bool DirectionFromString(string dirString, Location startingPos)
        {
            Vector3? offset = null;
            Vector3? endLocation = null;

            // Turns a movement key into endPosition and reports whether it could be resolved.
            switch (dirString)
            {
                // Standing still always succeeds and clears any end.
                case "moving_no":
                    this.endPosition = Vector3.zero;
                    return true;
                // A failed search falls out of the switch with a null offset and therefore returns
                // false.
                case "moving_location":
                    endLocation = this.FindEndPosition(startingPos);
                    if (endLocation != null)
                    {
                        this.endPosition = endLocation.Value;
                        return true;
                    }
                    break;
                case "moving_east":
                    // Compass keys move a search point by the configured distance along the x or z
                    // axis.
                    offset = new Vector3(Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.distanceFromStartPositionToEndPosition, 0, 0);
                    break;
                case "moving_west":
                    offset = new Vector3(-1 * Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.distanceFromStartPositionToEndPosition, 0, 0);
                    break;
                case "moving_north":
                    offset = new Vector3(0, 0, Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.distanceFromStartPositionToEndPosition);
                    break;
                case "moving_south":
                    offset = new Vector3(0, 0, -1 * Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.distanceFromStartPositionToEndPosition);
                    break;
            }

            // Unknown keys give false, so FindPositions chooses a random end instead.
            if (offset == null)
            {
                return false;
            }

            // The end is a road point at the configured distance from the shifted point, not the
            // shifted point itself; with a distance of 200, "moving_east" searches around start +
            // (200, 0, 0).
            endLocation = this.FindEndPosition(new Location(null, startingPos.position + offset.Value));
            if (endLocation != null)
            {
                this.endPosition = endLocation.Value;
                return true;
            }

            return false;
        }

        public void FillPossibleOutcome()
        {
            // These lists are the allowed keys for each answer; the same strings are matched in
            // the switch statements below.
            this.possibleOutcome.Add("where", new List<string>()
            {
                "w_main_street",
                "w_regular_street",
                "w_building"
            });
            this.possibleOutcome.Add("moving", new List<string>()
            {
                "moving_east",
                "moving_west",
                "moving_north",
                "moving_south",
                "moving_location",
                "moving_no"
            });
            this.possibleOutcome.Add("how_many", new List<string>() { "many_small", "many_medium", "many_large" });
            this.possibleOutcome.Add("behaviour", new List<string>() { "beh_peacefull", "beh_dontknow", "beh_aggressive" });
        }

        private Location FindStartPosition(ref string randomStartPosition)
        {
            // Unknown keys are logged and return null, which FindPositions turns into
            // startPositionExist = false.
            switch (randomStartPosition)
            {
                case "w_main_street":
                case "w_regular_street":
                    // Both street answers pick any road point; the answer is then relabelled by
                    // road class, 29 or less meaning "w_regular_street" and anything higher
                    // "w_main_street".
                    Location location = GameManager.instance.CityArea.GetPoiOfType(PoiType.ROAD);
                    randomStartPosition = location.road.roadClass <= 29 ? "w_regular_street" : "w_main_street";
                    return location;
                case "w_building":
                    return GameManager.instance.CityArea.GetPoiOfType(PoiType.BUILDING);
            }

            Debug.LogErrorFormat("No value: {0} in dictionary", randomStartPosition);
            return null;
        }

        private float GetDelayBetweenIncident(string howMany)
        {
            // Besides returning the delay, each case also sets the spawn radius and the police
            // weight for that crowd size.
            switch (howMany)
            {
                case "many_small":
                    this.maxDistanceToSpawnIncidents = Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestEventMaxDistanceFromMainIncidentConfig.many_small;
                    this.policeUnitInfluence = Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestEventPoliceInfluenceConfig.many_small;
                    return Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestEventDelayBetweenIncidentsConfig.many_small;
                case "many_medium":
                    this.maxDistanceToSpawnIncidents = Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestEventMaxDistanceFromMainIncidentConfig.many_medium;
                    this.policeUnitInfluence = Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestEventPoliceInfluenceConfig.many_medium;
                    return Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestEventDelayBetweenIncidentsConfig.many_medium;
                case "many_large":
                    this.maxDistanceToSpawnIncidents = Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestEventMaxDistanceFromMainIncidentConfig.many_large;
                    this.policeUnitInfluence = Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestEventPoliceInfluenceConfig.many_large;
                    return Singleton<Config>.instance.devConfig.eventConfig.protestEventConfig.protestEventDelayBetweenIncidentsConfig.many_large;
            }

            // An unknown size returns a delay of 0 and leaves the radius and weight fields
            // unchanged.
            Debug.LogErrorFormat("No value: {0} in dictionary", howMany);
            return 0;
        }

        private void InitializeVariables()
        {
            // Has to run before the influence map is built, because it sets policeUnitInfluence.
            this.delayBetweenIncident = this.GetDelayBetweenIncident(this.howMany);
            this.incidentToSpawnId = this.GetIncidentToSpawnId(this.behavior);

            this.influence = new Dictionary<ManagementObject.ObjectType, float>()
            {
                {ManagementObject.ObjectType.POLICE, this.policeUnitInfluence},
                {ManagementObject.ObjectType.MEDICAL, 0f},
                {ManagementObject.ObjectType.FIRE, 0f},
            };

            // Rebuilds the answers from the current fields, replacing the entries that
            // FindPositions may have written earlier.
            this.planedAnswered = new NiceDictionary<string, string>()
            {
                {"where", this.randomStartPosition},
                {"moving", this.randomEndPosition},
                {"how_many", this.howMany},
                {"behavior", this.behavior}
            };

            // A new response object, so actions created later no longer share the previous
            // incident reference.
            this.protestIncident = new CoroutineResponse<Incident>();
        }

        public override bool CheckPrerequisites()
        {
            // Rejects the event if the call cannot be spawned now or if FindPositions found no
            // start or no end.
            if (!GameManager.instance.ScenarioConversations.CanSpawnCall(this.protestCallId) || !this.endPositionExist || !this.startPositionExist)
            {
                return false;
            }

            return base.CheckPrerequisites();
        }

        public override int GetCallCount()
        {
            return 1;
        }
    }
}
