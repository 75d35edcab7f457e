using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.drarezo.operator112;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.util;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

namespace Game.Tests
{
    // The main menu's jobs from the start, as a player gives them: key Space, wait, clicks.
    [Collection("Host")]
    public class MenuTests
    {
        static string Start(string name, string lines, bool fresh = true, bool server = false)
        {
            string dir = Path.Combine(Path.GetTempPath(), "menu-tests", name);
            if (fresh && Directory.Exists(dir))
                Directory.Delete(dir, true);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            if (server)
            {
                WebService.Server.WriteDevConfig(WebService.Server.Start(0));
                Config.instance.Reload();
            }
            Host.Reset();
            Program.Run(new StringReader("key Space\nwait 2\n" + lines), false);
            return dir;
        }

        // A graphics value and the language saved to the player config, the next start in that
        // language; No at Reset's popup closes it and resets nothing, Yes brings the defaults back.
        [Fact]
        public void OptionsSaveToThePlayerConfigAndReset()
        {
            string dir = Start("options", "click optionsBtn\npick quality High\npick language Polski\nclick saveBtn\n");
            string config = File.ReadAllText(Path.Combine(dir, "Config", "playerConfig.json"));
            Assert.Contains("\"qualityLevel\": 2", config);
            Assert.Contains("\"preferredLanguage\": \"pl-PL\"", config);

            Start("options", "click optionsBtn\nclick resetBtn\nclick resetBtn\nclick cancelButton\n", false);
            Assert.False(PopUpWindow.IsPopUpWindowActive);
            // Reset clicked twice put a second popup over the first: No closes the one that is left.
            Assert.False(Host.Click("cancelButton"));
            Assert.Equal("pl-PL", LEManager.CurrentLocSet);

            Start("options", "click optionsBtn\nclick resetBtn\nclick confirmationButton\nclick saveBtn\n", false);
            Assert.Equal("en-US", LEManager.CurrentLocSet);
            Assert.DoesNotContain("pl-PL", File.ReadAllText(Path.Combine(dir, "Config", "playerConfig.json")));
        }

        // The credits overlay shows over the menu and goes on skip, or at its end: its pages are
        // the authors, one at a time, the voice-over, the backers' names and the closing text.
        [Fact]
        public void CreditsShowAndEnd()
        {
            Start("credits", "click creditsBtn\nwait 1\n");
            Assert.NotNull(GameObject.Find("CreditsCanvas(Clone)"));
            Assert.True(Host.Click("skipButton"));
            Host.Frame();
            Assert.Null(GameObject.Find("CreditsCanvas(Clone)"));

            Assert.True(Host.Click("creditsBtn"));
            var pages = new List<string>();
            Assert.True(Host.RunUntil(() =>
            {
                var page = UnityEngine.Object.FindObjectsOfType<PlayableDirector>().FirstOrDefault(d => d.state == PlayState.Playing)?.name;
                if (page == "authorsDirector")
                    page = GameObject.Find("fullNameText").GetComponent<TextMeshProUGUI>().text + ", " + GameObject.Find("positionText").GetComponent<TextMeshProUGUI>().text;
                else if (page == "kickstarterBackersDirector")
                    page = GameObject.Find("personsNameRow1").GetComponent<TextMeshProUGUI>().text.Replace(Environment.NewLine, ";");
                if (page != null && (pages.Count == 0 || pages[pages.Count - 1] != page))
                    pages.Add(page);
                return GameObject.Find("CreditsCanvas(Clone)") == null;
            }, 30 * 60));
            Assert.Equal(new[] { "Author 1, Position", "Author 2, Position", "voiceoverAuthorsDirector", "Backer 1; Backer 2;Backer 3;", "additionalTextDirector" }, pages);
            Assert.NotNull(GameObject.Find("creditsBtn"));
        }

        // With no save, Continue and Load are hidden; a save that can't be read is listed and,
        // chosen, opens the error popup; a readable one starts the game from it.
        [Fact]
        public void SavesAreListedAndLoaded()
        {
            Start("saves", "");
            Assert.Null(GameObject.Find("continueBtn"));
            Assert.Null(GameObject.Find("loadBtn"));

            string saves = Path.Combine(Path.GetTempPath(), "menu-tests", "saves", "Saves");
            Directory.CreateDirectory(saves);
            File.WriteAllText(Path.Combine(saves, "Save_1.json"), "{");
            Start("saves", "click loadBtn\nclick SavedGameTag(Clone)\n", false);
            Assert.NotNull(GameObject.Find("PopUpPanel"));

            File.WriteAllText(Path.Combine(saves, "Save_1.json"), "{\"districtsData\": {\"name\": \"Rome\"}}");
            Start("saves", "click loadBtn\nclick SavedGameTag(Clone)\n", false);
            Assert.IsType<ManagementState>(GameStateManager.instance.CurrentState);
            Assert.True(com.drarezo.utilities.SceneLoader.SceneLoader.instance.IsLoading);
        }

        // A campaign city opens its districts view; Start, then a difficulty, starts the campaign:
        // the state is management and the tips loader loads the gameplay scene; its Cancel goes
        // back to the menu.
        [Fact]
        public void CampaignCityStartsTheGame()
        {
            Start("campaign", "click campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\n");
            Assert.IsType<ManagementState>(GameStateManager.instance.CurrentState);
            Assert.True(com.drarezo.utilities.SceneLoader.SceneLoader.instance.IsLoading);

            Host.RunUntil(() => false, 5 * 30);
            Assert.True(Host.Click("cancelButton"));
            Assert.IsType<MainMenuState>(GameStateManager.instance.CurrentState);
            Assert.True(Host.RunUntil(() => GameObject.Find("campaignBtn") != null, 30 * 30));
        }

        // Free game: a city found by name (the web-service stand-in answers) opens its districts
        // view with its first district chosen; at the senior stage a district pressed on the map
        // shows its tooltip and is added, pressed again it is removed; with the stage's points
        // spent, Start and a difficulty start the game. The suggested city's popup, which keeps the
        // map from the mouse, is closed first.
        [Fact]
        public void FreeGameDistrictsArePressedOnTheMap()
        {
            string dir = null;
            try
            {
                dir = Start("freegame", "wait 600\nclick optionalButton\nUnlockAllCareerStages\nclick freeGameBtn\npick searchInput Tokyo\nclick searchBtn\nwait 600\n" +
                    "click CitySuggestionTag(Clone)\nwait 600\nclick SENIOR\nwait 5\npress districtsViewport 9 0\nwait 1\npress districtsViewport 9 0\nwait 1\n" +
                    "press districtsViewport 0 -9\nwait 1\npress districtsViewport -9 0\nwait 1\n", server: true);
                Assert.Equal(new[] { "Chiyoda", "Minato", "Shinjuku" }, UnityEngine.Object.FindObjectOfType<DistrictsViewSelectPanel>().ChosenDistricts.Select(d => d.name));
                Assert.True(Tooltip.CurentInstanceTooltip.IsVisible);
                Assert.Equal("Shinjuku", Tooltip.CurentInstanceTooltip.title.text);
                Assert.True(Host.Click("startBtn"));
                Assert.True(Host.Click("NORMAL"));
                Assert.IsType<ManagementState>(GameStateManager.instance.CurrentState);
            }
            finally
            {
                WebService.Server.Stop();
                File.Delete(Path.Combine(dir, "Config", "devConfig.json"));
                Config.instance.Reload();
            }
        }

        // Free game: a click on the globe's sea and one beside the globe pick nothing; one near
        // Rome picks the stand-in's nearest city, Rome, whose districts open.
        [Fact]
        public void GlobeClickPicksThePlaceThere()
        {
            string dir = null;
            try
            {
                dir = Start("globe", "click freeGameBtn\nwait 2\nglobe 35 -40\nwait 1\nglobe 41.9 12.5 400 0\nwait 1\n", server: true);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (clock.Elapsed < TimeSpan.FromSeconds(2))
                {
                    Host.Frame();
                    System.Threading.Thread.Sleep(1);
                }
                Assert.Null(GameObject.Find("CitySuggestionTag(Clone)"));

                Start("globe", "click freeGameBtn\nwait 2\nglobe 41.9 12.5\n", false);
                RunUntil(() => GameObject.Find("CitySuggestionTag(Clone)") != null);
                Host.Frame();
                Assert.True(Host.Click("CitySuggestionTag(Clone)"));
                RunUntil(() => GameObject.Find("JUNIOR") != null);
                Assert.Equal("Rome", UnityEngine.Object.FindObjectOfType<PlayMenu>().ChosenArea.name);
            }
            finally
            {
                WebService.Server.Stop();
                File.Delete(Path.Combine(dir, "Config", "devConfig.json"));
                Config.instance.Reload();
            }
        }

        // Frames at the pace of the server's replies, until the condition holds.
        static void RunUntil(Func<bool> done)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(60))
            {
                Host.Frame();
                System.Threading.Thread.Sleep(1);
            }
            Assert.True(done());
        }

        // The shipped scenario is listed; chosen with a difficulty, it starts.
        [Fact]
        public void ScenariosAreListedAndStart()
        {
            Start("scenarios", "click scenariosBtn\nclick ScenarioTag(Clone)\nwait 5\nclick medium\nclick startBtn\n");
            Assert.IsType<ManagementState>(GameStateManager.instance.CurrentState);
        }
    }
}
