using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using UnityEngine;
using UnityEngine.U2D;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class DispatchOnsiteTests
    {
        const string Start = "wait 1\nkey Space\nwait 3\nclick optionsBtn\nclick tutorialsToggle\nclick saveBtn\nclick campaignBtn\nclick Warsaw\nwait 5\nclick startBtn\nclick NORMAL\nwait 150\nclick startButton\nwait 2\nclick startDeploymentButton\nwait 2\n";

        // A campaign duty (or the given start) whose incidents are put on the map by the tester's
        // SpawnIncident (the district generator and the calls are off); returns the game's log lines.
        internal static List<string> Duty(string name, string input, string start = Start)
        {
            return Duty(name, new StringReader(start + input));
        }

        static List<string> Duty(string name, TextReader input)
        {
            string dir = Path.Combine(Path.GetTempPath(), "dispatch-tests-" + name + "-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"),
                "{\"devCommands\": true, \"incidents\": {\"generateIncidents\": false, \"generateCalls\": false}}");
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            Config.instance.Reload();
            var log = new List<string>();
            Application.LogCallback onLog = (text, stack, type) => log.Add(text);
            Application.logMessageReceived += onLog;
            try
            {
                Host.Reset();
                Config.instance.Reload();
                Program.Run(input, false);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                WebService.Server.Stop();
            }
            return log;
        }

        // The player selects a police unit on the map and sends it to a theft: it drives
        // the roads there and solves it; once the districts have dispatchers, they send units to a
        // new incident on their own.
        [Fact]
        public void PlayerAndDispatcherSendUnitsToIncidents()
        {
            var log = Duty("dispatch",
                "SpawnIncident rep_theft\nwait 3\npoint GroundUnit_1\npoint rep_theft/IncidentScene right\nwait 60\n" +
                "AddDispatchersToAllDistrict\nSpawnIncident rep_piracy\nwait 120\n");

            Assert.Contains("going to rep_theft", log);
            Assert.Contains("Solving scene s1 in rep_theft", log);
            Assert.Contains("Solving scene s1 in rep_piracy", log);
            Assert.DoesNotContain(log, l => l.StartsWith("MapMoveTask finding path failed"));
            var stats = GameManager.instance.levelData.activeStatistics.incidentsStats;
            Assert.Equal(1, stats.Single(s => s.incidentTypeId == "rep_theft").resolved);
            Assert.Contains(GameManager.instance.unitList, u => u.ControlledByDispatcher);
        }

        // A medical unit at a collapse treats the unstable injured, does the scene's work
        // and takes the injured to hospital: the scene is solved and the unit is back on duty. The
        // hospital's units show their tags fanned out, and the one pointed at (not the first of
        // them) is the one that goes.
        [Fact]
        public void OnsiteTeamTreatsTheInjuredAndSolvesTheScene()
        {
            var log = Duty("onsite", "SpawnIncident rep_collapse\nwait 3\npoint GroundUnit_8\npoint rep_collapse/IncidentScene right\nwait 240\n");

            Assert.Contains("Solving scene s1 in rep_collapse", log);
            Assert.Contains("w1 (WORK_MEDICAL): DONE, work done", log);
            Assert.Contains("i1 (INJURED_IN_TRANSPORT): DONE, transported to POI", log);
            Assert.Contains("Unit Squad 8 enter UnitNormalState, exits UnitGoingToPoiState", log);
            var collapse = GameManager.instance.levelData.activeStatistics.incidentsStats.Single(s => s.incidentTypeId == "rep_collapse");
            Assert.Equal(1, collapse.resolved);
            Assert.Equal(1, collapse.info.healed.Value);
        }

        // The career's starting squads each have their vehicle, a police motorcycle among them: sent
        // from the police station, it solves a theft. An air ambulance added in management flies to
        // a collapse, treats the injured and flies him to hospital. Every vehicle that the career's
        // points give is a known type.
        [Fact]
        public void MotorcycleAndHelicopterSquadsSolveIncidents()
        {
            var log = Duty("vehicles", "SpawnIncident rep_theft\nwait 3\npoint GroundUnit_5\npoint rep_theft/IncidentScene right\nwait 60\n" +
                "SpawnIncident rep_collapse\nwait 3\npoint AirUnit_13\npoint rep_collapse/IncidentScene right\nwait 240\n",
                Start.Replace("click startDeploymentButton", "EnableCheats\nAddRandomSquadWithVehicle ve_medheli\nclick startDeploymentButton"));

            Assert.DoesNotContain(log, l => l.StartsWith("Couldn't found vehicle type"));
            string save = Path.Combine(Path.GetTempPath(), "dispatch-tests-vehicles-" + Environment.ProcessId, "Saves", "Save_campaign_autosave_Warsaw.json");
            var vehicles = JsonDocument.Parse(File.ReadAllText(save)).RootElement.GetProperty("squads").EnumerateArray()
                .Select(s => s.GetProperty("vehicle").GetProperty("ofTypeId").GetString()).ToList();
            Assert.Equal(new[] { "ve_firetruck", "ve_firetruck", "ve_medbike", "ve_medheli", "ve_medtrans", "ve_medvan", "ve_medvan", "ve_polbike", "ve_polcar", "ve_polcar", "ve_polcar", "ve_polvan", "ve_techtruck" }, vehicles.OrderBy(v => v));
            Assert.Equal("ve_polbike", GameManager.instance.unitList.Single(u => u.name == "GroundUnit_5").Squad.vehicle.ofTypeId);
            Assert.IsType<AirFollower>(GameManager.instance.unitList.Single(u => u.name == "AirUnit_13"));
            var stats = GameManager.instance.levelData.activeStatistics.incidentsStats;
            Assert.Equal(1, stats.Single(s => s.incidentTypeId == "rep_theft").resolved);
            Assert.Equal(1, stats.Single(s => s.incidentTypeId == "rep_collapse").resolved);
            Assert.Contains("Unit Squad 13 enter UnitNormalState, exits UnitGoingToPoiState", log);
            Assert.All(Config.instance.devConfig.game.vehicleAssigmentPerCareerPoints.vehiclePerCareerPoints.SelectMany(v => v.vehicleToAdd),
                id => Assert.NotNull(GameContent.instance.GetVehicleTypeById(id)));
        }

        // A police squad killed at an armed assault lets its suspect run away: the suspect is taken
        // into the run-away scene of the generic scenes, which drives off through the city. The
        // suspect is made immortal first, so the squad's shots cannot wound him before it is killed.
        [Fact]
        public void SuspectRunsAwayFromAKilledSquad()
        {
            var log = Duty("runaway", new HeldInput(Start + "EnableCheats\nSpawnIncident rep_armedassault\nwait 3\nMakeOnSiteSuspectsImmortal rep_armedassault\npoint GroundUnit_1\npoint rep_armedassault/IncidentScene right\n",
                "Solving scene s1 in rep_armedassault", "wait 3\npoint GroundUnit_1\nDealDamageToOnSiteMembers 1000\nwait 15\n"));

            Assert.Contains("Unit Squad 1 enter UnitDeadState, exits UnitNormalState", log);
            Assert.DoesNotContain(log, l => l.StartsWith("No such ID!") || l.StartsWith("Couldn't get"));
            Assert.Contains("SpawnSceneById id=<color=green> rep_run_away </color> from incident id=<color=green>generic_scenes</color>", log);
            Scene runAway = GameManager.instance.sceneList.Single(s => s.IncidentScene.id == "rep_run_away");
            Assert.NotNull(runAway.sceneMovement);
            Assert.Contains(runAway.IncidentScene.onsiteItems, i => i.id == "p1");
            Assert.NotEqual(GameManager.instance.sceneList.Single(s => s.IncidentScene.id == "s1").transform.position, runAway.transform.position);
        }

        // A police unit reaches a riot of the convoy's route, whose suspect has no weapon: made to
        // fight (his aggressiveness, 0.7, set to 1 as the unit arrives), he fights with his fists
        // (e_fist) until he is wounded; a medical unit sent then takes him and the scene ends, with
        // no exception.
        [Fact]
        public void SuspectWithNoWeaponFightsWithHisFists()
        {
            Application.LogCallback fight = (line, stack, type) =>
            {
                if (line == "Solving scene s1 in rep_vip_riot")
                    GameManager.instance.sceneList.Single(s => s.incident.name == "rep_vip_riot").IncidentScene.onsiteItems.OfType<IncidentSuspect>().Single().aggressiveness = 1f;
            };
            Application.logMessageReceived += fight;
            List<string> log;
            try
            {
                log = Duty("fist", new HeldInput(Start + "EnableCheats\nSpawnIncident rep_vip_riot\nwait 3\npoint GroundUnit_1\npoint rep_vip_riot/IncidentScene right\n",
                    "p1 (SUSPECT_FIGHTING): DONE, wounded", "wait 3\npoint GroundUnit_8\npoint rep_vip_riot/IncidentScene right\nwait 240\n"));
            }
            finally
            {
                Application.logMessageReceived -= fight;
            }

            Assert.DoesNotContain(log.SkipWhile(l => !l.EndsWith("rep_vip_riot</color>")), l => l.StartsWith("No equipment with id") || l.Contains("Exception"));
            Assert.Contains("p1 (SUSPECT_FIGHTING): DONE, wounded", log);
            Assert.Equal(1, GameManager.instance.levelData.activeStatistics.incidentsStats.Single(s => s.incidentTypeId == "rep_vip_riot").resolved);
        }

        // Input whose later lines wait until the game logs the given line, as a player waits to see
        // a unit arrive before acting.
        class HeldInput : TextReader
        {
            readonly StringReader first, held;
            readonly ManualResetEventSlim seen = new ManualResetEventSlim();
            readonly Application.LogCallback onLog;

            public HeldInput(string first, string awaited, string held)
            {
                this.first = new StringReader(first);
                this.held = new StringReader(held);
                onLog = (line, stack, type) => { if (line == awaited) seen.Set(); };
                Application.logMessageReceived += onLog;
            }

            public override string ReadLine()
            {
                string line = first.ReadLine();
                if (line != null)
                    return line;
                seen.Wait(TimeSpan.FromMinutes(5));
                Application.logMessageReceived -= onLog;
                return held.ReadLine();
            }
        }

        // Each kind of work that an onsite task makes (first aid among them) has its icon and its
        // service's colour; a kind left out throws only when such a work starts.
        [Fact]
        public void EveryWorkTypeHasItsIconAndColour()
        {
            Host.Reset();
            var icons = (OnsiteWorkIconDatabase)Activator.CreateInstance(typeof(OnsiteWorkIconDatabase), true);
            typeof(OnsiteWorkIconDatabase).GetField("tooltipIcons", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(icons, new SpriteAtlas());
            icons.Init();
            var work = new GameObject("work").AddComponent<OnsiteWork>();
            foreach (string renderer in new[] { "workIconRenderer", "borderRenderer", "progressBarRenderer" })
                typeof(OnsiteWork).GetField(renderer, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(work, work.gameObject.AddComponent<SpriteRenderer>());
            typeof(OnsiteWork).GetField("unitColors", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(work, ScriptableObject.CreateInstance<UnitColors>());
            var setColor = typeof(OnsiteWork).GetMethod("SetColor", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (WorkType type in Enum.GetValues(typeof(WorkType)))
            {
                Assert.True(icons.iconsDictionary.ContainsKey(type), type.ToString());
                setColor.Invoke(work, new object[] { type });
            }
        }
    }
}
