using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.utilities.achievements;
using com.drarezo.utilities.achievements.platforms;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class SummarySavesTests
    {
        const string Menu = "wait 1\nkey Space\nwait 3\n";
        const string Management = Menu + "click optionsBtn\nclick tutorialsToggle\nclick saveBtn\nclick campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\nwait 60\nclick startButton\nwait 2\n";
        // The duty's time runs fast; after it, the duty goes on until its scenes and calls are
        // over, and the player waits for the summary (the lines after this wait for its log).
        const string DutyEnd = "click speed4Button\nDUTY ENDED\n";
        // A minute's duty for the dev config. Tests that need no incidents or calls turn them off:
        // a scene that a unit at its station takes up on its own (an armed assault whose injured
        // wait for an ambulance) keeps the duty open.
        const string QuietDuty = "\"game\": {\"dutyTime\": 60}, \"incidents\": {\"generateIncidents\": false, \"generateCalls\": false}";

        // A minute's duty (the dev config's duty time) with reputation earned ends in the summary
        // with its statistics; Continue goes back to management with the duty's profit added. The
        // duty is started from the menu's Continue, which loads the newest save: the autosave. Its
        // police unit, sent to a theft, gives the suspect his bill (the members know their squad
        // again after the load).
        [Fact]
        public void ADutyEndsInTheSummaryAndContinueAddsItsProfit()
        {
            string dir = Folder("summary");
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{" + QuietDuty + "}");
            Play(Management);
            int money = GameManager.instance.levelData.Money;

            var log = Play(Menu + "click continueBtn\nwait 60\nclick startButton\nwait 2\nclick startDeploymentButton\nwait 2\nEnableCheats\nAddReputation 500\n" +
                "SpawnIncident rep_theft\nwait 2\npoint GroundUnit_1\npoint rep_theft/IncidentScene right\n" + DutyEnd + "click nextDutyButton\nwait 2\n");

            LevelData level = GameManager.instance.levelData;
            Assert.Contains("p1 (SUSPECT): DONE, bill given", log);
            Assert.Contains("event: DutyResult_REGULAR/Warsaw/dn1/1", GoogleAnalyticsV4.getInstance().recorded);
            Assert.Contains(LEManager.Get("text.descriptions.Total profit"), DutySummary.instance.detailsText.text);
            Assert.False(DutySummary.instance.animator.gameObject.activeSelf);
            Assert.Equal(GameMode.MANAGEMENT, GameManager.instance.GameMode);
            Assert.Equal(1, level.dutyNumber);
            Assert.True(level.prevDutyProfit > 0);
            Assert.Equal(money + level.prevDutyProfit, level.Money);
            Assert.Contains("\"dutyNumber\":1", File.ReadAllText(Path.Combine(dir, "Saves", "Save_campaign_autosave_Warsaw.info.json")));
        }

        // A lost duty (no reputation earned) shows the game over; redo reloads the duty's autosave.
        [Fact]
        public void ALostDutyShowsTheGameOverAndRedoReloadsItsStart()
        {
            string dir = Folder("gameover");
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{" + QuietDuty + "}");
            Play(Management + "click startDeploymentButton\n" + DutyEnd + "click redoButton\nwait 60\nclick startButton\nwait 2\n");
            Assert.Contains("event: DutyResult_GAMEOVER/Warsaw/dn1/1", GoogleAnalyticsV4.getInstance().recorded);
            Assert.Equal(GameMode.MANAGEMENT, GameManager.instance.GameMode);
            Assert.Equal(0, GameManager.instance.levelData.dutyNumber);
        }

        // A promotion (the console's Promote) turns Continue into the add-districts view; its start
        // reloads the game with the campaign's next district added.
        [Fact]
        public void APromotionAddsTheNextDistrict()
        {
            string dir = Folder("promotion");
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{\"devCommands\": true, " + QuietDuty + "}");
            Play(Management + "Promote\nclick startDeploymentButton\nwait 2\nAddReputation 500\n" + DutyEnd + "click nextDutyButton\nwait 10\nclick startBtn\nwait 60\nclick startButton\nwait 2\n");
            LevelData level = GameManager.instance.levelData;
            Assert.Equal(new long[] { 33607501, 33607502 }, level.districtsData.areas.Select(a => a.id).ToArray());
            Assert.False(level.readyToPromotion);
            Assert.Equal(GameMode.MANAGEMENT, GameManager.instance.GameMode);
        }

        // A free game's Continue, with the career points for a neighbour, opens the add-districts
        // view (the expansion is due); a district that is no neighbour is refused, the neighbour
        // pressed on the map is bought and the game reloads with it.
        [Fact]
        public void AFreeGameAddsTheNeighbourPickedOnTheMap()
        {
            string dir = Folder("neighbour");
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{" + QuietDuty + "}");
            Play(Menu + "click optionsBtn\nclick tutorialsToggle\nclick saveBtn\nUnlockAllCareerStages\nclick freeGameBtn\npick searchInput Warsaw\nclick searchBtn\npause 20\nclick CitySuggestionTag(Clone)\npause 15\nclick SENIOR\nwait 5\nclick startBtn\nclick NORMAL\nwait 60\npause 20\nclick startButton\nwait 2\n" +
                "click startDeploymentButton\nwait 2\nEnableCheats\nAddReputation 500\nAddCareerPoints 10\n" + DutyEnd + "click nextDutyButton\nwait 10\npress districtsViewport\nwait 2\npress districtsViewport -53 -53\nwait 2\nclick startBtn\nwait 60\npause 20\nclick startButton\nwait 2\n");
            LevelData level = GameManager.instance.levelData;
            Assert.Equal(new long[] { 33607501, 33607503 }, level.districtsData.areas.Select(a => a.id).ToArray());
            Assert.Equal(3, level.CareerPoints);
        }

        // A scenario won on hard ends in the congratulations with the gold medal, kept in
        // scenarios.json, and the duty's incidents listed. The incidents' seed keeps them to ones
        // that end on their own (see QuietDuty).
        [Fact]
        public void AWonScenarioKeepsItsMedal()
        {
            string dir = Folder("medal");
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{\"game\": {\"dutyTime\": 60}, \"incidents\": {\"seed\": 1}}");
            Play(Menu + "click optionsBtn\nclick tutorialsToggle\nclick saveBtn\nclick scenariosBtn\nclick ScenarioTag(Clone)\nwait 5\nclick hard\nclick startBtn\nwait 60\nclick startButton\nwait 2\nclick startDeploymentButton\nwait 2\nEnableCheats\nAddReputation 500\n" + DutyEnd);
            Assert.Contains(GoogleAnalyticsV4.getInstance().recorded, r => r.StartsWith("event: DutyResult_CONGRATS/"));
            Assert.True(DutySummary.instance.gold.activeSelf);
            Assert.False(DutySummary.instance.bronze.activeSelf);
            Assert.True(DutySummary.instance.incidentList.HowMuchElemnts() > 0);
            Assert.Contains("\"difficulty\": \"HARD\"", File.ReadAllText(Path.Combine(dir, "Saves", "scenarios.json")));
        }

        // The ESC menu saves to a new slot; the main menu's Load lists it with the autosave and
        // loads it back into management with the same money, units and districts.
        [Fact]
        public void ASlotSaveLoadsBackFromTheMenu()
        {
            string dir = Folder("slot");
            Play(Management + "EnableCheats\nGiveMeTheMoney\nkey Escape\nclick SceneLoader/EscPopUp/popUp/saveBtn\nclick SavedGameTag(Clone)\nwait 1\n");
            LevelData saved = GameManager.instance.levelData;
            int money = saved.Money;
            string[] squads = saved.squads.Select(s => s.squadId).ToArray();
            long[] areas = saved.districtsData.areas.Select(a => a.id).ToArray();
            Assert.True(File.Exists(Path.Combine(dir, "Saves", "Save_slot1.json")));

            Play(Menu + "click loadBtn\nwait 1\n");
            var rows = UnityEngine.Object.FindObjectsOfType<SavedGameTag>();
            Assert.Equal(2, rows.Length);
            Assert.Contains(rows, r => r.transform.Find("saveDate").GetComponent<TMPro.TextMeshProUGUI>().text.StartsWith(LEManager.Get("text.descriptions.autosave")));

            Play(Menu + "click loadBtn\nwait 1\nclick SavedGameTag(Clone)\nwait 60\nclick startButton\nwait 2\n");
            LevelData loaded = GameManager.instance.levelData;
            Assert.Equal(GameMode.MANAGEMENT, GameManager.instance.GameMode);
            Assert.Equal(money, loaded.Money);
            Assert.Equal(squads, loaded.squads.Select(s => s.squadId).ToArray());
            Assert.Equal(areas, loaded.districtsData.areas.Select(a => a.id).ToArray());
        }

        // Without Steam the achievements platform answers as the code's Steam path does: the one
        // that the granter's management start earns (a first duty in the player's own city) is
        // reported and unlocked, and the game goes on.
        [Fact]
        public void AnAchievementIsReportedWithoutSteam()
        {
            string dir = Folder("achievements");
            // The player's place, as the menu's guess by address leaves it: Warsaw.
            File.WriteAllText(Path.Combine(dir, "Config", "playerConfig.json"), "{\"lat\": 52.23, \"lon\": 21.01}");
            Play(Management);
            Assert.True(AchievementsManager.instance.Platform.GetAchievement(AchievementsConfig.achievement_achiv_local).isUnlocked);
            Assert.Equal(GameMode.MANAGEMENT, GameManager.instance.GameMode);
        }

        // The offline platform keeps its achievements in a file: an achievement registered since
        // the file was written is kept beside the file's ones and can be unlocked.
        [Fact]
        public void AnOfflineAchievementNewerThanItsFileCanBeUnlocked()
        {
            Folder("offline-achievements");
            var old = new OfflineAchievements();
            old.AddAchievements(new List<AchievementID> { AchievementsConfig.achievement_achiv_local });
            old.Init();
            old.Unlock(AchievementsConfig.achievement_achiv_local);

            var platform = new OfflineAchievements();
            platform.AddAchievements(new List<AchievementID> { AchievementsConfig.achievement_achiv_local, AchievementsConfig.achievement_achiv_form });
            platform.Init();
            platform.Unlock(AchievementsConfig.achievement_achiv_form);
            Assert.True(platform.GetAchievement(AchievementsConfig.achievement_achiv_local).isUnlocked);
            Assert.True(platform.GetAchievement(AchievementsConfig.achievement_achiv_form).isUnlocked);
        }

        // A save from another version, or one made with a DLC that is now missing, is listed but
        // can't be chosen, and Continue (which takes the newest valid save) is hidden.
        [Fact]
        public void SavesFromAnotherVersionOrAMissingDlcAreRefused()
        {
            string dir = Folder("refused");
            Save(dir, "Save_old", "{}", "\"saveVersion\":\"0.0\"");
            Save(dir, "Save_water", "{}", "\"saveVersion\":\"0.1\",\"dlcWater\":true");
            Play(Menu + "click loadBtn\nwait 1\nclick SavedGameTag(Clone)\nwait 1\n", false);

            var rows = UnityEngine.Object.FindObjectsOfType<SavedGameTag>();
            Assert.Equal(2, rows.Length);
            Assert.All(rows, r => Assert.False(r.GetComponent<Button>().interactable));
            Assert.All(rows, r => Assert.True(r.transform.Find("unsupported").gameObject.activeSelf));
            Assert.IsType<MainMenuState>(GameStateManager.instance.CurrentState);
            Assert.Null(GameObject.Find("continueBtn"));
        }

        // A broken save file: Continue shows the code's error popup and the menu stays.
        [Fact]
        public void ABrokenSaveShowsTheErrorPopup()
        {
            string dir = Folder("broken");
            Save(dir, "Save_broken", "{ \"money\": ", "\"saveVersion\":\"0.1\"");
            Play(Menu + "click continueBtn\nwait 1\n", false);

            var popUp = GameObject.Find("PopUpPanel").GetComponent<PopUpWindowVariables>();
            Assert.Equal(LEManager.Get("text.descriptions.Sory fail on load Save"), popUp.text.text);
            Assert.IsType<MainMenuState>(GameStateManager.instance.CurrentState);
        }

        static string Folder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "summary-saves-" + name + "-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            return dir;
        }

        // One start of the game (its settings read anew from the folder), with the web-service
        // stand-in beside it; returns the lines that it logged.
        static List<string> Play(string input, bool server = true)
        {
            if (server)
                WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            try
            {
                com.drarezo.operator112.util.Config.instance.Reload();
                Host.Reset();
                using (var player = new Player(input))
                {
                    Program.Run(player, false);
                    return player.log;
                }
            }
            finally
            {
                WebService.Server.Stop();
            }
        }

        // The input lines of a player, who waits at the line "DUTY ENDED" until the game logs the
        // duty's end (at most five minutes), and then two seconds more for its summary; "pause <n>"
        // is the player waiting n real seconds (for the web service's answers).
        sealed class Player : StringReader
        {
            readonly System.Threading.ManualResetEventSlim ended = new System.Threading.ManualResetEventSlim();
            public readonly List<string> log = new List<string>();

            public Player(string input) : base(input) => Application.logMessageReceived += Logged;

            void Logged(string message, string stackTrace, LogType type)
            {
                lock (log) log.Add(message);
                if (message == "DUTY ENDED")
                    ended.Set();
            }

            public override string ReadLine()
            {
                string line = base.ReadLine();
                if (line != null && line.StartsWith("pause "))
                    System.Threading.Thread.Sleep(int.Parse(line.Substring(6)) * 1000);
                if (line != "DUTY ENDED")
                    return line;
                ended.Wait(TimeSpan.FromMinutes(5));
                return "wait 2";
            }

            protected override void Dispose(bool disposing)
            {
                Application.logMessageReceived -= Logged;
                base.Dispose(disposing);
            }
        }

        static void Save(string dir, string name, string data, string info)
        {
            Directory.CreateDirectory(Path.Combine(dir, "Saves"));
            File.WriteAllText(Path.Combine(dir, "Saves", name + ".json"), data);
            File.WriteAllText(Path.Combine(dir, "Saves", name + ".info.json"), "{\"fileName\":\"" + name + "\",\"cityName\":\"Warsaw\"," + info + "}");
        }
    }
}
