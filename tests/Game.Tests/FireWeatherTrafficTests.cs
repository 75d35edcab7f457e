using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.traffic;
using com.drarezo.worldmaker.data.weather;
using PointNode = Pathfinding.PointNode;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A duty's fire, weather and traffic, from the menu as a player gives them, with the web-service
    // stand-in answering the map.
    [Collection("Host")]
    public class FireWeatherTrafficTests : IDisposable
    {
        // The duty's caches (the weather's missing sounds) are left as the next level's load clears them.
        public void Dispose() => com.drarezo.utilities.SceneLoader.SceneLoader.ODCleanStatic1All();

        // A free game at the senior stage (area fires unlocked) in a warm city: house fires
        // left alone spread to the area (three, as one on the map's edge, off the fire grid, or in a
        // cell with little fuel starts none; no random incidents or calls); the player sends a fire
        // truck to it, which puts cells out; the weather moves on by the forecast's hours; a tree on
        // the road jams the roads to it. The opened incidents list shows the fire's fronts, and the
        // first front's row is clicked now and then (the dev config's split distance suits the
        // one-tile map, whose fire grid is 4 units wide).
        [Fact]
        public void AreaFireSpreadsAndIsPutOutAsWeatherChangesAndRoadsJam()
        {
            var log = Run("fire-tests-", ", \"incidents\": {\"generateIncidents\": false, \"generateCalls\": false}, \"bigFire\": {\"sceneSplitDistance\": 1.5}",
                "SpawnIncident rep_housefire\nSpawnIncident rep_housefire\nSpawnIncident rep_housefire\nSpawnIncident rep_treeonroad\nwait 100\n" +
                "click GameManager/incidentsList/expandButton\npoint GroundUnit_12\npoint rep_bigfire/IncidentScene right\n" +
                string.Concat(Enumerable.Repeat("wait 10\nclick SceneListTag\n", 30)) + "wait 10\n", out Watcher watcher);

            Assert.Contains("AREA FIRE STARTED from House fire", log);
            Assert.Contains(log, l => l.Contains("bigfire </color> from incident id=<color=green>rep_bigfire"));
            Assert.True(watcher.MostBurning > 1);
            var truck = GameManager.instance.unitList.Single(u => u.name == "GroundUnit_12");
            Assert.True(truck.Squad.WaterAmount < truck.Squad.VehicleType.WaterCapacity);
            Assert.True(LevelDataHelper.GetLevelData().activeStatistics.GetExtinguishedCells > 0);
            Assert.Contains(log, l => l.StartsWith("ROADS TO CONGEST: "));
            Assert.True(watcher.JammedRoads > 0);
            // Once the fire has split into fronts, its row lists a row a front, and a click on the
            // first front's row shows that front.
            Assert.NotNull(watcher.ShownFront);
            Assert.True(watcher.FrontRowsListed);

            // Each of the forecast's twelve hours lasts a twelfth of the duty, give or take a tenth.
            float hour = TimeController.DutyTime / 12f, time = TimeController.TimeSinceDutyStart;
            Assert.InRange(GameManager.instance.currentWeatherTime, Math.Max(1, (int)(time / hour / 1.1f)), Math.Min(11, (int)(time / hour / 0.9f)));
            // A story module's scripted weather for a day duty keeps the day's warmth at midday
            // (without the noise and the rain's cooling that would hide it).
            var generation = Config.instance.devConfig.weatherConfig.generationConfig;
            generation.tempNoiseMultiplier = generation.maxTempDecreasedByRain = 0;
            GameManager.instance.levelData.isNight = false;
            var weather = GameManager.instance.CityArea.GetNewWeather(new ScriptedWeather { precipitation = new float[12] }, 7);
            Assert.True(weather.temperature[5] > weather.temperature[0] + 3);
        }

        // Looks at the duty each frame: the most cells burning at once, the most roads that the
        // tree on the road has jammed, the first front of a split fire that the incident panel
        // shows, and whether, while it shows a front, its incident's row comes to list the fronts,
        // the shown one first (the row follows a new front a frame or two after it spawns).
        class Watcher : MonoBehaviour
        {
            public int MostBurning, JammedRoads;
            public Scene ShownFront;
            public bool FrontRowsListed;

            void Update()
            {
                if (GameManager.instance == null || GameManager.instance.GridsParent == null)
                    return;
                var shown = GameManager.instance.incidentInfo.scene;
                if (shown != null && shown.IncidentInstance.Type.id == "rep_bigfire" && shown.incident.scenes.Count > 1 && !FrontRowsListed)
                {
                    if (ShownFront == null)
                        ShownFront = shown;
                    var rows = FindObjectsOfType<IncidentListTag>().Single(t => t.Incident == shown.incident).GetComponentsInChildren<SceneListTag>().Select(r => r.Element).ToList();
                    FrontRowsListed = rows.SequenceEqual(shown.incident.GetScenes()) && rows[0] == shown;
                }
                MostBurning = Math.Max(MostBurning, GameManager.instance.GridsParent.FireGrid.BurningTiles.Count);
                foreach (var tree in GameManager.instance.sceneList.Where(s => s != null && s.IncidentInstance?.Type.id == "rep_treeonroad" && s.IncidentScene.jamTree.nodes != null))
                    JammedRoads = Math.Max(JammedRoads, tree.IncidentScene.jamTree.nodes.Values.Count(n => n.road.congestion.Sum() > n.initialCongestion));
            }
        }

        // The area fire's heat reaching a street cell that has nothing to burn (the fire
        // grid spawns its burning cars there) puts a burning car on the map; a fire truck sent to
        // it puts it out and clears the wreck. Three house fires, as one in a cell with little fuel
        // starts no area fire and one alone may not spread; the truck is sent to the car now and
        // then from before it comes, as a player who watches the fire would do.
        [Fact]
        public void AreaFireSetsACarOnFireThatAFireTruckPutsOut()
        {
            var log = Run("burning-car-tests-", ", \"incidents\": {\"generateIncidents\": false, \"generateCalls\": false}, \"bigFire\": {\"spawnChance\": 1}",
                "SpawnIncident rep_housefire\nSpawnIncident rep_housefire\nSpawnIncident rep_housefire\nwait 30\n" +
                string.Concat(Enumerable.Repeat("wait 5\npoint GroundUnit_13\npoint rep_burningcar/IncidentScene right\n", 20)) + "wait 150\n", out StreetWatcher watcher);

            Assert.Contains("AREA FIRE STARTED from House fire", log);
            Assert.DoesNotContain(log, l => l.StartsWith("No such ID!"));
            Assert.Contains($"Scene Burning car spawned at {watcher.Street} of fire grid", log);
            Assert.Contains("Solving scene s1 in rep_burningcar", log);
            Assert.Equal(IncidentScene.SolveType.SOLVED, watcher.CarEnd);
        }

        // Once a cell of the fire burns well past the heat that it needs to spread, the road cell
        // beside it nearest to the truck that has not caught fire (its road point in it, no scene
        // or unit near) is left with nothing to burn, as a street with no buildings is on a real
        // map (the map stand-in puts buildings in every cell); keeps how the first burning car ends.
        class StreetWatcher : MonoBehaviour
        {
            public Vector2Int? Street;
            public Scene Car;
            public IncidentScene.SolveType CarEnd = IncidentScene.SolveType.IN_PROGRESS;

            void Update()
            {
                if (GameManager.instance == null || GameManager.instance.GridsParent == null)
                    return;
                var grid = GameManager.instance.GridsParent.FireGrid;
                if (Street == null && (Street = grid.BurningTiles.Where(c => grid.GetFire(c) >= 1.5 * Config.instance.devConfig.bigFire.propagationThreshold)
                    .SelectMany(c => grid.FireGridCellsInRange(c, 1).Where(n => (n - c).sqrMagnitude == 1))
                    .Where(n => grid.HasRoad(n) && grid.GetFire(n) <= 0 && grid.GetFuel(n) > 0 && Clear(grid, n)).Select(n => (Vector2Int?)n)
                    .OrderBy(n => (grid.FireGridCellCenter(n.Value) - GameManager.instance.unitList.Find(u => u.name == "GroundUnit_13").transform.position).sqrMagnitude).FirstOrDefault()) != null)
                    foreach (string field in new[] { "fuel", "initEnergy" })
                        ((double[,])typeof(BigFireGrid).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid))[Street.Value.x, Street.Value.y] = 0;
                if (Car is null && (Car = GameManager.instance.sceneList.FirstOrDefault(s => s != null && s.IncidentInstance?.Type.id == "rep_burningcar")) != null)
                    Car.OnSceneFinished += end => CarEnd = end;
            }

            static bool Clear(BigFireGrid grid, Vector2Int cell)
            {
                Vector3 road = IncidentLocation.GetNearestPath(grid.FireGridCellCenter(cell));
                return grid.FireGridCell(road) == cell && GameManager.instance.sceneList.Where(s => s != null).Select(s => s.transform)
                    .Concat(GameManager.instance.unitList.Select(u => u.transform)).All(t => (t.position - road).magnitude > 0.5f);
            }
        }

        // A burning cell passes its heat to the fuelled cell beside it, which catches fire and
        // closes its roads until it burns out; a burned-out cell (no fuel left) takes no heat, so
        // the fire stops there.
        [Fact]
        public void FireSpreadsByFuelAndNotIntoBurnedOutCells()
        {
            Host.Reset();
            new GameObject("runner").AddComponent<CoroutineRunner>();
            var grid = new BigFireGrid();
            var road = new PointNode(null);
            var burnGrid = new MapGridGenerator();
            Set(burnGrid, "gridIndex", new com.drarezo.utilities.visual.GridCell[0][]);
            var curves = ScriptableObject.CreateInstance<BigFireCurvesConfig>();
            curves.fireDecayOnRain = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(10f, 0f));
            curves.fireDecayOnFuel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f));
            var calm = new float[12];
            foreach (var (field, value) in new (string, object)[]
            {
                ("fire", new double[,] { { 200 }, { 0 }, { 0 }, { 0 } }), ("fuel", new double[,] { { 30 }, { 30 }, { 0 }, { 30 } }),
                ("initEnergy", new double[,] { { 0 }, { 50 }, { -0.0001 }, { 50 } }), ("hasRoad", new bool[4, 1] { { true }, { true }, { true }, { true } }),
                ("evacSpawnable", new bool[4, 1]), ("fireCurves", curves), ("fireBurnGrid", burnGrid),
                ("weather", new WeatherForecast { windSpeed = calm, windDir = calm, precipitation = calm }),
                ("roadNodesForTiles", new Dictionary<Vector2Int, IEnumerable<PointNode>> { [new Vector2Int(1, 0)] = new[] { road } }),
            })
                Set(grid, field, value);
            grid.BurningTiles.Add(new Vector2Int(0, 0));

            var next = new Vector2Int(1, 0);
            for (int second = 0; grid.GetFire(next) <= 0 && second < 10; second++)
                grid.UpdateFire(1);
            Assert.True(grid.GetFire(next) > 0);
            Assert.False(road.Walkable);

            for (int second = 0; grid.BurningTiles.Count > 0 && second < 300; second++)
                grid.UpdateFire(1);
            Assert.Empty(grid.BurningTiles);
            Assert.True(road.Walkable);
            Assert.Equal(0, grid.GetFire(new Vector2Int(2, 0)));
            Assert.Equal(50, grid.GetInitEnergy(new Vector2Int(3, 0)));
        }

        // A car alone on its road (spaced wider than the densest traffic band) drives on through
        // the junction to the next road.
        [Fact]
        public void LightTrafficDrivesOn()
        {
            var a = new NavNode(1, Vector3.zero, null, false);
            var b = new NavNode(2, Vector3.zero, null, false);
            var c = new NavNode(3, Vector3.zero, null, false);
            var road = new NavConnection(1, false, 0, a, b, new List<CityPointNode>(), 40, 190, 1, false, null, "road");
            var next = new NavConnection(2, false, 0, b, c, new List<CityPointNode>(), 40, 190, 1, false, null, "next");
            b.ingress.Add(road);
            b.egress.Add(next);
            road.trafficRouting = new[] { 1f };
            next.trafficRouting = new float[0];
            road.congestion[0] = 1;

            foreach (var __ in new TrafficCongestionUpdater(new[] { road, next }).RunTrafficPass(1f)) ;
            Assert.True(next.congestion[0] > 0);
        }

        // Cars that drive along a road of two segments onto its last one stay on the road.
        [Fact]
        public void CarsDrivingAlongALongRoadStayOnIt()
        {
            var road = new NavConnection(1, false, 0, new NavNode(1, Vector3.zero, null, false), new NavNode(2, Vector3.zero, null, false), new List<CityPointNode>(), 40, 400, 1, false, null, "road");
            road.trafficRouting = new float[0];
            road.congestion[0] = 4;

            foreach (var __ in new TrafficCongestionUpdater(new[] { road }).RunTrafficPass(1f)) ;
            Assert.True(road.congestion[1] > 0);
            Assert.Equal(4f, road.congestion.Sum(), 3);
        }

        // A free game at the senior stage (area fires unlocked) in Tokyo, from the menu to a started
        // duty with cheats on, then the test's lines; a long duty, the fire's logs shown, and the
        // dev config's other settings (after a comma). The watcher looks on from the start.
        static List<string> Run<T>(string name, string settings, string lines, out T watcher) where T : MonoBehaviour
        {
            string dir = Path.Combine(Path.GetTempPath(), name + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            File.WriteAllText(Path.Combine(dir, "Config", "devConfig.json"),
                "{\"game\": {\"dutyTime\": 2400}, \"optimizationConfig\": {\"hideDebugAnoyingLogs\": false}" + settings + "}");
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            var log = new List<string>();
            Application.LogCallback onLog = (text, stack, type) => log.Add(text);
            Application.logMessageReceived += onLog;
            try
            {
                Host.Reset();
                Config.instance.Reload();
                watcher = new GameObject("watcher").AddComponent<T>();
                UnityEngine.Object.DontDestroyOnLoad(watcher.gameObject);
                Program.Run(new StringReader("wait 1\nkey Space\nwait 3\nclick optionsBtn\nclick tutorialsToggle\nclick saveBtn\nUnlockAllCareerStages\nclick freeGameBtn\npick searchInput Tokyo\n" +
                    "click searchBtn\nwait 600\nclick CitySuggestionTag(Clone)\nwait 600\nclick SENIOR\nwait 5\n" +
                    "click startBtn\nclick NORMAL\nwait 60\nclick startButton\nwait 2\nclick startDeploymentButton\nwait 30\nEnableCheats\n" + lines), false);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                WebService.Server.Stop();
            }
            return log;
        }

        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
