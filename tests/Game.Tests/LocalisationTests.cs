/*
 * Tests the LEManager localisation layer against the shipped English and Polish files, and checks
 * DLC gating. All of these change global state: the current language, mod dictionaries and
 * DLCInfo.platform. Each test therefore starts and ends with Host.Reset and sets EN_US back before
 * leaving. Label builds a StaticTranslateText whose shown text follows language changes, and the
 * first and third tests watch it. The other tests collect keys in two ways: by scanning src for
 * literal lookups, and by deriving them from content after a full Program.Boot. Every collected
 * key must then resolve in both languages. The last test swaps in an IDLCs stub to show a gated
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using com.drarezo.operator112;
using com.drarezo.operator112.animation;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.UI.totd;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.dlc.platforms;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which these tests need because
    /// they share static state.
    /// </summary>
    [Collection("Host")]
    public class LocalisationTests
    {
        // A label of the game (StaticTranslateText), made inactive so that its fields are set
        // before its Awake reads them.
        static StaticTranslateText Label(string key)
        {
            var go = new GameObject("Label");
            go.SetActive(false);
            var label = go.AddComponent<StaticTranslateText>();
            label.translateText = go.AddComponent<TextMeshProUGUI>();
            label.key = key;
            go.SetActive(true);
            return label;
        }

        // Switching between the two shipped languages retranslates a shown label; a code with no
        // language file is refused and the language stays.
        [Fact]
        public void SwitchingLanguageRetranslatesLabels()
        {
            Host.Reset();
            LEManager.CurrentLocSet = CommonLanguages.EN_US;
            var label = Label("Campaign");
            Assert.Equal("Campaign", label.translateText.text);

            LEManager.CurrentLocSet = CommonLanguages.PL;
            Assert.Equal("Kampania", label.translateText.text);

            // "xx-XX" has no language file, so the assignment is refused and PL stays current.
            LEManager.CurrentLocSet = "xx-XX";
            Assert.Equal(CommonLanguages.PL, LEManager.CurrentLocSet);
            Assert.Contains(LEManager.languageFiles, f => f.code == CommonLanguages.PL && f.name == "Polski");
            // A key with no text gives an empty string.
            Assert.Equal(string.Empty, LEManager.Get("text.descriptions.no such key"));

            LEManager.CurrentLocSet = CommonLanguages.EN_US;
            Assert.Equal("Campaign", label.translateText.text);
            Host.Reset();
        }

        // Every key that src reads by a fixed string (Program*.cs, the scenes, aside) has its text
        // in both shipped languages, so no label, button or notice that asks for it stays empty.
        [Fact]
        public void EveryFixedKeyOfTheCodeHasItsTextInBothLanguages()
        {
            Host.Reset();
            // The pattern captures the literal first argument of LEManager.Get, GetFormat or
            // TryGet, but only when the literal is followed directly by a comma or closing
            // parenthesis. For example, Get("Campaign") yields Campaign, while Get("a." + id) is
            // skipped as computed. The lookbehind skips a match that starts right after a quote
            // character.
            var call = new Regex("(?<!\")LEManager\\s*\\.\\s*(?:Get|GetFormat|TryGet)\\s*\\(\\s*\"([^\"]*)\"\\s*[,)]");
            var keys = new SortedSet<string>();
            // src is looked up next to the folder that holds Application.dataPath.
            foreach (string file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Application.dataPath), "src"), "*.cs", SearchOption.AllDirectories))
                if (!Path.GetFileName(file).StartsWith("Program"))
                    foreach (Match match in call.Matches(File.ReadAllText(file)))
                        keys.Add(match.Groups[1].Value);
            // Guards against a wrong src path, which would collect no keys and let the check below
            // pass with nothing tested.
            Assert.NotEmpty(keys);
            foreach (string language in new[] { CommonLanguages.EN_US, CommonLanguages.PL })
            {
                LEManager.CurrentLocSet = language;
                // Failures are listed as "language: key", so the report names each missing text.
                Assert.Empty(keys.Where(key => string.IsNullOrWhiteSpace(LEManager.Get(key))).Select(key => language + ": " + key));
            }
            LEManager.CurrentLocSet = CommonLanguages.EN_US;
            Host.Reset();
        }

        // A mod's translation file (the same escaped JSON) overrides a key until Reset.
        [Fact]
        public void ModDictionaryOverridesUntilReset()
        {
            Host.Reset();
            LEManager.CurrentLocSet = CommonLanguages.EN_US;
            var label = Label("Campaign");
            string file = Path.Combine(Path.GetTempPath(), "loc-mod-" + System.Guid.NewGuid() + ".txt");
            // The verbatim file holds the escapes \" and \n inside the JSON string. The expected
            // label text shows them decoded to a quote and a newline.
            File.WriteAllText(file, "{\n  \"text.descriptions.Campaign\": \"Modded \\\"run\\\"\\nline\"\n}\n");
            try
            {
                // The label's key "Campaign" is shown through text.descriptions.Campaign, which is
                // the key the mod file overrides.
                LEManager.addDictionary(file);
                // LanguageChanged is called after each dictionary change so the shown label reads
                // its key again.
                LEManager.LanguageChanged();
                Assert.Equal("Modded \"run\"\nline", label.translateText.text);

                LEManager.Reset();
                LEManager.LanguageChanged();
                Assert.Equal("Campaign", label.translateText.text);
            }
            finally
            {
                File.Delete(file);
                Host.Reset();
            }
        }

        // Every key made from the shipped data's ids has a text in both languages: the vehicles', gear types',
        // equipment's and squads' names and descriptions, each incident type's and call's name, description,
        // reports, scenes and people on site, the story modules' objectives and the splash screen's tips.
        [Fact]
        public void DataIdsHaveTheirTexts()
        {
            // The data path includes the process id. Config is then reloaded before Program.Boot
            // so that the boot loads content with this configuration.
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "localisation-tests-" + Environment.ProcessId));
            Host.Reset();
            Config.instance.Reload();
            Program.Boot();
            try
            {
                GameContent content = GameContent.instance;
                // Each vehicle id gives three keys (text.names., management.vehicle.name. and
                // text.descriptions.). Each gear, equipment, predefined squad and reinforcement id
                // gives two keys.
                var keys = content.GetAllVehicles().SelectMany(v => new[] { "text.names.", "management.vehicle.name.", "text.descriptions." }.Select(k => k + v.Id))
                    .Concat(content.GetAllGears().Select(g => g.Id).Concat(content.allTypeEquipent.Select(e => e.Id))
                        .Concat(content.GetPredefinedSquads().Concat(content.GetReinforcements()).Select(s => s.id))
                        .SelectMany(id => new[] { "text.names." + id, "text.descriptions." + id })).ToList();

                var cityFunc = new CityDataFuncLibrary();
                var conversations = new ScenarioConversations(cityFunc);
                var calls = conversations.callIds.Select(id =>
                {
                    // Calls from 911 are read from the "Calls_911" folder and others from "Calls".
                    // Each call's file is path + id + ".xml", and its first item is taken as its
                    // incident type.
                    string path = conversations.GetConversationPath(id, ScenarioConversations.IsCallFrom911(id) ? "Calls_911" : "Calls");
                    return IncidentListData.FromString(File.ReadAllText(path + id + ".xml"), path).items[0];
                });
                foreach (IncidentType type in new IncidentTypes(cityFunc, null, null).GetIncidentTypes().Concat(calls))
                {
                    // The name key repeats the id, as in incident.<id>.<id>. All other keys hang
                    // off the same "incident.<id>." prefix.
                    string key = "incident." + type.id + ".";
                    keys.Add(key + type.id);
                    keys.Add(key + "description");
                    keys.AddRange((type.aar?.items ?? new IncidentElement[0]).Select(r => key + "aar." + r.id));
                    foreach (IncidentSceneTemplate scene in type.scenes)
                    {
                        // A scene gets its own name key only when the type has more than one
                        // scene.
                        if (type.scenes.Length > 1)
                            keys.Add(key + scene.id + "." + scene.id);
                        // Null suspect, injured or dead lists are skipped.
                        var people = new[] { scene.suspects, scene.injured, scene.dead }.Where(p => p != null).SelectMany(p => p);
                        keys.AddRange(people.Select(p => key + scene.id + "." + p.id));
                        // Hurt, a suspect stays on site as "<id>_injured"; an injured person who dies, as "<id>_dead".
                        keys.AddRange((scene.suspects ?? new GenericIncidentElementTemplate[0]).SelectMany(p => new[] { "_injured", "_injured_dead" }.Select(s => key + scene.id + "." + p.id + s))
                            .Concat((scene.injured ?? new GenericIncidentElementTemplate[0]).Select(p => key + scene.id + "." + p.id + "_dead")));
                    }
                }

                StoryModulesConfig modules = Config.instance.devConfig.storyModulesConfig;
                // Story modules come from the freegame and campaign lists in streaming assets.
                // They also come from each scenario's own module file, read through that
                // scenario's files provider.
                var storyModules = new[] { modules.freegame.StoryModulesPath, modules.campaign.StoryModulesPath }.Select(StoryModuleListData.FromStreamingAssets)
                    .Concat(new GameObject("scenarios").AddComponent<PlayMenuPanelScenarios>().GetScenarios()
                        .Select(s => StoryModuleListData.FromText(s.filesProvider.GetText(modules.sc.StoryModulesPath))));
                keys.AddRange(storyModules.SelectMany(l => l.storyModules).Where(m => m.objectives != null).SelectMany(m => m.objectives)
                    .SelectMany(o => new[] { "text.names." + o.id, "text.descriptions." + o.id }));

                // The private tipsLibrary field is read by reflection from the one TipsManager
                // found among all loaded objects. Single throws if there are none or several.
                var tips = (TipLibrary)typeof(TipsManager).GetField("tipsLibrary", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(Resources.FindObjectsOfTypeAll<TipsManager>().Single());
                // A tip's key drops the directory and extension of its Id and takes the prefix
                // "tips_".
                keys.AddRange(tips.Tips.Select(t => "tips_" + Path.GetFileNameWithoutExtension(t.Id)).SelectMany(id => new[] { "text.names." + id, "text.descriptions." + id }));

                // The tutorials that the game starts by TutorialManager's ids, as its list holds them; the first
                // duty's shows only its steps (tutorial_duty_<step>).
                var started = typeof(TutorialManager).GetFields().Where(f => f.IsLiteral).Select(f => (string)f.GetRawConstantValue());
                var tutorials = new GameObject("tutorials");
                // Each concrete GenericTutorial subclass is added as a component to read its Id.
                // Only ids that are also in TutorialManager's constants are kept, and the
                // first-duty one is dropped.
                keys.AddRange(typeof(GenericTutorial).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GenericTutorial)) && !t.IsAbstract)
                    .Select(t => ((GenericTutorial)tutorials.AddComponent(t)).Id).Intersect(started)
                    .Where(id => id != TutorialManager.TUTORIAL_V2_FIRST_DUTY).Select(id => "text.descriptions." + id));

                foreach (string language in new[] { CommonLanguages.PL, CommonLanguages.EN_US })
                {
                    LEManager.CurrentLocSet = language;
                    Assert.Empty(keys.Where(k => string.IsNullOrEmpty(LEManager.Get(k))));
                }
            }
            finally
            {
                Host.Reset();
            }
        }

        /// <summary>
        /// A platform stub that reports only the masks pack as owned and lists no DLCs.
        /// </summary>
        class OwnedMasks : IDLCs
        {
            public bool masks => true;
            public bool facilities => false;
            public bool water => false;
            public bool pandemic => false;
            public bool zombie => false;
            public IEnumerable<DLCData> GetAllDlcs() { yield break; }
        }

        /// <summary>
        /// The object stays inactive until both components are on it. The returned renderer's
        /// enabled flag then shows what CharityMasksActivator decided for the current platform.
        /// </summary>
        static MeshRenderer Masks()
        {
            var go = new GameObject("Masks");
            go.SetActive(false);
            var mesh = go.AddComponent<MeshRenderer>();
            go.AddComponent<CharityMasksActivator>();
            go.SetActive(true);
            return mesh;
        }

        // No pack is owned unless the platform says so: the masks stay hidden by default.
        [Fact]
        public void DlcContentIsHiddenUnlessThePlatformOwnsIt()
        {
            Host.Reset();
            Assert.False(Masks().enabled);
            // With no platform set, looking up a pack by name gives null.
            Assert.Null(DLCInfo.GetDlc("water operations"));
            try
            {
                DLCInfo.platform = new OwnedMasks();
                Assert.True(Masks().enabled);
            }
            finally
            {
                // The platform is cleared even on failure, so no later test sees the masks pack
                // owned.
                DLCInfo.platform = null;
                Host.Reset();
            }
        }
    }
}
