using System;
using System.IO;
using System.Linq;
using System.Reflection;
using com.drarezo.operator112;
using com.drarezo.operator112.managers;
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
        // (when given) beside the web-service stand-in's addresses.
        static string Duty(string name, string game, string input)
        {
            string dir = Path.Combine(Path.GetTempPath(), "duty-tests-" + name + "-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            if (game != null)
                File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{\"game\": " + game + "}");
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            Config.instance.Reload();
            try
            {
                Host.Reset();
                Program.Run(new StringReader(Start + input), false);
            }
            finally
            {
                WebService.Server.Stop();
            }
            return dir;
        }

        // The duty's caches (the calls' missing voices) are left as the next level's load clears them.
        public void Dispose() => com.drarezo.utilities.SceneLoader.SceneLoader.ODCleanStatic1All();

        // Job 11: the district generator spawns incidents of the shipped types, each a scene on
        // the map counting down its time to react; the opened list shows them, and a scene left
        // alone expires, leaving the list with its statistics.
        [Fact]
        public void IncidentsSpawnAreListedAndExpire()
        {
            Duty("incidents", null, "wait 10\nclick GameManager/incidentsList/expandButton\nclick speed4Button\nwait 80\nclick pauseButton\nwait 1\n");

            var game = GameManager.instance;
            var stats = game.levelData.activeStatistics.incidentsStats;
            Assert.True(stats.Sum(s => s.occurrences) >= 3);
            Assert.All(stats, s => Assert.StartsWith("rep_", s.incidentTypeId));
            Assert.True(stats.Sum(s => s.timedOut) >= 1);
            Assert.NotEmpty(game.incidentList);
            Assert.Equal(game.incidentList.Count, game.InGameUI.incidentsList.ContentRoot.Cast<Transform>().Count(row => row.gameObject.activeSelf));
            Assert.All(game.sceneList.Where(s => s.Initialized), s => Assert.True(s.timeToReact > 0));
        }

        // Job 12: a ringing call is picked up, the caller's address answered, which sets the
        // location: the call's incident is on the map, and its report's rating goes to the
        // rating service. The README's example: the first call rings about 96 s into a duty of
        // the default length.
        [Fact]
        public void CallIsAnsweredBecomesItsIncidentAndIsRated()
        {
            Duty("calls", "{\"showCallsRating\": true}",
                "wait 100\nclick newCallButton\nwait 5\nclick DialogueOption(Clone)\nwait 10\nclick star4\nclick GameManager/IncidentInfo/closeButton\nwait 10\n");

            var call = GameManager.instance.conversationsPlayedThisDuty.Values.Single();
            Assert.True(call.isLocationSet);
            Assert.Equal(1, call.amountOfCorrectAnswer);
            Assert.Contains(GameManager.instance.incidentList, i => i.incidentInstance.conversation == call && i.scenes.Count == 1);
            Assert.Contains(call.id, Config.instance.playerConfig.idCallsRatingStars);
            string ratings = Path.Combine((string)typeof(WebService.Server).GetField("DataPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null), "ratings.csv");
            Assert.Contains(File.ReadAllLines(ratings), l => l.Contains(",4," + call.id + ","));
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
