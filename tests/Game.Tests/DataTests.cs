/*
 * Checks the game's shipped data against the code that reads it, as one xUnit test that starts the
 * engine host with the game's assembly and then drives the loaders directly. Every
 * coroutine-returning loader is drained synchronously by Run, so each result object is filled by
 * the time the next assertion reads it. Errors and exceptions logged after start-up are collected
 * in a list that must be empty at the end. The static level-data provider is swapped twice and
 * restored in the finally block, together with the log subscription. SetField reaches private
 * fields of a component before it is activated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.incidents.generator;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.notifications;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using LocalizationEditor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel; this test changes static state (the
    /// host, the level-data provider, the current language set, an environment variable), so it
    /// shares the "Host" collection with other tests that touch that state.
    /// </summary>
    [Collection("Host")]
    public class DataTests
    {
        // The shipped data read as the starts and the duty read it, after the engine's start-up (config,
        // language, content, mails): names and currency, incident types built with their scripts and
        // district rows, the calls with their dialogs, the scenario the scenarios panel lists, and the
        // story modules of each start with the ids that the code activates; no error is logged.
        [Fact]
        public void StartsAndDutyReadTheShippedData()
        {
            // Set before Reset and Start so that start-up already sees the temporary folder; it is
            // not restored afterwards, so later tests in the same process see it as well.
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "data-tests"));
            Host.Reset();
            Host.Start(typeof(Program).Assembly);
            var errors = new List<string>();
            // Only Error and Exception entries are kept; anything logged during Host.Start itself
            // happens before this subscription and is not caught.
            Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
            Application.logMessageReceived += onLog;
            // Saved because the provider is replaced below, first with an empty level and then
            // with each start's level.
            Func<LevelData> previous = LevelDataHelper.levelDataProvider;
            try
            {
                PersonDetails.Builder.InitializeNames("PL");
                Assert.Contains(new PersonDetails.Builder().Build().surname, new[] { "Smith", "Novak", "Miller", "Brown" });
                var dogNames = new NamesDatabase();
                dogNames.Initialize("dogs");
                Assert.Contains("Rex", dogNames.names.maleNames);
                // The second call gives an unrecognised country code and an empty region, and the
                // test expects the formatted amount to carry the euro sign then.
                CurrencyCharacters.SetCurrentSymbol("PL", "Mazowieckie");
                Assert.Contains("zł", CurrencyCharacters.GetFormattedAmount(100));
                CurrencyCharacters.SetCurrentSymbol("XX", "");
                Assert.Contains("€", CurrencyCharacters.GetFormattedAmount(100));

                // Every career milestone's welcome mail type must resolve to a mail in the loaded
                // content.
                Assert.All(Config.instance.devConfig.careerConfig.milestones, m => Assert.NotNull(GameContent.instance.GetMailOfType(m.welcomeMail)));

                var cityFunc = new CityDataFuncLibrary();
                var types = new IncidentTypes(cityFunc, null, null);
                foreach (string id in new[] { "rep_car_accident", "rep_armedassault", "rep_evacfire", "rep_piracy" })
                    Assert.NotNull(types.GetIncidentTypeByID(id));
                // Assert.Equal compares arrays element by element, so the order road then medical
                // matters as well as the contents.
                Assert.Equal(new[] { "road", "medical" }, types.GetIncidentTypeByID("rep_car_accident").type);
                // Each type builds its scenes and items; the scene's end and its timers' scripts run
                // (but the area fire's, a scene of the fire grid with no items, and the generic scenes',
                // whose items are the suspects that run away to them).
                foreach (IncidentType type in types.GetIncidentTypes().Where(t => t.id != "rep_bigfire" && t.id != "generic_scenes"))
                {
                    var built = new CoroutineResponse<IncidentInstance>();
                    // Build returns an enumerator; Run drains it, including nested enumerators, so
                    // built.responseObject is set once Run returns.
                    Run(new IncidentInstance.Builder(type, new OperatorExpressions()).SetFuncLibrary(cityFunc).SetLocationProvider(new ZeroLocationProvider()).Build(built, true));
                    // Single throws if a type builds no scene or more than one, so each checked
                    // type must build exactly one.
                    IncidentScene scene = built.responseObject.Scenes.Single();
                    Assert.NotEmpty(scene.onsiteItems);
                    // A scene without timers has a null array here; each timer's end action runs
                    // before the scene's own end action, and only afterwards must LastAar be
                    // non-empty.
                    foreach (IncidentTimer timer in scene.timers ?? new IncidentTimer[0])
                        built.responseObject.Exec(timer, scene, timer.actionOnEnd);
                    built.responseObject.Exec(scene, scene.actionOnEnd);
                    Assert.NotEmpty(scene.LastAar);
                }
                // The generic scenes hold the scenes that a suspect runs away to, both on the move.
                var generic = new CoroutineResponse<IncidentInstance>();
                Run(new IncidentInstance.Builder(types.GetIncidentTypeByID(Config.instance.devConfig.incidents.genericScenesIncidentId), new OperatorExpressions()).SetFuncLibrary(cityFunc).SetLocationProvider(new ZeroLocationProvider()).Build(generic, true));
                var special = Config.instance.devConfig.game.specialIncidents;
                // Assert.Equal on the sequences requires exactly these two scenes, with the plain
                // run-away scene first and the final-chase one second.
                Assert.Equal(new[] { special.incidentOccuringWhenSuspectRunAway, special.incidentOccuringWhenSuspectRunAwayFromFinalChase }, generic.responseObject.Scenes.Select(s => s.id));
                Assert.All(generic.responseObject.Scenes, s => Assert.True(s.onMove));
                // Each call returns a fresh empty LevelData, so the generator's Init sees an empty
                // level; Init and Deinit with empty district and country lists must pass without
                // logging an error.
                LevelDataHelper.levelDataProvider = () => new LevelData();
                var generator = new PerDistrictIncidentGenerator();
                generator.Init(new List<District>(), types, new List<CountryIncidents>(), cityFunc);
                generator.Deinit();
                // Both sides are sorted, so order does not count but duplicates do: each incident
                // type id must have exactly one multiplier row, and no row may name an unknown id.
                Assert.Equal(types.GetIncidentTypeIds().OrderBy(i => i),
                    DistrictTypeListData.Load().IncidentsWithDistrictTypesMultiplier.Select(r => r.incidentId).OrderBy(i => i));

                var conversations = new ScenarioConversations(cityFunc);
                string[] tutorialCalls = Config.instance.devConfig.tutorialConfig.tutorialCallIds;
                // Assert.Subset takes the superset first: every tutorial call id and c_911_fire
                // must be among the loaded call ids.
                Assert.Subset(new HashSet<string>(conversations.callIds), new HashSet<string>(tutorialCalls.Concat(new[] { "c_911_fire" })));
                Run(conversations.LoadAllCallLoadAll(conversations.callIds));
                Assert.Equal(conversations.callIds.OrderBy(i => i), conversations.GetAllConversionIds().OrderBy(i => i));
                var level = new LevelData();
                // With an empty level every tutorial call passes the level check, while c_911_fire
                // must fail it.
                Assert.All(tutorialCalls, id => Assert.True(conversations.CallLevelIsOk(id, level)));
                Assert.False(conversations.CallLevelIsOk("c_911_fire", level));
                foreach (string id in conversations.callIds)
                {
                    string path = conversations.GetConversationPath(id, ScenarioConversations.IsCallFrom911(id) ? "Calls_911" : "Calls");
                    // The folder path and the file name are joined by plain concatenation, so the
                    // path returned for the folder must already end with a separator; only the
                    // file's first item is used.
                    IncidentType call = IncidentListData.FromString(File.ReadAllText(path + id + ".xml"), path).items[0];
                    var built = new CoroutineResponse<IncidentInstance>();
                    Run(conversations.LoadConversationNew(call, built, new ZeroLocationProvider()));
                    Assert.NotNull(built.responseObject.conversation.incidentScene);
                    // The caller's first words offer the address (the call tutorial points at it); each
                    // answer leads to the end, which hangs up and sets the location.
                    var dialog = new IncidentDialog(call.dialog.options);
                    IncidentDialogOptionTemplate caller = dialog.Next(dialog.Start(), 1);
                    Assert.Equal("address", caller.option1);
                    foreach (int choice in new[] { 1, 2 })
                    {
                        IncidentDialogOptionTemplate option = dialog.Next(caller, choice);
                        // The walk follows option 1 until a node has no option1; that last node
                        // must carry the hang-up action, for both of the caller's answers.
                        while (option.option1 != null)
                            option = dialog.Next(option, 1);
                        Assert.Equal("Action(HangUpWithSetLocation)", option.actionOnEndXml);
                    }
                }
                foreach (string language in new[] { "pl-PL", "en-US" })
                {
                    LEManager.CurrentLocSet = language;
                    // For id rep_car_accident the key read is
                    // incident.rep_car_accident.rep_car_accident; the language set is left at
                    // en-US after this loop.
                    Assert.All(types.GetIncidentTypeIds().Concat(conversations.callIds), id => Assert.NotEmpty(LEManager.Get($"incident.{id}.{id}")));
                    Assert.All(conversations.callIds, id => Assert.NotEmpty(LEManager.Get($"incident.{id}.dialog.address")));
                }

                // The scene's notification object; the game's settings hold back the notices of the
                // first duty.
                var notices = new GameObject("Notifications");
                // A component added to an inactive object gets no Awake or OnEnable until the
                // object is activated, so the private fields set below are in place before those
                // run.
                notices.SetActive(false);
                var notifications = notices.AddComponent<Notifications>();
                var noticeConfig = ScriptableObject.CreateInstance<NotificationConfig>();
                noticeConfig.ShowNotificationFromDutyNumber = 1;
                SetField(notifications, "mainPanel", new GameObject("mainPanel").transform);
                SetField(notifications, "config", noticeConfig);
                notices.SetActive(true);

                StoryModulesConfig modules = Config.instance.devConfig.storyModulesConfig;
                // Single requires the scenarios panel to list exactly one scenario; its districts
                // data must hold one area, Ochota, and the first three stages must each name only
                // that area's id.
                var scenario = new GameObject("scenarios").AddComponent<PlayMenuPanelScenarios>().GetScenarios().Single();
                Assert.Equal("Ochota", scenario.districtsData.areas.Single().Name);
                Assert.All(scenario.districtsData.stagesDistricts.Take(3), stage => Assert.Equal(scenario.districtsData.areas[0].id, stage.Single()));
                // Each loaded module list maps to the ids that must activate in it: the free
                // game's start plus every milestone's extra module, the campaign's start, and the
                // scenario's start plus its three difficulty modules, read through the scenario's
                // own files provider.
                var starts = new Dictionary<StoryModuleListData, string[]>
                {
                    [StoryModuleListData.FromStreamingAssets(modules.freegame.StoryModulesPath)] = new[] { modules.freegame.StartModuleName }
                        .Concat(Config.instance.devConfig.careerConfig.milestones.Select(m => m.extraStoryModule)).ToArray(),
                    [StoryModuleListData.FromStreamingAssets(modules.campaign.StoryModulesPath)] = new[] { modules.campaign.StartModuleName },
                    [StoryModuleListData.FromText(scenario.filesProvider.GetText(modules.sc.StoryModulesPath))] = new[] { modules.sc.StartModuleName,
                        modules.scenarioEasy, modules.scenarioMid, modules.scenarioHard },
                };
                foreach (var start in starts)
                {
                    level = new LevelData { storyModulesList = start.Key.storyModules.ToList() };
                    // The lambda captures the variable level, so it returns the level just built
                    // for this start.
                    LevelDataHelper.levelDataProvider = () => level;
                    Assert.All(start.Value, id => Assert.True(LevelDataHelper.ActivateStoryModule(id)));
                }
                // Checked last so it covers everything logged since the subscription, including
                // the coroutines run above.
                Assert.Empty(errors);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests get the original provider and
                // no longer add to this list.
                LevelDataHelper.levelDataProvider = previous;
                Application.logMessageReceived -= onLog;
            }
        }

        /// <summary>
        /// Drives a coroutine depth first: a yielded enumerator is run to its end before the outer
        /// one resumes, and any other yielded value (null or a wait object) is skipped without
        /// waiting.
        /// </summary>
        private static void Run(IEnumerator routine)
        {
            while (routine.MoveNext())
                if (routine.Current is IEnumerator inner)
                    Run(inner);
        }

        private static void SetField(object target, string name, object value)
        {
            // Instance and NonPublic find private fields declared on the target's own type, not
            // private fields of its base classes; an unknown name gives a null FieldInfo and so a
            // NullReferenceException.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
