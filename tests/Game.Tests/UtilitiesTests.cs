using System;
using System.IO;
using System.Linq;
using com.drarezo.utilities.build;
using com.drarezo.utilities.collections;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class UtilitiesTests
    {
        // The exe check reads every .exe beside the data folder and Managed/Main.dll and compares their
        // CRC-32 sums with the ones it was built with: files of another build are reported.
        [Fact]
        public void ExeChecksumReportsFilesOfAnotherBuild()
        {
            string root = Path.Combine(Path.GetTempPath(), "utilities-tests-" + Guid.NewGuid().ToString("N"));
            string data = Path.Combine(root, "Game_Data");
            Directory.CreateDirectory(Path.Combine(data, "Managed"));
            File.WriteAllBytes(Path.Combine(root, "Game.exe"), System.Text.Encoding.ASCII.GetBytes("MZ another build"));
            File.WriteAllBytes(Path.Combine(data, "Managed", "Main.dll"), System.Text.Encoding.ASCII.GetBytes("MZ main"));
            string old = Environment.GetEnvironmentVariable("GAME_ASSETS_PATH");
            try
            {
                Environment.SetEnvironmentVariable("GAME_ASSETS_PATH", data);
                Assert.True(VersionValidator.CheckExeChecksum());
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_ASSETS_PATH", old);
                Directory.Delete(root, true);
            }
        }

        // With every score zero the weighted set falls back to RandomElement: a uniform pick with
        // the game's generator, so the same seed gives the same picks and all elements come up.
        [Fact]
        public void WeightedSetWithoutScoresPicksEvenlyAndRepeatsUnderASeed()
        {
            var set = new WeightedSet<string>(new[] { "fire", "flood", "theft", "crash", "riot" }, s => 0f);

            UnityEngine.Random.InitState(1234);
            var first = Enumerable.Range(0, 200).Select(i => set.RandomElementByBias(0.5f)).ToList();
            UnityEngine.Random.InitState(1234);
            var second = Enumerable.Range(0, 200).Select(i => set.RandomElementByBias(0.5f)).ToList();

            Assert.Equal(first, second);
            Assert.Equal(new[] { "crash", "fire", "flood", "riot", "theft" }, first.Distinct().OrderBy(s => s));
            Assert.All(first.GroupBy(s => s), g => Assert.InRange(g.Count(), 20, 60));
        }

        // The road graph puts its crossings in a QuadTree (split at one node per quarter here) and
        // answers area queries from it: the nodes inside a square, and a node within a distance band.
        [Fact]
        public void RoadGraphFindsRoadsThroughItsQuadTree()
        {
            System.Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH",
                Path.Combine(Path.GetTempPath(), "utilities-tests"));
            var optimization = global::Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.optimizationConfig;
            optimization.createQuadTreeForRoadGraph = true;
            optimization.maxObjectInQuad = 1;
            Host.Reset();
            var astar = new GameObject("A*").AddComponent<AstarPath>();
            var graph = (com.drarezo.worldmaker.data.RoadGraph)astar.data.AddGraph(typeof(com.drarezo.worldmaker.data.RoadGraph));
            graph.routes = new[]
            {
                Route(1, 10, 20, new Vector3(0, 0, 0), new Vector3(1, 0, 0)),
                Route(2, 20, 30, new Vector3(1, 0, 0), new Vector3(2, 0, 0)),
                Route(3, 10, 40, new Vector3(0, 0, 0), new Vector3(1, 0, 1)),
                Route(4, 40, 30, new Vector3(1, 0, 1), new Vector3(2, 0, 0)),
            };
            foreach (var progress in astar.ScanAsync(graph)) { }

            var inSquare = graph.GetPointNodesForCubeTile(new Vector3(1, 0, 0.5f), 1.2f).Select(n => (Vector3)n.position).OrderBy(p => p.z);
            Assert.Equal(new[] { new Vector3(1, 0, 0), new Vector3(1, 0, 1) }, inSquare);

            var near = graph.GetNerestRoadBetweanDistance(new Vector3(2, 0, 0.1f), 0.5f, 0f, 1f);
            Assert.Equal(new Vector3(2, 0, 0), (Vector3)near.position);
            Assert.Null(graph.GetNerestRoadBetweanDistance(new Vector3(5, 0, 5), 0.5f, 0f, 1f));
        }

        static com.drarezo.worldmaker.data.OsmRoute Route(long id, long source, long target, params Vector3[] points)
        {
            return new com.drarezo.worldmaker.data.OsmRoute
            {
                id = id, source = source, target = target, worldCoordinates = points,
                x = points.Select(p => p.x).ToArray(), y = points.Select(p => p.z).ToArray(),
                lengthM = Vector3.Distance(points[0], points[points.Length - 1]) * 1000, roadClass = 30,
                lanesForward = 1, lanesReverse = 1, name = "Road " + id,
            };
        }
    }
}
