using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.drarezo.operator112;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.util;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The story modules, tutorials and cutscenes from the start, as a player gives the input: a
    // scenario or the campaign from the menu, the map from the web-service stand-in, management,
    // then a duty. The game's own log lines tell the steps.
    [Collection("Host")]
    public class StoryTutorialTests
    {
        const string Scenario = "wait 1\nkey Space\nwait 3\nclick scenariosBtn\nclick ScenarioTag(Clone)\nwait 5\nclick medium\nclick startBtn\nwait 600\nclick startButton\nwait 5\n";
        const string Campaign = "wait 1\nkey Space\nwait 3\nclick campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\nwait 600\nclick startButton\nwait 5\n";

        static string dir;

        static List<string> Run(string name, string lines)
        {
            Host.Reset();
            dir = Path.Combine(Path.GetTempPath(), "story-tests-" + name + "-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{\"overrideProdConfigVersion\": 1, \"devCommands\": true}");
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            // One process runs every start: the config is read again from this test's folder.
            Config.instance.Reload();
            var log = new List<string>();
            Application.LogCallback keep = (line, stack, type) => log.Add(line);
            try
            {
                Application.logMessageReceived += keep;
                Program.Run(new StringReader(lines), false);
            }
            finally
            {
                Application.logMessageReceived -= keep;
                WebService.Server.Stop();
            }
            return log;
        }

        // The scenario's modules start with it: the difficulty's objective shows in the objectives
        // panel; on the first duty the module's earthquake and its incidents come, its call rings;
        // at the duty's end the objective is checked and the modules finish.
        [Fact]
        public void ScenarioModulesRunTheirEventsAndObjective()
        {
            var log = Run("modules", Scenario + "click SkipTutorialButton\nclick objectivesPanelButton\nwait 1\n" +
                "click SkipTutorialButton\nclick startDeploymentButton\nwait 2\nclick SkipTutorialButton\nwait 120\nEnableCheats\nFinishDuty\nwait 5\n");

            Assert.Contains("Activated story module sm_scenario_medium", log);
            Assert.Contains("Unlocked feature NewSquad", log);
            Assert.Contains(Resources.FindObjectsOfTypeAll<ObjectiveLabel>(), l => l.GetComponentsInChildren<TextMeshProUGUI>(true).Any(t => t.text == "Keep order"));
            Assert.Contains("<color=red>Scenario event</color> : event_earthquake initialized on duty 0", log);
            Assert.Contains(log, l => l.StartsWith("SpawnSceneById") && (l.Contains("rep_housefire") || l.Contains("rep_treeonroad")));
            Assert.Contains("Scheduling call 'c_schoolbomb_false'", log);
            Assert.Contains(" OBJECTIVE obj_scenario_medium FAILED", log);
            Assert.Contains("Story module sm_scenario COMPLETED", log);
            Assert.Contains("Story module sm_scenario_medium FAILED", log);
        }

        // A first campaign duty: the deployment tip holds the start once, the first duty's
        // tutorial shows its steps one confirm at a time, then the tutorial call rings. The replay
        // button starts the tutorial again, the skip button ends it, and it stays played.
        [Fact]
        public void FirstCampaignDutyRunsTheTutorial()
        {
            var log = Run("tutorial", Campaign + "click startDeploymentButton\nwait 1\nclick confirmButton\nclick startDeploymentButton\nwait 2\n" +
                "click confirmButton\nwait 1\nclick confirmButton\nwait 1\nclick confirmButton\nwait 1\nclick confirmButton\nwait 120\n" +
                "click confirmButton\nwait 1\nclick replayTutorialButton\nwait 1\nclick SkipTutorialButton\nwait 1\n");

            Assert.Contains("New duty not started", log);
            var steps = log.Where(l => l.StartsWith("Missing audio file for tutorial")).Select(l => l.Substring(l.LastIndexOf(' ') + 1)).ToList();
            Assert.Equal(new[] { "tutorial_v2_deploy_tip", "tutorial_duty_cutscene1_alpha", "tutorial_duty_map", "tutorial_duty_teams",
                "tutorial_duty_wait_incident", "tutorial_v2_new_call", "tutorial_duty_cutscene1_alpha" }, steps);
            Assert.Contains(log, l => new[] { "c_tutorial", "c_elevator_stuck", "c_followed_remastered", "c_schoolbomb_false" }.Any(c => l == "starting call " + c));
            Assert.False(TutorialManager.instance.tutorialObj.activeSelf);
            string config = File.ReadAllText(Path.Combine(dir, "Config", "playerConfig.json"));
            Assert.Contains("\"tutorial_duty\"", config);
            Assert.Contains("\"tutorial_v2_deploy_tip\"", config);
        }

        // An earthquake started during a duty plays its cutscene: the cutscene scene loads beside
        // the gameplay, its timeline ends it, the scene goes and the duty runs on.
        [Fact]
        public void EarthquakeCutscenePlaysAndTheDutyGoesOn()
        {
            var log = Run("cutscene", Campaign + "click startDeploymentButton\nwait 1\nclick SkipTutorialButton\nclick startDeploymentButton\nwait 2\n" +
                "click SkipTutorialButton\nwait 5\nStartEvent event_earthquake\nwait 90\n");

            Assert.Contains("run cutscene name=cutscene_earthquake", log);
            Assert.Contains("OnsceneLoaded 221 scene.name=CutScenes", log);
            Assert.Contains("Command center transition finished", log);
            Assert.Equal(1, SceneManager.sceneCount);
            Assert.Equal(GameMode.DUTY, GameManager.instance.GameMode);
            Assert.True(Time.timeScale > 0);
        }
    }
}
