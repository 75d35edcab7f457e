using System;
using System.IO;
using com.drarezo.operator112;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.util;
using LocalizationEditor;
using UnityEngine;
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
        // language; Reset (after its popup) brings the defaults back.
        [Fact]
        public void OptionsSaveToThePlayerConfigAndReset()
        {
            string dir = Start("options", "click optionsBtn\npick quality High\npick language Polski\nclick saveBtn\n");
            string config = File.ReadAllText(Path.Combine(dir, "Config", "playerConfig.json"));
            Assert.Contains("\"qualityLevel\": 2", config);
            Assert.Contains("\"preferredLanguage\": \"pl-PL\"", config);

            Start("options", "click optionsBtn\nclick resetBtn\nclick confirmationButton\nclick saveBtn\n", false);
            Assert.Equal("en-US", LEManager.CurrentLocSet);
            Assert.DoesNotContain("pl-PL", File.ReadAllText(Path.Combine(dir, "Config", "playerConfig.json")));
        }

        // The credits overlay shows over the menu and goes on skip, or at its end.
        [Fact]
        public void CreditsShowAndEnd()
        {
            Start("credits", "click creditsBtn\nwait 1\n");
            Assert.NotNull(GameObject.Find("CreditsCanvas(Clone)"));
            Assert.True(Host.Click("skipButton"));
            Host.Frame();
            Assert.Null(GameObject.Find("CreditsCanvas(Clone)"));

            Assert.True(Host.Click("creditsBtn"));
            Assert.True(Host.RunUntil(() => GameObject.Find("CreditsCanvas(Clone)") == null, 30 * 60));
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
        // the state is management and the tips loader loads the gameplay scene.
        [Fact]
        public void CampaignCityStartsTheGame()
        {
            Start("campaign", "click campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\n");
            Assert.IsType<ManagementState>(GameStateManager.instance.CurrentState);
            Assert.True(com.drarezo.utilities.SceneLoader.SceneLoader.instance.IsLoading);
        }

        // Free game: a city found by name (the web-service stand-in answers), its districts view, a
        // starting district pressed on the map and Start open the difficulty window.
        [Fact]
        public void FreeGameSearchOpensTheCitysDistricts()
        {
            string dir = null;
            try
            {
                dir = Start("freegame", "click freeGameBtn\npick searchInput Warsaw\nclick searchBtn\n", server: true);
                RunUntil(() => GameObject.Find("CitySuggestionTag(Clone)") != null);
                Host.Frame();
                Assert.True(Host.Click("CitySuggestionTag(Clone)"));
                RunUntil(() => GameObject.Find("JUNIOR") != null);
                Assert.True(Host.Click("JUNIOR"));
                Host.RunUntil(() => false, 60);
                Assert.True(Host.Hover("districtsViewport"));
                Host.TapKey(KeyCode.Mouse0);
                Host.RunUntil(() => false, 30);
                Assert.True(Host.Click("startBtn"));
                Assert.NotNull(GameObject.Find("levelDificultyWindow"));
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
