using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.drarezo.operator112;
using com.drarezo.operator112.animation;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;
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
        const string NoTutorials = "click optionsBtn\nclick tutorialsToggle\nclick saveBtn\n";
        const string Scenario = "click scenariosBtn\nclick ScenarioTag(Clone)\nwait 5\nclick medium\nclick startBtn\nwait 600\nclick startButton\nwait 5\n";
        const string Campaign = "click campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\nwait 600\nclick startButton\nwait 5\n";

        static string dir;

        static List<string> Run(string name, string lines, string game = "{}", string config = "")
        {
            Host.Reset();
            dir = Path.Combine(Path.GetTempPath(), "story-tests-" + name + "-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"), "{\"overrideProdConfigVersion\": 1, \"devCommands\": true, \"game\": " + game + config + "}");
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            // One process runs every start: the config is read again from this test's folder.
            Config.instance.Reload();
            var log = new List<string>();
            Application.LogCallback keep = (line, stack, type) => log.Add(line);
            try
            {
                Application.logMessageReceived += keep;
                Program.Run(new StringReader("wait 1\nkey Space\nwait 3\n" + lines), false);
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
        // at the duty's end the objective is met, the modules finish and the medal is kept.
        [Fact]
        public void ScenarioModulesRunTheirEventsAndObjective()
        {
            var log = Run("modules", Scenario + "click SkipTutorialButton\nclick objectivesPanelButton\nwait 1\n" +
                "click SkipTutorialButton\nclick startDeploymentButton\nwait 2\nclick SkipTutorialButton\nwait 120\nEnableCheats\nAddReputation 50\nFinishDuty\nwait 5\n");

            Assert.Contains("Activated story module sm_scenario_medium", log);
            Assert.Contains("Unlocked feature NewSquad", log);
            Assert.Contains(Resources.FindObjectsOfTypeAll<ObjectiveLabel>(), l => l.GetComponentsInChildren<TextMeshProUGUI>(true).Any(t => t.text == "Keep order"));
            Assert.Contains("<color=red>Scenario event</color> : event_earthquake initialized on duty 0", log);
            Assert.Contains(log, l => l.StartsWith("SpawnSceneById") && (l.Contains("rep_housefire") || l.Contains("rep_treeonroad")));
            Assert.Contains("Scheduling call 'c_schoolbomb_false'", log);
            Assert.Contains(" OBJECTIVE obj_scenario_medium COMPLETED", log);
            Assert.Contains("Story module sm_scenario COMPLETED", log);
            Assert.Contains("Story module sm_scenario_medium COMPLETED", log);
            Assert.Contains("\"difficulty\": \"NORMAL\"", File.ReadAllText(Path.Combine(dir, "Saves", "scenarios.json")));
        }

        // The scenario events with the call that each rings and the incidents that it puts on the map
        // (null: none). The story's event rings its calls only with a story module's parameters, and
        // no incident is tagged for it; the final chase rings its call only from a story module's
        // map cell. Left out, as they start at random: the area fires, whose park cell is drawn among
        // the densest ten, one of them the fire grid's cell (0, 0), which the park finder takes for no
        // park.
        static readonly (string Event, string Call, string[] Incidents)[] Events =
        {
            ("event_nuclearwaste", null, new[] { "rep_nuclearewaste" }),
            ("event_planecrash", "c_pre_planecrash", new[] { "rep_plane" }),
            ("event_protest", "c_op_riot_protests", new string[0]),
            ("event_spill", "c_op_spill", new string[0]),
            ("event_tornado", "c_op_tornado", new string[0]),
            ("event_traffic", "c_op_traffic", new string[0]),
            ("event_train_crash", "c_op_railroad", new string[0]),
            ("event_vip", "c_op_vip", new[] { "rep_vip_protest" }),
            ("event_pre_vip", "c_pre_vip", new[] { "rep_vip_protest" }),
            ("event_bus", "c_op_bus", new string[0]),
            ("event_concert", null, new[] { "rep_concert" }),
            ("event_backup_notCheckPrerequisites", "c_op_backup", new string[0]),
            ("event_backup", "c_op_backup", new string[0]),
            ("event_gunfight", "c_op_gunfight", new string[0]),
            ("event_final_chase", null, new string[0]),
            ("event_blackout", "c_op_blackout", new string[0]),
            ("event_construction", "c_op_constr", new string[0]),
            ("event_evacuation", "c_op_evac", new string[0]),
            ("campaign_story1", null, null),
        };

        // Each event started in a campaign duty: its call rings and, answered, ends on its dialog's
        // end, which puts the call's scene on the map; its incidents come. A fire unit sent to the
        // first one solves it. The district generator is off; a long duty keeps the other calls
        // away; the protest's and the convoy's routes are shortened to fit the one district; the
        // blackout starts at once, and its cutscene leaves the time paused until a speed button. The
        // backup asks for 3 to 6 crews of one service, so each service gets six squads. The
        // evacuation draws its place first as it is made: seeded then, the game's random draws the
        // hospital, and its call is at one of the district's two hospitals, taken off the map until
        // its scene is over (the duty's end solves it). The duty ends, as its end clears what the
        // calls left (their clips' cache).
        [Fact]
        public void ScenarioEventsRingTheirCallsAndSpawnTheirIncidents()
        {
            string lines = "";
            foreach (var e in Events)
                lines += "StartEvent " + e.Event + "\nwait 3\n" + (e.Call == null ? "" :
                    "click newCallButton\nwait 5\nclick DialogueOption(Clone)\nwait 10\nclick GameManager/IncidentInfo/closeButton\nwait 2\n") +
                    (e.Event == "event_blackout" ? "click speed2Button\n" : "") +
                    (e.Event == Events[0].Event ? "point GroundUnit_10\npoint " + e.Incidents[0] + "/IncidentScene right\n" : "");
            IObjectOnMap[] hospitals = null, left = null;
            Vector3 evacuation = Vector3.zero;
            Application.LogCallback hospital = (line, stack, type) =>
            {
                if (line == "<color=red>Scenario event</color> : event_evacuation initialized on duty 0")
                    UnityEngine.Random.InitState(3);
                if (line == "Scheduling call 'c_op_evac'")
                {
                    var poi = (POI)GameManager.instance.CityArea.Districts.Single().POI;
                    (hospitals, left) = (poi.dictionaryHospital.Keys.ToArray(), poi.TypeToArrayMap[PoiType.HOSPITAL]);
                    evacuation = GameManager.instance.IncidentSpawner.locationCluster["c_op_evac"].position;
                }
            };
            Application.logMessageReceived += hospital;
            var log = Run("events", NoTutorials + Campaign + "click startDeploymentButton\nwait 5\nEnableCheats\n" +
                "AddRandomSquadWithVehicle ve_polcar\n" + string.Concat(Enumerable.Repeat("AddRandomSquadWithVehicle ve_medvan\n", 2)) +
                string.Concat(Enumerable.Repeat("AddRandomSquadWithVehicle ve_firetruck\n", 3)) + lines + "wait 60\nFinishDuty\nwait 5\n", "{\"dutyTime\": 3000}",
                ", \"incidents\": {\"generateIncidents\": false}, \"eventConfig\": {\"protestEventConfig\": {\"distanceFromStartPositionToEndPosition\": 2}, " +
                "\"vipEventConfig\": {\"distanceFromStartPositionToEndPosition\": 2}, \"blackoutEventConfig\": {\"delayBeforeEventStarts\": 0}}");
            Application.logMessageReceived -= hospital;

            Func<string, string, bool> spawned = (line, id) => line.StartsWith("SpawnSceneById") && line.EndsWith("incident id=<color=green>" + id + "</color>");
            foreach (var e in Events)
            {
                int start = log.IndexOf($"<color=red>Scenario event</color> : {e.Event} initialized on duty 0");
                Assert.True(start >= 0, e.Event);
                var after = log.Skip(start).ToList();
                if (e.Incidents == null)
                    continue;
                Assert.DoesNotContain("No incident is assigned to event: " + e.Event, log);
                if (e.Call != null)
                {
                    Assert.Contains("Chosen option end in " + e.Call, after);
                    Assert.Contains(after, l => spawned(l, e.Call));
                }
                Assert.All(e.Incidents, id => Assert.Contains(after, l => spawned(l, id)));
            }
            Assert.DoesNotContain(log, l => l.StartsWith("No event with id") || l.StartsWith("Failed to load call") || l.StartsWith("no file at"));
            Assert.Equal(1, GameManager.instance.levelData.dutiesStatistics.Last().incidentsStats.Single(s => s.incidentTypeId == Events[0].Incidents[0]).resolved);
            Assert.Equal(2, hospitals.Length);
            Assert.Same(hospitals.OrderBy(h => Vector3.Distance(h.GetPoint(), evacuation)).First(), hospitals.Except(left).Single());
            Assert.Equal(2, ((POI)GameManager.instance.CityArea.Districts.Single().POI).TypeToArrayMap[PoiType.HOSPITAL].Length);
        }

        // A first campaign duty: the deployment tip holds the start once, the first duty's
        // tutorial shows its steps one confirm at a time; the replay button starts it again and
        // the skip button ends it. Then the first incident's tutorial shows and the tutorial call
        // rings. The played tutorials stay in the player config. A unit selected then shows its
        // tutorial's text on the panel.
        // The replay follows the last step at once, so the first incident (5 to 15 s in) comes
        // after the skip, which would end its tutorial too. The tutorial call and the first random
        // call are due together, each waiting a random 0 to 0.5 s more: seeded as the tutorial call
        // is scheduled (42 draws 0.0009 first), its wait is the shorter, so it rings first. The unit
        // is a fire truck waiting at its station: a patrolling police car's tag may lie under a
        // scene's, which takes the click.
        [Fact]
        public void FirstCampaignDutyRunsTheTutorial()
        {
            Application.LogCallback seed = (line, stack, type) =>
            {
                if (line.StartsWith("Scheduling call 'c_"))
                    UnityEngine.Random.InitState(42);
            };
            Application.logMessageReceived += seed;
            List<string> log;
            try
            {
                log = Run("tutorial", Campaign + "click startDeploymentButton\nwait 1\nclick confirmButton\nclick startDeploymentButton\nwait 2\n" +
                    "click confirmButton\nwait 1\nclick confirmButton\nwait 1\nclick confirmButton\nwait 1\nclick confirmButton\n" +
                    "click replayTutorialButton\nwait 1\nclick SkipTutorialButton\nclick speed4Button\nwait 20\nclick confirmButton\nwait 40\n" +
                    "point GroundUnit_10\nwait 1\n");
            }
            finally
            {
                Application.logMessageReceived -= seed;
            }

            Assert.Contains("New duty not started", log);
            var steps = log.Where(l => l.StartsWith("Missing audio file for tutorial")).Select(l => l.Substring(l.LastIndexOf(' ') + 1)).ToList();
            Assert.Equal(new[] { "tutorial_v2_deploy_tip", "tutorial_duty_cutscene1_alpha", "tutorial_duty_map", "tutorial_duty_teams",
                "tutorial_duty_wait_incident", "tutorial_duty_cutscene1_alpha" }, steps.Take(6));
            Assert.Contains("tutorial_v2_new_incident", steps);
            // The panel shows the step's text, not its key.
            Assert.Contains(Resources.FindObjectsOfTypeAll<TutorialPanel>().Single().GetComponentsInChildren<TextMeshProUGUI>(true),
                t => t.text == "This unit is selected. Right-click an incident on the map to send it there.");
            Assert.Contains(log, l => new[] { "c_tutorial", "c_elevator_stuck", "c_followed_remastered", "c_schoolbomb_false" }.Any(c => l == "starting call " + c));
            string config = File.ReadAllText(Path.Combine(dir, "Config", "playerConfig.json"));
            Assert.Contains("\"tutorial_duty\"", config);
            Assert.Contains("\"tutorial_v2_deploy_tip\"", config);
        }

        // An earthquake started during a duty plays its cutscene: the cutscene scene loads beside
        // the gameplay, its timeline ends it and the duty runs on to its end. The campaign's
        // congratulations (the dev config's finished game) play the end-game cutscene, then the
        // summary. The last duty's cutscene (which the last station's fall runs) ends on its final
        // canvas's Continue. Exit goes to the menu, where the credits roll. No calls ring: one that
        // rings as the cutscene pauses the time refuses the speed click and brings the pause back.
        [Fact]
        public void CutscenesPlayAndTheGameGoesOn()
        {
            var log = Run("cutscene", NoTutorials + Campaign +
                "click startDeploymentButton\nwait 5\nStartEvent event_earthquake\nwait 10\nclick speed4Button\nwait 300\n", "{\"dutyTime\": 60, \"finishGameAfterDuty\": true}",
                ", \"incidents\": {\"generateCalls\": false}");

            int earthquake = log.IndexOf("run cutscene name=cutscene_earthquake"), endgame = log.IndexOf("run cutscene name=cutscene_endgame");
            Assert.True(earthquake >= 0 && earthquake < log.IndexOf("DUTY ENDED") && log.IndexOf("DUTY ENDED") < endgame);
            Assert.Equal(2, log.Count(l => l == "Command center transition finished"));
            bool ended = false;
            Cutscenes.RunCutscene("cutscene_last", () => ended = true);
            Assert.True(Host.RunUntil(() => GameObject.Find("LastDutyFinalCanvas") != null, 600));
            Assert.True(Host.Click("Cutscenes/CutscenesCatalog/cutscene_last/LastDutyFinalCanvas/continueBtn"));
            Assert.True(ended);
            Assert.True(Host.Click("exitButton"));
            Assert.True(Host.RunUntil(() => GameObject.Find("CreditsCanvas(Clone)") != null, 600));
            Assert.Equal(1, SceneManager.sceneCount);
        }
    }
}
