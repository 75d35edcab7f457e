/*
 * Defines the base for scripted scenario events, each of which runs a queue of actions one at a
 * time on the shared CoroutineRunner. A static factory maps string ids to concrete subclasses, and
 * GetEventById caches the instances per duty in a static dictionary. On construction an event
 * builds weighted sets of incident types from incident tags that contain its id or id-plus-suffix.
 * When calls are not answered and a call id is given, it also starts loading its conversation
 * asynchronously. Callers enqueue actions, then call RunScenarioEvent; StopScenarioEvent and
 * UnhookFromStaticEvents tear the event down, and the answer helpers resolve parameters from
 * supplied answers, random outcomes or defaults.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.EventActions;
using com.drarezo.operator112.gamelogic.scenarios.Events;
using com.drarezo.operator112.gamelogic.scenarios.Events.PandemicEvents;
using com.drarezo.operator112.gamelogic.scenarios.Events.WaterEvents;
using com.drarezo.operator112.gamelogic.scenarios.Events.ZombieEvents;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using System;
using System.Linq;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios
{

    public abstract class ScenarioEvent : ICallSource
    {
        /// <summary>
        /// Cache keyed by the id passed to GetEventById, so repeated requests return the same
        /// instance. RestartInitializedScenarioDictionary swaps it for a new empty dictionary.
        /// </summary>
        public static NiceDictionary<string, ScenarioEvent> InitializedScenarioEvents = new NiceDictionary<string, ScenarioEvent>();

        public string eventId { get; protected set; }
        /// <summary>
        /// When an override returns true, GetEventById skips the cache and builds a new instance on
        /// every request.
        /// </summary>
        public virtual bool DontSave { get { return false; } }

        #region Execute events on this queue, sequentally
        /// <summary>
        /// Filled by EnqueueEvent(s) and drained front to back by ScenarioEventCoroutine. Actions
        /// still waiting here are unhooked by UnhookFromStaticEvents.
        /// </summary>
        private readonly Queue<IEventAction> eventActionQueue = new Queue<IEventAction>();
        protected new Coroutine coroutine;
        /// <summary>
        /// Sum of GetCallCount over every action ever enqueued; dequeuing does not lower it. For
        /// example, enqueueing actions that report 2 and 3 calls gives 5.
        /// </summary>
        private int totalCallsCount;
        #endregion

        /// <summary>
        /// The action most recently dequeued. It is kept after it leaves the queue so
        /// UnhookFromStaticEvents can still reach it.
        /// </summary>
        private IEventAction actionToRun;

        #region Coroutines used for each running event
        /// <summary>
        /// Every non-null action coroutine started by the main loop, so StopScenarioEvent can stop
        /// them all. Nothing in this class removes entries.
        /// </summary>
        protected List<Coroutine> actionCoroutines = new List<Coroutine>();
        #endregion

        #region incidents to spawn
        /// <summary>
        /// One weighted set per tag id: the bare event id first, then id plus each suffix in the
        /// order found. Filled by FillIncidentToSpawn.
        /// </summary>
        protected NiceDictionary<string, WeightedSet<IncidentType>> incidentsToSpawnList = new NiceDictionary<string, WeightedSet<IncidentType>>();
        #endregion
        /// <summary>
        /// Candidate values per answer name, read by ChooseFromAnswersOrRandom when no supplied
        /// answer matches.
        /// </summary>
        protected NiceDictionary<string, List<string>> possibleOutcome = new NiceDictionary<string, List<string>>();

        /// <summary>
        /// Copied from level data in the constructor. When false and a call id is given, the
        /// conversation is preloaded.
        /// </summary>
        protected bool answerCalls;

        /// <summary>
        /// Stays null until LoadEventConversation succeeds, which happens some frames after the
        /// constructor returns.
        /// </summary>
        protected Conversation eventConversation;
        protected EventParam[] answers;

        protected NiceDictionary<string, string> planedAnswered;

        public abstract void StartEvent();

        /// <summary>
        /// Reads GameManager incident types and level data directly, so both must already be
        /// available whenever an event is constructed.
        /// </summary>
        protected ScenarioEvent(string eventId = null, string callId = null)
        {
            this.eventId = eventId;
            if (eventId != null) FillIncidentToSpawn(eventId);
            answerCalls = LevelDataHelper.GetLevelData().answerCalls;
            if (!answerCalls && callId != null)
            {
                // Loading only starts here; the constructor returns before eventConversation is
                // set.
                CoroutineRunner.instance.StartCoroutine(LoadEventConversation(callId));
            }
        }

        /// <summary>
        /// Logs the duty number for each creation. An unknown id logs an error and returns null,
        /// and GetEventById then caches nothing.
        /// </summary>
        private static ScenarioEvent NewScenario(string id, EventParam[] answers)
        {
            Debug.LogFormat("<color=red>Scenario event</color> : {0} initialized on duty {1}", id, LevelDataHelper.DutyNumber);
            // Several ids share one class and differ only in arguments. "event_backup" and
            // "event_backup_notCheckPrerequisites" pass false and true to BackupEvent, and the
            // three full-hospital ids pass different flag pairs. Most call ids are read from the
            // dev event config.
            switch (id)
            {
                case "event_earthquake":
                    return new EarthquakeEvent(id);
                case "event_bigfire":
                    return new BigFireEvent(id, Config.instance.devConfig.eventConfig.bigFireConfig.callId, answers);
                case "campaign_story1":
                    return new Story1Event(id);
                case "event_tornado":
                    return new TornadoEvent(id, Config.instance.devConfig.eventConfig.tornadoEventConfig.callId, answers);
                case "event_train_crash":
                    return new TrainCrashEvent(id, Config.instance.devConfig.eventConfig.trainCrashEventConfig.callId);
                case "event_planecrash":
                    return new PlaneCrashEvent(id, Config.instance.devConfig.eventConfig.planeCrashEventConfig.planeCrashCallId);
                case "event_nuclearwaste":
                    return new NuclearwasteEvent(id);
                case "event_concert":
                    return new ConcertEvent(id);
                case "campaign_bigfire":
                    return new CampaignBigFireEvent(id, "c_sm_areafire");
                case "event_blackout":
                    return new BlackoutEvent(id, Config.instance.devConfig.eventConfig.blackoutEventConfig.callId, answers);
                case "event_popularity_change":
                    return new ChangePopularityEvent(id);
                case "event_protest":
                    return new ProtestEvent(id, Config.instance.devConfig.eventConfig.protestEventConfig.callId, answers);
                case "event_gunfight":
                    return new GunfightEvent(id, Config.instance.devConfig.eventConfig.gunfightEventConfig.callId, answers);
                case "event_spill":
                    return new SpillEvent(id, Config.instance.devConfig.eventConfig.spillEventConfig.callId);
                case "event_backup":
                    return new BackupEvent(id, Config.instance.devConfig.eventConfig.backupEventConfig.callId, false, answers);
                case "event_backup_notCheckPrerequisites":
                    return new BackupEvent(id, Config.instance.devConfig.eventConfig.backupEventConfig.callId, true, answers);
                case "event_bus":
                    return new BusEvent(id, Config.instance.devConfig.eventConfig.busEventConfig.callId);
                case "event_traffic":
                    return new TrafficEvent(id, Config.instance.devConfig.eventConfig.trafficEventConfig.callId);
                case "event_construction":
                    return new ConstructionEvent("event_blackout", Config.instance.devConfig.eventConfig.constructionEventConfig.callId);
                case "event_evacuation":
                    return new EvacuationEvent(id, Config.instance.devConfig.eventConfig.evacuationEventConfig.callId, answers);
                case "event_vip":
                    return new VipEvent(id, false, Config.instance.devConfig.eventConfig.vipEventConfig.callId);
                case "event_pre_vip":
                    return new VipEvent("event_vip", true, "c_pre_vip");
                case "event_final_chase":
                    return new FinalChaseEvent(id, Config.instance.devConfig.eventConfig.finalChaseEventConfig.callId);
                case "event_spawn_incident_on_start":
                    return new SpawnIncidentsOnEventStart(id);
                case "event_tutorial_call":
                    return new TutorialCallEvent();
                case "event_any_calls_generator":
                    return new AnyCallGenerator();
                case "event_water_landing":
                    return new WaterLandingEvent(id, answers);
                case "event_water_sinkingship":
                    return new SinkingShipEvent(id, answers);
                case "event_flood":
                    return new FloodEvent(id);
                case "event_tsunami":
                    return new TsunamiEvent(id, answers);
                case "event_heavy_rain":
                    return new HeavyRainEvent(id, answers);
                case "event_arrival_unit":
                    return new ArrivalUnitEvent("event_arrival_unit", Config.instance.devConfig.eventConfig.arrivalEventEventConfig.callId);
                case "event_full_hospitalStart":
                    return new FullHospitalEvent(id, true, false);
                case "event_full_hospitalStart2":
                    return new FullHospitalEvent(id, true, true);
                case "event_full_hospitalEnd":
                    return new FullHospitalEvent(id, false, true);
                case "event_arrival_unit_generic":
                    return new GenericUnitArrivalEvent(id);
                case "event_horde":
                    return new HordeEvent(id, answers);
                case "event_inf_attack":
                    return new InfectedAttackEvent(id, answers);
                case "event_zone":
                    return new EventZone(id, answers, Config.instance.devConfig.eventConfig.eventZoneEventConfig.callId);
                case "event_zone_LastStation":
                    return new EventZone(id, answers, Config.instance.devConfig.eventConfig.eventZoneEventConfig.LastStationCallId);
            }
            Debug.LogErrorFormat("No event with id: {0}", id);
            return null;
        }

        /// <summary>
        /// The call count is added before queuing. While the main coroutine runs, its loop picks up
        /// newly queued actions; once it has finished, they wait until StartScenarioEventCoroutine
        /// runs again.
        /// </summary>
        public void EnqueueEvent(IEventAction evt)
        {
            totalCallsCount += evt.GetCallCount();
            eventActionQueue.Enqueue(evt);
        }

        public void EnqueueEvents(params IEventAction[] evt)
        {
            for (int i = 0; i < evt.Length; i++)
            EnqueueEvent(evt[i]);
        }

        /// <summary>
        /// Public static list of event id strings, kept separately from the switch in NewScenario.
        /// </summary>
        public static List<string> eventsIds = new List<string>()
                {
                    "event_earthquake",
                    "event_bigfire",
                    "campaign_story1",
                    "event_tornado",
                    "event_train_crash",
                    "event_planecrash",
                    "event_nuclearwaste",
                    "event_concert",
                    "campaign_bigfire",
                    "event_blackout",
                    "event_popularity_change",
                    "event_protest",
                    "event_gunfight",
                    "event_spill",
                    "event_backup",
                    "event_bus",
                    "event_traffic",
                    "event_construction",
                    "event_evacuation",
                    "event_vip",
                    "event_final_chase",
                    "event_spawn_incident_on_start",
                    "event_pre_vip",
                    "event_tutorial_call",
                    "event_water_landing",
                    "event_water_sinkingship",
                    "event_flood",
                    "event_tsunami",
                    "event_heavy_rain",
                    "event_arrival_unit",
                    "event_full_hospital",
                    "event_inf_attack",
                    "event_zone"
                };

        /// <summary>
        /// Entry point for subclasses that learn their call id after construction; the result lands
        /// in eventConversation.
        /// </summary>
        public void StartCoroutineLoadEventConversation(string callId)
        {
            CoroutineRunner.instance.StartCoroutine(LoadEventConversation(callId));
        }

        /// <summary>
        /// The loader fills the CoroutineResponse. Only a non-null, non-failed response carrying a
        /// conversation replaces eventConversation; otherwise a warning is logged and the previous
        /// value stays.
        /// </summary>
        private IEnumerator LoadEventConversation(string callId)
        {
            var c = new CoroutineResponse<IncidentInstance>();

            yield return GameManager.instance.ScenarioConversations.LoadConversationByID(callId, c);
            if (c.responseObject != null && !c.responseObject.Failed && c.responseObject.conversation != null)
            {
                eventConversation = c.responseObject.conversation;
            }
            else
            {
                Debug.LogWarningFormat("Failed to load call: '{0}'", callId);
            }
        }

        /// <summary>
        /// The base allows every event; subclasses override this to gate starting.
        /// </summary>
        public virtual bool CheckPrerequisites()
        {
            return true;
        }

        public virtual void FindPositions()
        {

        }

        public void RunScenarioEvent()
        {
            StartScenarioEventCoroutine();
        }

        /// <summary>
        /// OnStopScenario runs before any coroutine is stopped. This neither clears the queue nor
        /// unhooks static events; UnhookFromStaticEvents does that separately.
        /// </summary>
        public void StopScenarioEvent()
        {
            OnStopScenario();
            if (coroutine != null)
            {
                CoroutineRunner.instance.StopCoroutine(coroutine);
            }
            else
            {
                Debug.LogErrorFormat("Main Coroutine from scenario event {0} is null, this shouldn't happen", eventId);
            }
            // Stops every recorded action coroutine, including ones that have already finished.
            foreach (Coroutine coroutine in actionCoroutines)
            {
                CoroutineRunner.instance.StopCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Reaches only the current action and the ones still queued. Actions dequeued before the
        /// current one are not touched.
        /// </summary>
        public virtual void UnhookFromStaticEvents()
        {
            if (actionToRun != null) actionToRun.UnhookStaticEvent();

            foreach (var eventAction in eventActionQueue)
            {
                eventAction.UnhookStaticEvent();
            }
        }

        protected virtual void OnStopScenario()
        {
        }

        /// <summary>
        /// The base returns the same instance unchanged, so a call can be chained directly after
        /// GetEventById.
        /// </summary>
        public virtual ScenarioEvent InitParams(params EventParam[] customParams)
        {
            return this;
        }

        //This class is not used to initialize the event stuff, so the planedAnswer is null in this class
        //to get this to work in all scenarios this function have to be override and first the base one
        //need to call base.OverrideAnswers
        public virtual void OverrideAnswers(EventParam[] answers)
        {
            // Only names already present in planedAnswered get new values. Unknown names are
            // ignored, and null answers or an empty dictionary make this a no-op.
            if (planedAnswered != null && planedAnswered.Count > 0 && answers != null)
            {
                foreach (var ev in answers)
                {
                    if (planedAnswered.ContainsKey(ev.name))
                    {
                        planedAnswered[ev.name] = ev.value;
                    }
                }
            }
        }

        /// <summary>
        /// Runs each queued action in order, and can block on one action before starting the next.
        /// </summary>
        IEnumerator ScenarioEventCoroutine()
        {
            while (eventActionQueue.Count > 0)
            {
                actionToRun = eventActionQueue.Dequeue();

                // Whatever the action supplies as its delay is yielded as-is before Execute.
                yield return actionToRun.DelayBeforeExecution;

                actionToRun.Execute();

                if (actionToRun.ActionCoroutine != null)
                {
                    actionCoroutines.Add(actionToRun.ActionCoroutine);
                }

                // Blocks the loop until the action's coroutine ends. If ActionCoroutine is null,
                // yielding it waits only one frame.
                if (actionToRun.WaitForFinish)
                {
                    yield return actionToRun.ActionCoroutine;
                }
            }

            // Adds one extra frame after the queue empties before the coroutine ends.
            yield return null;
        }

        /// <summary>
        /// Stopping the old coroutine first keeps a single loop draining the queue. The queue is
        /// not reset, so a restart continues with the remaining actions.
        /// </summary>
        protected void StartScenarioEventCoroutine()
        {
            if (coroutine != null)
            {
                CoroutineRunner.instance.StopCoroutine(coroutine);
            }
            coroutine = CoroutineRunner.instance.StartCoroutine(ScenarioEventCoroutine());
        }

        /// <summary>
        /// A cached id returns the stored instance and ignores the answers argument. A first
        /// request builds through NewScenario, then logs an analytics event whenever
        /// GameStateManager exists, even if creation returned null, and caches the result unless it
        /// is null or DontSave.
        /// </summary>
        public static ScenarioEvent GetEventById(string id, EventParam[] answers = null)
        {
            ScenarioEvent scenarioEvent = null;
            if (!InitializedScenarioEvents.ContainsKey(id))
            {
                scenarioEvent = NewScenario(id, answers);

                if (GameStateManager.instance != null)
                    GameStateManager.instance.GaV4.LogEvent(
                        "Events",
                        "started-" + LevelDataHelper.GameModeString,
                        id,
                        LevelDataHelper.DutyNumber);

                if (scenarioEvent != null && !scenarioEvent.DontSave)
                    InitializedScenarioEvents.Add(id, scenarioEvent);
            }
            else scenarioEvent = InitializedScenarioEvents[id];

            return scenarioEvent;
        }

        /// <summary>
        /// Each pass collects incident types having a tag that contains the current id, parses
        /// popularityInEvent from the first such tag, and weights by its absolute value. For
        /// suffixes ["_a","_b"] on "event_x", the passes use "event_x", "event_x_a", "event_x_b".
        /// Because matching uses Contains, the bare-id set also takes suffixed incidents.
        /// </summary>
        protected void FillIncidentToSpawn(string eventId)
        {
            string localEventId = eventId;

            string[] suffixs = FindEventSuffixs();

            for (int i = 0; i < suffixs.Length + 1; i++)
            {
                // Weight is the absolute popularity, so a parsed -3 and a parsed 3 count equally.
                var wSet = new WeightedSet<IncidentType>(p => Mathf.Abs(p.popularityInEvent));

                foreach (KeyValuePair<string, IncidentType> townIncident in GameManager.instance.IncidentTypes.incidentTypes)
                {
                    if (townIncident.Value.tag.Where(tag => tag.Contains(localEventId)).ToList().Count > 0)
                    {
                        string tag = townIncident.Value.tag.Find(x => x.Contains(localEventId));

                        // Written onto the shared IncidentType object, so a later pass or another
                        // event rewrites this value.
                        townIncident.Value.popularityInEvent = ParsedIncidentTags.GetValueOutOfTag(tag);

                        wSet.Add(townIncident.Value);
                    }
                }

                // The first id that matches no incident ends the loop, so every later suffix is
                // skipped.
                if (wSet.Count == 0) break;

                incidentsToSpawnList.Add(localEventId, wSet);

                // On the last pass i equals suffixs.Length, so the id is left unchanged and the
                // loop ends.
                if (i < suffixs.Length)
                {
                    localEventId = $"{eventId}{suffixs[i]}";
                }
            }

            if (incidentsToSpawnList.Count == 0)
                Debug.LogWarningFormat("No incident is assigned to event: {0}", eventId);

            if (Config.instance.devConfig.eventConfig.printIncidentsWhichEventWillSpawn)
                PrintIncidentToSpawn();
        }

        /// <summary>
        /// Collects distinct suffixes from tags containing eventId plus "_". Each tag loses its
        /// leading eventId.Length characters and then its value part via ParsedIncidentTags. Order
        /// follows the incident dictionary and tag order.
        /// </summary>
        private string[] FindEventSuffixs()
        {
            List<string> suffixs = new List<string>();
            foreach (KeyValuePair<string, IncidentType> townIncident in GameManager.instance.IncidentTypes.incidentTypes)
            {
                if (townIncident.Value.tag.Any(tag => tag.Contains($"{eventId}_")))
                {
                    var tags = townIncident.Value.tag.Where(tag => tag.Contains($"{eventId}_")).ToArray();
                    for (int i = 0; i < tags.Length; i++)
                    {
                        tags[i] = tags[i].Remove(0, eventId.Length);
                        tags[i] = ParsedIncidentTags.GetTagWithoutValue(tags[i]);

                        if (!suffixs.Contains(tags[i]))
                        {
                            suffixs.Add(tags[i]);
                        }
                    }
                }
            }
            return suffixs.ToArray();
        }

        /// <summary>
        /// Debug listing of each set's key and incident ids, switched on by the dev event config.
        /// </summary>
        private void PrintIncidentToSpawn()
        {
            foreach (string id in incidentsToSpawnList.Keys)
            {
                Debug.LogFormat("New WeightedSet created, with id: {0}", id);
                foreach (var incident in incidentsToSpawnList[id].Elements)
                    Debug.Log(incident.id);
            }
        }

        /// <summary>
        /// Virtual so that a subclass can report a count other than the queued total.
        /// </summary>
        public virtual int GetCallCount()
        {
            return totalCallsCount;
        }

        /// <summary>
        /// Restart the dictionary on the duty start
        /// </summary>
        public static void RestartInitializedScenarioDictionary()
        {
            Debug.Log("InitializedScenarioEvents dictionary cleared");
            InitializedScenarioEvents = new NiceDictionary<string, ScenarioEvent>();
        }

        /// <summary>
        /// Returns the value of the first supplied answer with this name. Otherwise it returns a
        /// random entry from possibleOutcome for the name, and failing both an empty string. For
        /// example, with no answers and outcomes ["a","b"], the result is "a" or "b".
        /// </summary>
        public string ChooseFromAnswersOrRandom(string name, EventParam[] answers)
        {
            if (!answers.IsNullOrEmpty())
            {
                foreach (var answer in answers)
                {
                    if (answer.name == name)
                    {
                        return answer.value;
                    }
                }
            }

            if (this.possibleOutcome.ContainsKey(name) && !this.possibleOutcome[name].IsNullOrEmpty())
            {
                return this.possibleOutcome[name].RandomElement();
            }
            return string.Empty;
        }
        /// <summary>
        /// Same first-match lookup over the answers, but falls back to the caller's predefined
        /// value instead of a random outcome.
        /// </summary>
        public string ChooseFromAnswersOrPredefined(string name, EventParam[] answers, string predefined)
        {
            if (!answers.IsNullOrEmpty())
            {
                foreach (var answer in answers)
                {
                    if (answer.name == name)
                    {
                        return answer.value;
                    }
                }
            }
            return predefined;
        }
    }
}
