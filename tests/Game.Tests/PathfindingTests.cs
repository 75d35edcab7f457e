/*
 * Builds a four-crossing road network as the game's RoadGraph inside an AstarPath, scans it to
 * completion, then asks a Seeker for paths between the two ends. The Route helper makes each
 * OsmRoute from its points. Config is changed before Host.Reset, and the scan must finish before
 * the first search. The search result arrives through a callback, so Host.RunUntil has to advance
 * the host until it does. Closing node B between two searches shows the second path avoiding it.
 */
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class PathfindingTests
    {
        // Four crossings: A(0,0) - B(1,0) - C(2,0) straight, and a detour A - D(1,1) - C whose roads
        // bend through interior points. The game's RoadGraph links them (Navigation.LinkOsmRouting)
        // during the scan; the search answers on the next frame, goes through B, and once B's node is
        // made not walkable (as a fire blocks a road) it goes round through D instead.
        [Fact]
        public void RoadSearchGoesAroundANodeThatIsNotWalkable()
        {
            // The data path is set before the Config singleton is first used on the next
            // statement.
            System.Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH",
                System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pathfinding-tests"));
            global::Singleton<com.drarezo.operator112.util.Config>.instance
                .devConfig.optimizationConfig.createQuadTreeForRoadGraph = false;
            Host.Reset();
            var astar = new GameObject("A*").AddComponent<AstarPath>();
            var graph = (com.drarezo.worldmaker.data.RoadGraph)astar.data.AddGraph(typeof(com.drarezo.worldmaker.data.RoadGraph));
            graph.routes = new[]
            {
                Route(1, 10, 20, new Vector3(0, 0, 0), new Vector3(1, 0, 0)),
                Route(2, 20, 30, new Vector3(1, 0, 0), new Vector3(2, 0, 0)),
                Route(3, 10, 40, new Vector3(0, 0, 0), new Vector3(0.2f, 0, 0.6f), new Vector3(1, 0, 1)),
                Route(4, 40, 30, new Vector3(1, 0, 1), new Vector3(1.8f, 0, 0.6f), new Vector3(2, 0, 0)),
            };
            // Enumerating ScanAsync to its end finishes the whole scan before any search starts.
            foreach (var progress in astar.ScanAsync(graph)) { }
            var seeker = new GameObject("unit").AddComponent<Seeker>();

            Pathfinding.Path result = null;
            // Start and end lie 0.1 beyond A and C. The final 1 is the graph mask that selects the
            // first graph, the only one added.
            seeker.StartPath(new Vector3(-0.1f, 0, 0), new Vector3(2.1f, 0, 0), p => result = p, 1);
            // The callback has not run yet, since the path is only delivered on a later frame.
            Assert.Null(result);
            Assert.True(Host.RunUntil(() => result != null, 3));
            Assert.False(result.error, result.errorLog);
            // The straight roads total 2 units, which beats the detour's two bent roads of about
            // 1.53 each.
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0) }, result.vectorPath);

            // Node id 20 is B, the target of route 1 and source of route 2.
            graph.GetNavNodes().Single(n => n.id == 20).graphNode.Walkable = false;
            result = null;
            seeker.StartPath(new Vector3(-0.1f, 0, 0), new Vector3(2.1f, 0, 0), p => result = p, 1);
            Assert.True(Host.RunUntil(() => result != null, 3));
            Assert.False(result.error, result.errorLog);
            // Five nodes fit the detour: three points on each of routes 3 and 4, with D shared.
            Assert.Equal(5, result.path.Count);
            Assert.DoesNotContain(new Vector3(1, 0, 0), result.vectorPath);
            Assert.Contains(new Vector3(1, 0, 1), result.vectorPath);
            Assert.Equal(new Vector3(2, 0, 0), result.vectorPath.Last());
        }

        /// <summary>
        /// length sums the segment lengths in world units and lengthM is that times 1000. For
        /// example, route 3 is 0.632 + 0.894 = 1.527 units, which gives about 1527. y takes each
        /// point's z.
        /// </summary>
        static com.drarezo.worldmaker.data.OsmRoute Route(long id, long source, long target, params Vector3[] points)
        {
            float length = 0;
            for (int i = 1; i < points.Length; i++) length += Vector3.Distance(points[i - 1], points[i]);
            return new com.drarezo.worldmaker.data.OsmRoute
            {
                id = id, source = source, target = target, worldCoordinates = points,
                x = points.Select(p => p.x).ToArray(), y = points.Select(p => p.z).ToArray(),
                lengthM = length * 1000, roadClass = 30, lanesForward = 1, lanesReverse = 1, name = "Road " + id,
            };
        }
    }
}
