using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.drarezo.operator112;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.util;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class DutyIncidentsCallsTests : IDisposable
    {
        const string Start = "wait 1\nkey Space\nwait 3\nclick optionsBtn\nclick tutorialsToggle\nclick saveBtn\nclick campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\nwait 150\nclick startButton\nwait 2\nclick startDeploymentButton\n";

        // A duty of the campaign's first district from the menu, the dev config's game settings
        // (when given) beside the web-service stand-in's addresses, and the player config's map
        // display (when given); returns the game's log lines.
        static List<string> Duty(string name, string game, string input, string display = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "duty-tests-" + name + "-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            if (game != null)
                File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{\"game\": " + game + "}");
            if (display != null)
                File.WriteAllText(Path.Combine(dir, "Config", "playerConfig.json"), "{\"display\": " + display + "}");
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            Config.instance.Reload();
            var log = new List<string>();
            Application.LogCallback keep = (line, stack, type) => log.Add(line);
            try
            {
                Application.logMessageReceived += keep;
                Host.Reset();
                Program.Run(new StringReader(Start + input), false);
            }
            finally
            {
                Application.logMessageReceived -= keep;
                WebService.Server.Stop();
            }
            return log;
        }

        // The duty's caches (the calls' missing voices) are left as the next level's load clears them.
        public void Dispose() => com.drarezo.utilities.SceneLoader.SceneLoader.ODCleanStatic1All();

        // The district generator spawns incidents of the shipped types, each a scene on
        // the map counting down its time to react; the opened list shows them, and a scene left
        // alone expires, leaving the list with its statistics. The new incident button shows only
        // while an incident waits to be opened, and opens it.
        [Fact]
        public void IncidentsSpawnAreListedAndExpire()
        {
            var log = Duty("incidents", null, "click newIncidentButton\nwait 10\nclick GameManager/incidentsList/expandButton\nclick speed4Button\nwait 80\n" +
                "click newIncidentButton\nclick pauseButton\nwait 1\n");

            var game = GameManager.instance;
            var stats = game.levelData.activeStatistics.incidentsStats;
            Assert.True(stats.Sum(s => s.occurrences) >= 3);
            Assert.All(stats, s => Assert.StartsWith("rep_", s.incidentTypeId));
            Assert.True(stats.Sum(s => s.timedOut) >= 1);
            Assert.NotEmpty(game.incidentList);
            Assert.Equal(game.incidentList.Count, game.InGameUI.incidentsList.ContentRoot.Cast<Transform>().Count(row => row.gameObject.activeSelf));
            Assert.All(game.sceneList.Where(s => s.Initialized), s => Assert.True(s.timeToReact > 0));
            Assert.Single(log, l => l == "Nothing to click named newIncidentButton");
            Assert.NotNull(game.incidentInfo.scene);
        }

        // A ringing call is picked up, the caller's address answered, which sets the
        // location: the call's incident is on the map, and its report's rating goes to the
        // rating service. The README's example: the first call rings about 96 s into a duty of
        // the default length; before it, there is no call button to click. With the map's extra
        // unit info on, a unit pointed at shows its tooltip: its squad and vehicle.
        [Fact]
        public void CallIsAnsweredBecomesItsIncidentAndIsRated()
        {
            var log = Duty("calls", "{\"showCallsRating\": true}",
                "click newCallButton\nwait 100\nclick newCallButton\nwait 5\nclick DialogueOption(Clone)\nwait 10\nclick star4\nclick GameManager/IncidentInfo/closeButton\nwait 10\n" +
                "point GroundUnit_1\n", "{\"extraUnitInfoEnable\": true}");

            var call = GameManager.instance.conversationsPlayedThisDuty.Values.Single();
            Assert.True(call.isLocationSet);
            Assert.Equal(1, call.amountOfCorrectAnswer);
            Assert.Contains(GameManager.instance.incidentList, i => i.incidentInstance.conversation == call && i.scenes.Count == 1);
            Assert.Contains(call.id, Config.instance.playerConfig.idCallsRatingStars);
            string ratings = Path.Combine((string)typeof(WebService.Server).GetField("DataPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null), "ratings.csv");
            Assert.Contains(File.ReadAllLines(ratings), l => l.Contains(",4," + call.id + ","));
            Assert.Single(log, l => l == "Nothing to click named newCallButton");
            Assert.True(GameManager.instance.unitList.Single(u => u.name == "GroundUnit_1").statusTooltipTrigger.displayed);
            Assert.Equal("Squad 1 - Police car", Tooltip.CurentInstanceTooltip.title.text);
            Assert.DoesNotContain(log, l => l.StartsWith("Coroutine couldn't be started"));
        }

        // A call left ringing past its pick-up time is ignored: its incident never reaches the map
        // and costs the call timeout penalty, not the scene's own ignore value.
        [Fact]
        public void IgnoredCallCostsTheTimeoutPenalty()
        {
            Duty("ignored", "{\"dutyTime\": 600}", "wait 70\n");

            var ignored = GameManager.instance.levelData.activeStatistics.incidentsRemovedFromMap.Single(i => i.conversation != null);
            Assert.Equal(Config.instance.devConfig.incidents.callTimeoutPenalty, ignored.opinionEffect);
            Assert.False(ignored.conversation.isLocationSet);
            Assert.DoesNotContain(GameManager.instance.incidentList, i => i.incidentInstance == ignored);
            Assert.Empty(GameManager.instance.unmappedCalls);
        }
    }
}
