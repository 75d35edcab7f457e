using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using com.drarezo.errorhandler;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Mods, the console in the game, error reports, audience votes and the random district, each from the start as a
    // player gives it input.
    [Collection("Host")]
    public class ModsConsoleTests
    {
        // A new persistent folder, the one that the game and the stand-in's dev config use from now on.
        static string Folder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "mods-console-tests", name);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            return dir;
        }

        // The game in its own process, as a player starts it (mods are read once a process); returns its log.
        static string Start(string persistent, string lines)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Game.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            start.Environment["GAME_PERSISTENT_DATA_PATH"] = persistent;
            using var game = Process.Start(start);
            game.StandardInput.Write(lines);
            game.StandardInput.Close();
            string log = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            return log;
        }

        // A mod with a vehicle, an incident, a call and a language is loaded at the start; its language is chosen in
        // the options; the mods list of Extras disables it, and the next start loads neither its vehicle nor its
        // language.
        [Fact]
        public void ModIsLoadedAtStartUntilDisabledInTheList()
        {
            string dir = Folder("mods");
            string mod = Path.Combine(dir, "MyMods", "Ambulances");
            foreach (string folder in new[] { "VEHICLES", "INCIDENTS", "CALLS/c_mod_fall", "LANGUAGES" })
                Directory.CreateDirectory(Path.Combine(mod, folder));
            File.WriteAllText(Path.Combine(mod, "VEHICLES", "vehicles.xml"), "<vehicleTypes><vehicle id=\"ve_modambulance\" type=\"MEDICAL\" armour=\"0.1\" teammembersSeats=\"2\" transportSeats=\"2\" maxSpeed=\"1.3\" acceleration=\"1\" offroadSpeedModif=\"0.5\" trafficSpeedModif=\"0.9\" terrain=\"road\" visibility=\"1\" patrols=\"NO\" price=\"12000\" bonuses=\"NONE\" immobilizedBy=\"NONE\" upkeep=\"130\" waterCapacity=\"\" allDrive=\"false\" chaseProficiency=\"0\" /></vehicleTypes>");
            File.WriteAllText(Path.Combine(mod, "INCIDENTS", "mod_incidents.xml"), "<incidentTypes id=\"mod\"><incident id=\"rep_mod_fall\" properties=\"type = medical; popularity = 50\" /></incidentTypes>");
            File.WriteAllText(Path.Combine(mod, "CALLS", "c_mod_fall", "c_mod_fall.xml"), "<data><incident id=\"c_mod_fall\" /></data>");
            File.WriteAllText(Path.Combine(mod, "LANGUAGES", "de-DE.txt"), "{\"__LANGUAGE__\": \"Deutsch\"}");

            string log = Start(dir, "key Space\nwait 2\nclick optionsBtn\npick language Deutsch\nclick saveBtn\nclick extrasBtn\nclick modsBtn\nclick InstalledModTag(Clone)\nclick modsCloseBtn\n");
            Assert.Contains("Vehicles:22", log);
            Assert.Contains("\"preferredLanguage\": \"de-DE\"", File.ReadAllText(Path.Combine(dir, "Config", "playerConfig.json")));
            Assert.Contains("Ambulances", File.ReadAllText(Path.Combine(dir, "MyMods", "disabled.json")));
            Assert.Contains("\"INCIDENTS\"", File.ReadAllText(Path.Combine(mod, "config.json")));

            log = Start(dir, "wait 1\n");
            Assert.Contains("Vehicles:21", log);
            Assert.Contains("no language file for 'de-DE'", log);
        }

        // The game in this process, on its start with the web-service stand-in; returns what it logged.
        static string Run(string lines)
        {
            var log = new System.Text.StringBuilder();
            Application.LogCallback onLog = (condition, stack, type) => log.AppendLine(condition);
            Application.logMessageReceived += onLog;
            Config.instance.Reload();
            Host.Reset();
            Program.Run(new StringReader(lines), false);
            Application.logMessageReceived -= onLog;
            return log.ToString();
        }

        // The console's report during a campaign start: the log, system data, mods and a screenshot, with the
        // player's description, reach the stand-in; with the stand-in stopped the send fails and the window closes.
        [Fact]
        public void ErrorReportReachesTheServiceOrFails()
        {
            string report = "key Space\nwait 2\nclick campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\nwait 10\nReportError\nwait 1\npick ProblemDescription ";
            string description = "no ambulance came " + Guid.NewGuid();
            Folder("report");
            int port = WebService.Server.Start(0);
            WebService.Server.WriteDevConfig(port);
            Run(report + description + "\nclick sendReportBtn\nwait 60\n");
            WebService.Server.Stop();
            string reports = Environment.GetEnvironmentVariable("WEBSERVICE_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "webservice");
            string sent = Directory.GetFiles(reports, "error-report-*.json").Select(File.ReadAllText).Single(r => r.Contains(description));
            Assert.Contains("\"installedMods\"", sent);
            Assert.Contains("\"screenshot\":\"/9j/", sent);
            Assert.Contains("OnStateEnter ManagementState", sent);

            Folder("report-failed");
            WebService.Server.WriteDevConfig(port);
            Assert.Contains("Error report - error", Run(report + "again\nclick sendReportBtn\nwait 60\n"));
            Assert.False(ErrorHandler.instance.UiCanvas.activeSelf);
        }

        // In management the locked commands wait for EnableCheats; typed lines then give money, save, start and finish
        // a duty with an incident spawned, and load the save; an argument of the wrong type is refused, and an
        // incident id that no type has only warns.
        [Fact]
        public void ConsoleCommandsRunInTheGame()
        {
            string dir = Folder("console");
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            string log;
            try
            {
                log = Run("key Space\nwait 2\nclick optionsBtn\nclick tutorialsToggle\nclick saveBtn\nclick campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\nwait 60\nclick startButton\nwait 2\n" +
                    "GiveMeTheMoney\nEnableCheats\nGiveMeTheMoney\nAddCareerPoints many\nSaveGame mysave\nclick startDeploymentButton\nwait 5\n" +
                    "SpawnIncident rep_nosuch\nwait 2\nSpawnIncident rep_theft\nwait 10\nFinishDuty\nwait 10\nLoadGame mysave.json\nwait 5\n");
            }
            finally
            {
                WebService.Server.Stop();
            }
            Assert.Contains("Unknown command: GiveMeTheMoney", log);
            Assert.Contains("Argument amount of AddCareerPoints: 'many' is not a Int32", log);
            Assert.Contains("No incident with type rep_nosuch", log);
            Assert.Contains("from incident id=<color=green>rep_theft</color>", log);
            Assert.Contains("levelData.dutyNumber=1", log);
            Assert.Contains("\"money\": 10", File.ReadAllText(Path.Combine(dir, "Saves", "mysave.json")));
            // The save from before the duty is the game now.
            Assert.IsType<ManagementState>(GameStateManager.instance.CurrentState);
            Assert.Equal(0, LevelDataHelper.GetLevelData().dutyNumber);
            Assert.True(LevelDataHelper.GetLevelData().money > 10000000);
        }

        // The console's LoadRandomDistrict starts a free game on the district the stand-in picks; with a channel set,
        // its duty polls the audience: the voted incident spawns, a round without votes logs so.
        [Fact]
        public void RandomDistrictFreeGameSpawnsTheVotedIncident()
        {
            string dir = Folder("votes"), channel = "channel-" + Guid.NewGuid();
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{\"overrideProdConfigVersion\": 1, \"devCommands\": true}");
            int port = WebService.Server.Start(0);
            WebService.Server.WriteDevConfig(port);
            Config.instance.Reload();
            Config.instance.playerConfig.twitch = new TwitchConfig { channelId = channel, incidentsInterval = 15, incidentsLimit = 2 };
            Config.instance.SavePlayerConfig();
            // A viewer votes for the second incident as soon as the poll is open.
            bool stop = false;
            var viewer = System.Threading.Tasks.Task.Run(() =>
            {
                using var http = new System.Net.Http.HttpClient();
                while (!stop && !http.GetAsync("http://127.0.0.1:" + port + "/Votes?action=vote&option=2&channelId=" + channel).Result.IsSuccessStatusCode)
                    System.Threading.Thread.Sleep(20);
            });
            string log;
            try
            {
                log = Run("wait 1\nkey Space\nwait 3\nclick optionsBtn\nclick tutorialsToggle\nclick saveBtn\nLoadRandomDistrict\nwait 60\nclick startButton\nwait 2\nclick startDeploymentButton\nwait 60\n");
            }
            finally
            {
                stop = true;
                viewer.Wait();
                WebService.Server.Stop();
            }
            var level = LevelDataHelper.GetLevelData();
            Assert.Contains("Generating random district: " + level.districtsData.areas.Single().Name, log);
            Assert.False(level.campaignData.isCampaignPlay);
            Assert.Contains("from incident id=<color=green>rep_armedassault</color>", log);
            Assert.Contains("There were no votes for current incident set", log);
        }

        // With the service down, LoadRandomDistrict goes back to the main menu and its camera.
        [Fact]
        public void RandomDistrictWithoutServiceGoesBackToMenu()
        {
            string dir = Folder("random-failed");
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{\"overrideProdConfigVersion\": 1, \"devCommands\": true}");
            int port = WebService.Server.Start(0);
            WebService.Server.Stop();
            WebService.Server.WriteDevConfig(port);
            Assert.Contains("Random service failed", Run("wait 1\nkey Space\nwait 3\nLoadRandomDistrict\nwait 60\n"));
            Assert.IsType<MainMenuState>(GameStateManager.instance.CurrentState);
            Assert.True(com.drarezo.operator112.managers.CameraManager.instance.MenuCamera.gameObject.activeSelf);
        }
    }
}
