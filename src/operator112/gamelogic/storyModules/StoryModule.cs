/*
 * Loads story modules from XML and runs them. StoryModuleListData deserializes a list of
 * StoryModule definitions, and each module, once activated, subscribes to GameManager's
 * management-start, duty-start and duty-end events. On management start it activates due
 * objectives, applies scheduled time of day and weather and runs scripts; on duty start it starts
 * the day's scenario events, calls and incidents; on duty end it checks objectives and finishes as
 * completed or failed. Schedules are DutyDays lists counted from the activation duty, with "*"
 * matching every day, and scripts go to a lazily created StoryModuleExecutor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using com.drarezo.utilities;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.gamelogic.storyModules
{
    /// <summary>
    /// Class that represents a list of story modules
    /// </summary>
    [XmlRoot("data")]
    public class StoryModuleListData
    {
        /// <summary>
        /// Each storyModule child of the data root becomes one StoryModule.
        /// </summary>
        [XmlElement("storyModule")]
        public StoryModule[] storyModules;

        public static StoryModuleListData FromXml(string data, string dataFileName)
        {
            // Uses the parser from Serializer.GetVerboseXmlParser, given the file name; the text
            // is encoded as UTF-8 before parsing. A root of another type yields null through the
            // as cast, while malformed XML throws from Deserialize.
            XmlSerializer xmlSerializer = Serializer.GetVerboseXmlParser(typeof(StoryModuleListData), dataFileName);

            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data));

            return xmlSerializer.Deserialize(ms) as StoryModuleListData;
        }

        public static StoryModuleListData FromStreamingAssets(string filePath)
        {
            // The relative path is joined to Application.streamingAssetsPath with a double slash,
            // and the relative path alone is what gets passed on as the file name.
            string dataFilePath = string.Format("{0}//{1}", Application.streamingAssetsPath, filePath);
            string rawFileContent = File.ReadAllText(dataFilePath);
            return StoryModuleListData.FromXml(rawFileContent, filePath); 
        }

        public static StoryModuleListData FromFile(string path)
        {
            string rawFileContent = File.ReadAllText(path);

            return StoryModuleListData.FromXml(rawFileContent,path);
        }
        public static StoryModuleListData FromText(string text)
        {
            // Unlike FromXml, this uses a plain XmlSerializer with no file name.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(StoryModuleListData));

            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(text));

            return xmlSerializer.Deserialize(ms) as StoryModuleListData;

        }
    }

    /// <summary>
    /// UNKNOWN is what a module keeps when it was never activated or was refused because the user
    /// deactivated it.
    /// </summary>
    public enum CompletionState
    {
        UNKNOWN,
        IN_PROGRESS,
        COMPLETED,
        FAILED
    }

    /// <summary>
    /// One story module read from the story-module XML. Activate starts it on the current duty
    /// (day 0); its events, calls, incidents, scripts, weather and time of day then run on the
    /// duty days they list, counted from that duty. It completes when all its objectives are
    /// completed (with none, after its last listed day) and fails as soon as one objective fails.
    /// </summary>
    public class StoryModule
    {
        /// <summary>
        /// Empty subclass used as the element type for events, calls and incidents.
        /// </summary>
        public class ObjectSpecification : DutyObjectSpecification
        {
        }

        [XmlAttribute]
        public string id;

        [XmlAttribute]
        public Priority priority;

        /// <summary>
        /// Completing a terminal module ends the game with the congratulations summary.
        /// </summary>
        [XmlAttribute]
        public bool terminal;

        /// <summary>
        /// Script run by Finish on completion; null or empty runs nothing. The same holds for
        /// actionOnFail on failure.
        /// </summary>
        [XmlAttribute]
        public string actionOnComplete;

        [XmlAttribute]
        public string actionOnFail;

        /// <summary>
        /// Optional; without it the module has no ActiveIf condition, cannot be user-deactivated
        /// and never removes calls.
        /// </summary>
        [XmlElement]
        public FreegameSpecification freegameSpecification;

        /// <summary>
        /// The arrays default to empty; Objectives and Specs also treat a null array as empty.
        /// </summary>
        [XmlElement("objective")]
        public GenericObjective[] objectives = new GenericObjective[0];

        [XmlElement("event")]
        public ObjectSpecification[] events = new ObjectSpecification[0];

        [XmlElement("call")]
        public ObjectSpecification[] calls = new ObjectSpecification[0];

        [XmlElement("incident")]
        public ObjectSpecification[] incidents = new ObjectSpecification[0];

        [XmlElement("scriptedEvent")]
        public ScriptedEvent[] scriptedEvents = new ScriptedEvent[0];

        [XmlElement("weather")]
        public DutyWeatherSpecification[] weather = new DutyWeatherSpecification[0];

        [XmlElement("timeOfDay")]
        public TimeOfDaySpecification[] timeOfDay = new TimeOfDaySpecification[0];

        /// <summary>
        /// Not read from the XML; set by Activate and Finish.
        /// </summary>
        [XmlIgnore]
        public CompletionState CompletionState { get; set; }

        /// <summary>
        /// The duty number of day 0.
        /// </summary>
        [XmlIgnore]
        public int activatedOnDuty;

        /// <summary>
        /// Created on first use through Executor.
        /// </summary>
        private StoryModuleExecutor executor;
        /// <summary>
        /// Events started on the current duty; cleared at each duty start and whenever handlers are
        /// unset, and summed by GetCallCount.
        /// </summary>
        private List<ScenarioEvent> runningEvents = new List<ScenarioEvent>();
        /// <summary>
        /// Set by SetupHandlers so that the next management start runs LOAD_FINISH scripts once,
        /// before its MANAGEMENT scripts.
        /// </summary>
        private bool loadFinishPending;

        private StoryModuleExecutor Executor
        {
            get { return executor ?? (executor = new StoryModuleExecutor()); }
        }

        /// <summary>
        /// A module the user has deactivated stays UNKNOWN, and one already in progress is not
        /// started again. A completed or failed module starts over with its objectives reset.
        /// </summary>
        public void Activate()
        {
            if (freegameSpecification != null && freegameSpecification.userHasDeactivated)
            {
                Debug.LogFormat("Story module '{0}' not started, the user has deactivated it", id);
                return;
            }
            if (CompletionState == CompletionState.IN_PROGRESS)
            {
                Debug.LogErrorFormat("Story module '{0}' was already started", id);
                return;
            }
            CompletionState = CompletionState.IN_PROGRESS;
            // Clamped so a negative duty number starts the module at duty 0.
            activatedOnDuty = Mathf.Max(0, LevelDataHelper.DutyNumber);
            foreach (var objective in Objectives)
            {
                objective.CompletionState = ObjectiveCompletionState.NOT_YET;
            }
            // Objectives due on day 0 are activated now; later ones wait for OnManagementStarted
            // on their day.
            ActivateObjectives(0);
            if (MonoBehaviourSingleton<DebugStoryModules>.instance != null)
            {
                MonoBehaviourSingleton<DebugStoryModules>.instance.activeStoryModulesIDList.Add(id);
            }
            // Subscribing last means a module refused above never gets handlers.
            SetupHandlers();
        }

        /// <summary>
        /// True when every event of the module can be created and passes its own prerequisites.
        /// </summary>
        public bool CheckPrerequisites()
        {
            // Events are checked in ascending order and the first failure ends the check; each
            // check builds the event through GetScenarioEvent, which may also look for positions.
            foreach (var spec in Specs(events).OrderBy(s => s.order))
            {
                ScenarioEvent scenarioEvent = GetScenarioEvent(spec);
                if (scenarioEvent == null || !scenarioEvent.CheckPrerequisites())
                {
                    Debug.LogFormat("Story module '{0}': event {1} can not start", id, spec.id);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the freegame ActiveIf expression; a module without one is always active. An error
        /// or a non-true result counts as inactive.
        /// </summary>
        public bool ExecuteActiveIf()
        {
            if (freegameSpecification == null || string.IsNullOrEmpty(freegameSpecification.ActiveIf))
            {
                return true;
            }
            object result = Executor.Exec(id, this, freegameSpecification.ActiveIf);
            // A bool result is used as is and a float counts as true when non-zero; any other type
            // is false.
            return result is bool ? (bool)result : result is float && (float)result != 0f;
        }

        public void SetupHandlers()
        {
            GameManager gameManager = MonoBehaviourSingleton<GameManager>.instance;
            if (gameManager == null)
            {
                return;
            }
            // Unsetting first keeps handlers from being added twice; it also unhooks and forgets
            // any events already running.
            UnsetHandlers();
            gameManager.ManagementStarted += OnManagementStarted;
            gameManager.DutyStarted += OnDutyStarted;
            gameManager.DutyEndedForSM += OnDutyEnded;
            // Only reached when a GameManager exists.
            loadFinishPending = true;
        }

        public void UnsetHandlers()
        {
            GameManager gameManager = MonoBehaviourSingleton<GameManager>.instance;
            if (gameManager != null)
            {
                gameManager.ManagementStarted -= OnManagementStarted;
                gameManager.DutyStarted -= OnDutyStarted;
                gameManager.DutyEndedForSM -= OnDutyEnded;
            }
            foreach (var scenarioEvent in runningEvents)
            {
                scenarioEvent.UnhookFromStaticEvents();
            }
            runningEvents.Clear();
        }

        public IEnumerable<string> GetEventRunningNames()
        {
            // Falls back to the event's class name when it has no eventId.
            return runningEvents.Select(e => e.eventId ?? e.GetType().Name);
        }

        /// <summary>
        /// The calls of the events this module started on the current duty.
        /// </summary>
        public int GetCallCount()
        {
            return runningEvents.Sum(e => e.GetCallCount());
        }

        [ScriptCallable]
        public bool ActivateStoryModule(string storyModuleId)
        {
            return LevelDataHelper.ActivateStoryModule(storyModuleId);
        }

        [ScriptCallable]
        public bool UnlockFeature(string feature)
        {
            // Enum.Parse throws ArgumentException for a name that is not a ProgressUnlocks member.
            LevelDataHelper.UnlockFeature((ProgressUnlocks)Enum.Parse(typeof(ProgressUnlocks), feature));
            return true;
        }

        [ScriptCallable]
        public bool IsCompleted(string storyModuleId)
        {
            // Looks modules up by id in the level data, so it can test any module, not only this
            // one.
            return LevelDataHelper.GetLevelData().storyModulesList.Any(sm => sm.id == storyModuleId && sm.CompletionState == CompletionState.COMPLETED);
        }

        [ScriptCallable]
        public float DutyNumber()
        {
            return LevelDataHelper.DutyNumber;
        }

        private IEnumerable<GenericObjective> Objectives
        {
            get { return objectives ?? Enumerable.Empty<GenericObjective>(); }
        }

        private static IEnumerable<T> Specs<T>(IEnumerable<T> specs)
        {
            return specs ?? Enumerable.Empty<T>();
        }

        private static List<ObjectSpecification> OnDay(IEnumerable<ObjectSpecification> specs, int day)
        {
            // Specs scheduled for the given day, sorted by ascending order.
            return Specs(specs).Where(s => s.DutyDays.Contains(day)).OrderBy(s => s.order).ToList();
        }

        /// <summary>
        /// Events with params get them through InitParams; the others look for their positions.
        /// </summary>
        private static ScenarioEvent GetScenarioEvent(ObjectSpecification spec)
        {
            EventParams parameters = spec.parameters;
            // Answers, when present, go to GetEventById; param data is applied later through
            // InitParams in OnDutyStarted.
            ScenarioEvent scenarioEvent = ScenarioEvent.GetEventById(spec.id, parameters != null ? parameters.answers : null);
            if (scenarioEvent != null && (parameters == null || parameters.data == null))
            {
                scenarioEvent.FindPositions();
            }
            return scenarioEvent;
        }

        private void ActivateObjectives(int day)
        {
            // Only objectives still NOT_YET whose start day has come are picked. Example: with
            // start days 0, 2 and 5, day 2 picks the first two if both are still NOT_YET.
            var started = Objectives.Where(o => o.CompletionState == ObjectiveCompletionState.NOT_YET && o.startDutyNumber <= day).ToList();
            if (started.Count == 0)
            {
                return;
            }
            foreach (var objective in started)
            {
                objective.Activate();
            }
            // Objectives already in the level's list are not added again, so restarting a module
            // does not duplicate them.
            LevelDataHelper.AddObjectives(started.Where(o => !LevelDataHelper.GetLevelData().allObjectives.Contains(o)).ToList());
        }

        private void RunScripts(ScriptedEventMode mode, int day)
        {
            // Scripts must match both the mode and the day and run in ascending order.
            foreach (var script in Specs(scriptedEvents).Where(s => s.mode == mode && s.DutyDays.Contains(day)).OrderBy(s => s.order))
            {
                Executor.Exec(id, this, script.expr);
            }
        }

        private void OnManagementStarted(int dutyNumber)
        {
            LevelData levelData = LevelDataHelper.GetLevelData();
            // Day relative to activation. Example: a module activated on duty 4 sees management
            // for duty 6 as day 2.
            int day = dutyNumber - activatedOnDuty;
            ActivateObjectives(day);
            // When several time-of-day specs match, the isNight of the last one stays.
            foreach (var spec in Specs(timeOfDay).Where(s => s.DutyDays != null && s.DutyDays.Contains(day)))
            {
                levelData.isNight = spec.isNight;
                LevelDataHelper.StoryModuleWhichChangedTimeOfDay = this;
            }
            foreach (var spec in Specs(weather).Where(s => s.DutyDays != null && s.DutyDays.Contains(day)).OrderBy(s => s.order))
            {
                // The month for the new weather comes from this duty's start date; matching specs
                // are applied one after another in ascending order.
                int month = DutyDateUtil.GetDutyStartTime(dutyNumber, levelData).Month;
                LevelDataHelper.UpdateWeatherForecast(MonoBehaviourSingleton<GameManager>.instance.CityArea.GetNewWeather(spec.scriptedWeather, month));
            }
            if (loadFinishPending)
            {
                loadFinishPending = false;
                RunScripts(ScriptedEventMode.LOAD_FINISH, day);
            }
            RunScripts(ScriptedEventMode.MANAGEMENT, day);
        }

        /// <summary>
        /// Starts the day's events, calls and incidents; their call count is read right after, when
        /// the call window plans the duty. Calls are left out when the level does not answer calls
        /// and the module says REMOVE_CALLS.
        /// </summary>
        private void OnDutyStarted()
        {
            LevelData levelData = LevelDataHelper.GetLevelData();
            int day = levelData.dutyNumber - activatedOnDuty;
            // Clearing first is what limits runningEvents and GetCallCount to this duty.
            runningEvents.Clear();
            // NEXT_DUTY scripts run before any of the day's events start.
            RunScripts(ScriptedEventMode.NEXT_DUTY, day);
            foreach (var spec in OnDay(events, day))
            {
                ScenarioEvent scenarioEvent = GetScenarioEvent(spec);
                // An event that cannot be built or fails its prerequisites is skipped with a
                // warning; the rest of the day still runs.
                if (scenarioEvent == null || !scenarioEvent.CheckPrerequisites())
                {
                    Debug.LogWarningFormat("Story module '{0}': event {1} skipped on day {2}", id, spec.id, day);
                    continue;
                }
                if (spec.parameters != null && spec.parameters.data != null)
                {
                    // InitParams returns the event that is actually run, which replaces the one
                    // looked up.
                    scenarioEvent = scenarioEvent.InitParams(spec.parameters.data);
                }
                else
                {
                    scenarioEvent.StartEvent();
                }
                ScenarioEvent.InitializedScenarioEvents.Remove(spec.id);
                RunEvent(scenarioEvent);
            }
            bool removeCalls = !levelData.answerCalls && freegameSpecification != null && freegameSpecification.DontAnswerCalls == DontAnswerCalls.REMOVE_CALLS;
            List<ObjectSpecification> dayCalls = OnDay(calls, day);
            if (dayCalls.Count > 0 && !removeCalls)
            {
                // All of the day's calls run together as one constructed event, and the day's
                // incidents likewise below.
                RunEvent(new ConstructedDutyEventCalls(dayCalls));
            }
            List<ObjectSpecification> dayIncidents = OnDay(incidents, day);
            if (dayIncidents.Count > 0)
            {
                RunEvent(new ConstructedDutyEventIncidents(dayIncidents));
            }
        }

        private void RunEvent(ScenarioEvent scenarioEvent)
        {
            // Recorded after it runs, so UnsetHandlers can unhook it with the others.
            scenarioEvent.RunScenarioEvent();
            runningEvents.Add(scenarioEvent);
        }

        /// <summary>
        /// Runs after the objectives were checked; the duty number already counts the next duty.
        /// </summary>
        private void OnDutyEnded()
        {
            if (CompletionState != CompletionState.IN_PROGRESS)
            {
                return;
            }
            // Example: activated on duty 4 with the duty number now 7, the ended day is 2.
            int endedDay = LevelDataHelper.DutyNumber - 1 - activatedOnDuty;
            // Failure is checked first, so one failed objective fails the module even when all the
            // others are completed.
            if (Objectives.Any(o => o.CompletionState == ObjectiveCompletionState.FAILED))
            {
                Finish(CompletionState.FAILED, actionOnFail);
            }
            else if (Objectives.Any() ? Objectives.All(o => o.CompletionState == ObjectiveCompletionState.COMPLETED) : endedDay >= LastDay())
            {
                Finish(CompletionState.COMPLETED, actionOnComplete);
            }
        }

        /// <summary>
        /// The last day any part of the module is scheduled on; a wildcard never ends.
        /// </summary>
        private int LastDay()
        {
            // Collects the DutyDays of every scheduled part, ignoring null ones.
            var dutyDays = Specs<DutyObjectSpecification>(events).Concat(Specs(calls)).Concat(Specs(incidents)).Concat(Specs(scriptedEvents)).Select(s => s.DutyDays)
                .Concat(Specs(weather).Select(s => s.DutyDays)).Concat(Specs(timeOfDay).Select(s => s.DutyDays))
                .Where(d => d != null).ToList();
            if (dutyDays.Any(d => d.hasWildcard))
            {
                return int.MaxValue;
            }
            // With no days at all the result is 0, so a module with no objectives and no schedule
            // completes after its first duty.
            return dutyDays.SelectMany(d => d.days).DefaultIfEmpty(0).Max();
        }

        private void Finish(CompletionState state, string action)
        {
            CompletionState = state;
            Debug.LogFormat("Story module {0} {1}", id, state);
            // Handlers are unset before the action runs, so an action that activates this module
            // again can subscribe afresh.
            UnsetHandlers();
            if (MonoBehaviourSingleton<DebugStoryModules>.instance != null)
            {
                MonoBehaviourSingleton<DebugStoryModules>.instance.activeStoryModulesIDList.Remove(id);
            }
            if (!string.IsNullOrEmpty(action))
            {
                Executor.Exec(id, this, action);
            }
        }
    }

    /// <summary>
    /// A script with duty days from the base class and a mode that selects when RunScripts executes
    /// it.
    /// </summary>
    public class ScriptedEvent : DutyObjectSpecification
    {
        [XmlAttribute]
        public string expr; //expression

        [XmlAttribute]
        public ScriptedEventMode mode;
    }

    /// <summary>
    /// The param items are passed to InitParams; the answer items go to GetEventById.
    /// </summary>
    public class EventParams
    {
        [XmlElement("param")]
        public EventParam[] data;

        [XmlElement("answer")]
        public EventParam[] answers;
    }

    public class EventParam
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string value;

        [XmlAttribute]
        public float x;
        [XmlAttribute]
        public float y;

        [NonSerialized]
        public object objectForEvent;
    }

    public class DutyDays
    {
        /// <summary>
        /// In StoryModule these are days counted from activation; a wildcard matches every day.
        /// </summary>
        public List<int> days = new List<int>();
        public bool hasWildcard;

        public DutyDays() { }

        public DutyDays Init(string value)
        {
            // Each comma-separated piece other than "*" is parsed with int.Parse, which throws on
            // anything that is not an integer. Example: "0,2,*" gives days [0, 2] and sets the
            // wildcard.
            days = com.drarezo.utilities.Utils.RemoveWhitespaceAndSeparateStrings(value, ',')
                .Where(x => x != "*")
                .Select(int.Parse)
                .ToList();

            // Taken from the raw string, so a "*" anywhere in it sets the wildcard.
            hasWildcard = value.Contains("*");

            return this;
        }

        public DutyDays Init(string value, int currentDuty)
        {
            DutyDays dutyDays = Init(value);

            // Init returns this same instance, so shifting days here shifts the returned object.
            // Example: "5,7" with currentDuty 4 gives days [1, 3].
            for (int i = 0; i < days.Count; i++)
            {
                days[i] -= currentDuty;
            }

            return dutyDays;
        }

        public string GetString()
        {
            // A wildcard prints as "*" alone, dropping any listed days, so those days are lost
            // when the string is parsed back.
            if (hasWildcard)
            {
                return "*";
            }
            return string.Join(",", days.Select(x => x.ToString()).ToArray());
        }

        public bool Contains (int val)
        {
            if (hasWildcard)
            {
                return true;
            }
            return days.Contains(val);
        }
    }
}
