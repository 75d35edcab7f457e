/*
 * Builds and analyses a road navigation graph from OSM routes. Union-find over shared endpoint ids
 * either picks the connected set of routes with the largest weight, or splits connections into
 * low-class routes kept whole and groups of the rest. LinkOsmRouting spreads work over frames
 * while turning routes into NavNodes, a chain of interior CityPointNodes per route, and two
 * directed, costed NavConnections per route. Other helpers walk a connection's points, sample it
 * at even spacing, find its reverse and adjust congestion. The static dictionaries are scratch
 * state shared across calls and reset by CleanStatic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using Pathfinding;
using com.drarezo.worldmaker.data.traffic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace com.drarezo.worldmaker.data
{
    public class Navigation
    {
        /// <summary>
        /// Read once from the Config singleton when the class is first used, so Config must be
        /// ready by then. LinkOsmRouting multiplies the reverse cost of one-way roads by this
        /// value.
        /// </summary>
        public static readonly int MAX_COST = Singleton<Config>.instance.devConfig.game.units.navConnectionMaxCost;

        /// <summary>
        /// Scratch index from NavNode to the indices of the NavConnections touching it.
        /// BuildWayIndex clears and refills this same instance on every call.
        /// </summary>
        private static Dictionary<NavNode, List<int>> vertexConnections2 = new Dictionary<NavNode, List<int>>();
        /// <summary>
        /// Scratch index from OSM node id to the indices of the routes that start or end there. It
        /// is reused by each BuildWayIndex call on an OsmRoute list.
        /// </summary>
        private static Dictionary<long, List<int>> vertexConnections = new Dictionary<long, List<int>>();
        /// <summary>
        /// Maps each OSM node id to its NavNode while LinkOsmRouting runs. The node array in the
        /// result is taken from these values.
        /// </summary>
        private static Dictionary<long, NavNode> navnodes = new Dictionary<long, NavNode>();
        private static List<CityPointNode> allGraphNodes = new List<CityPointNode>();

        /// <summary>
        /// Clears and also replaces each collection, so a dictionary or list handed out earlier no
        /// longer aliases the new static state.
        /// </summary>
        public static void CleanStatic()
        {
            vertexConnections.Clear();
            vertexConnections = new Dictionary<long, List<int>>();
            vertexConnections2.Clear();
            vertexConnections2 = new Dictionary<NavNode, List<int>>();

            allGraphNodes.Clear();
            allGraphNodes = new List<CityPointNode>();
            navnodes.Clear();
            navnodes = new Dictionary<long, NavNode>();
        }

        /// <summary>
        /// answer what links to select
        /// </summary>
        /// <param name="routes">all available routes</param>
        /// <param name="unionSet">union-find node of each route</param>
        public static com.drarezo.utilities.templates.Tuple<List<OsmRoute>, List<OsmRoute>> FindMaxConnectedSubgraph(List<OsmRoute> routes, out List<UnionFindNode> unionSet)
        {
            var roadsUnionSet = GetUnionSet(routes);
            // AnyMaxBy can return several nodes with equal Weight; First breaks the tie by taking
            // the earliest.
            var maxUnion = roadsUnionSet.AnyMaxBy(u => u.Weight).First();
            unionSet = roadsUnionSet;
            return FindMaxConnectedSubgraphWithNode(routes, roadsUnionSet, maxUnion);
        }
        public static com.drarezo.utilities.templates.Tuple<List<OsmRoute>, List<OsmRoute>> FindMaxConnectedSubgraphWithNode(
            List<OsmRoute> routes, List<UnionFindNode> findUnionSet, UnionFindNode maxUnion)
        {
            var selected = new List<OsmRoute>();
            var selectedNot = new List<OsmRoute>();
            // findUnionSet must be index-aligned with routes, as GetUnionSet produces it. Each
            // route lands in exactly one of the two lists, in its original order.
            for (int i = 0; i < routes.Count; i++)
            {
                if (findUnionSet[i].IsUnionedWith(maxUnion))
                {
                    selected.Add(routes[i]);
                }
                else
                {
                    selectedNot.Add(routes[i]);
                }
            }
            return new com.drarezo.utilities.templates.Tuple<List<OsmRoute>, List<OsmRoute>>(selected, selectedNot);
        }

        public static List<UnionFindNode> GetUnionSet(List<OsmRoute> routes)
        {
            // One node per route, weighted by its length, so index i of the result belongs to
            // routes[i].
            var roadsUnionSet = new List<UnionFindNode>(routes.Count);
            for (int i = 0; i < routes.Count; i++)
            {
                roadsUnionSet.Add(new UnionFindNode(routes[i].lengthM));
            }
            var vertexConnections = BuildWayIndex(routes);
            foreach (var wayIds in vertexConnections.Values)
            {
                foreach (var id in wayIds)
                {
                    // Each route at an endpoint is unioned with the first route listed there.
                    // Transitively, all routes reachable through shared node ids end up in one
                    // set.
                    roadsUnionSet[wayIds[0]].Union(roadsUnionSet[id]);
                }
            }

            return roadsUnionSet;
        }

        public static SplitResult SplitRoutingByClass(List<NavConnection> routes, int classThreshold)
        {
            var roadsUnionSet = new List<UnionFindNode>(routes.Count);
            for (int i = 0; i < routes.Count; i++)
            {
                roadsUnionSet.Add(new UnionFindNode(routes[i].lengthM));
            }
            var vertexConnections = BuildWayIndex(routes);

            // Routes with roadClass below classThreshold are returned unchanged. Their endpoints
            // act as cut points for the remaining routes.
            var keepRouting = new HashSet<NavConnection>();
            var keepEdges = new HashSet<NavNode>();
            for (int i = 0; i < routes.Count; i++)
            {
                if (routes[i].roadClass < classThreshold)
                {
                    keepRouting.Add(routes[i]);
                    keepEdges.Add(routes[i].from);
                    keepEdges.Add(routes[i].to);
                }
            }
            // Routes are joined only at nodes that no kept route touches, so each group is a run
            // of higher-class roads bounded by kept roads. For example, with threshold 20, two
            // class-40 roads meeting at a node that also ends a class-10 road stay in separate
            // groups.
            foreach (var node in vertexConnections.Keys)
            {
                if (keepEdges.Contains(node) || keepEdges.Contains(node))
                    continue;
                var wayIds = vertexConnections[node];
                foreach (var id in wayIds)
                {
                    roadsUnionSet[wayIds[0]].Union(roadsUnionSet[id]);
                }
            }

            // group into subroutings
            Dictionary<UnionFindNode, List<NavConnection>> routing = new Dictionary<UnionFindNode, List<NavConnection>>();
            // Kept routes are skipped; the rest are bucketed by their union-find root, so each
            // dictionary key stands for one group.
            for (int i=0; i < routes.Count; i++)
            {
                if (keepRouting.Contains(routes[i]))
                    continue;

                var groupUnique = roadsUnionSet[i].Find();
                if (!routing.ContainsKey(groupUnique))
                {
                    routing.Add(groupUnique, new List<NavConnection>());
                }
                routing[groupUnique].Add(routes[i]);
            }

            return new SplitResult(keepRouting.ToList(), routing.Values.ToList());
        }

        /// <summary>
        /// Two passes are needed because creating the list inside the filling loop would discard
        /// indices already added by an earlier connection at the same node. A connection whose from
        /// and to are the same node adds its index twice to one list.
        /// </summary>
        private static Dictionary<NavNode, List<int>> BuildWayIndex(List<NavConnection> routes)
        {
            vertexConnections2.Clear();
            for (int j = 0; j < routes.Count; j++)
            {
                var route = routes[j];
                vertexConnections2[route.from] = new List<int>(2);
                vertexConnections2[route.to] = new List<int>(2);
            }
            for (int j = 0; j < routes.Count; j++)
            {
                var route = routes[j];
                vertexConnections2[route.from].Add(j);
                vertexConnections2[route.to].Add(j);
            }
            return vertexConnections2;
        }

        /// <summary>
        /// Uses the same two-pass indexing, keyed by OSM node id. The returned dictionary is the
        /// shared static field, so the next call replaces its contents.
        /// </summary>
        private static Dictionary<long, List<int>> BuildWayIndex(List<OsmRoute> routes)
        {
            vertexConnections.Clear();

            for (int j = 0; j < routes.Count; j++)
            {
                var route = routes[j];
                vertexConnections[route.source] = new List<int>(2);
                vertexConnections[route.target] = new List<int>(2);
            }

            // connect routes with same node id
            for (int j = 0; j < routes.Count; j++)
            {
                OsmRoute route = routes[j];
                vertexConnections[route.source].Add(j);
                vertexConnections[route.target].Add(j);
            }

            return vertexConnections;
        }

        /// <summary>
        /// Iterator meant to be stepped across frames: it yields a Progress whenever elapsed time
        /// passes generationFrameTime. It fills response only after its last yield, so it must be
        /// iterated to the end.
        /// </summary>
        public static IEnumerable<Progress> LinkOsmRouting(OsmRoute[] routes, AstarPath active, CoroutineResponse<LinkResult> response)
        {
            float frameTimeMs = Singleton<Config>.instance.devConfig.cityGeometry.generationFrameTime * 1000;
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            Progress progress = new Progress();
            // Each route gives one forward and one reverse connection, stored at indices 2k and
            // 2k+1 for route k.
            NavConnection[] navConnections = new NavConnection[2 * routes.Length];
            navnodes.Clear();
            allGraphNodes.Clear();
            int niC = 0;
            int totalInteriorNodes = 0;
            int ccc=0;

            bool wasEndSample = true;
            bool wasBeginSample = false;
            Debug.Log("LinkOsmRouting Part1");
            // First pass: one NavNode with its own CityPointNode per distinct endpoint id. The
            // first route that mentions an id fixes that node's position and its offroad flag
            // (roadClass below zero).
            foreach (var route in routes)
            {
                //node source
                if (!wasBeginSample)
                {
                    wasBeginSample = true;
                    wasEndSample = false;
                }
                if (!navnodes.ContainsKey(route.source))
                {
                    Vector3 pos = route.worldCoordinates[0];
                    var node = new CityPointNode(active);
                    allGraphNodes.Add(node);
                    var navnode = new NavNode(route.source, pos, node, route.roadClass < 0);
                    navnodes[route.source] = navnode;
                    
                }
                //node target
                if (!navnodes.ContainsKey(route.target))
                {
                    int rl = route.y.Length - 1;
                    Vector3 pos = route.worldCoordinates[rl];
                    var node = new CityPointNode(active);
                    allGraphNodes.Add(node);
                    var navnode = new NavNode(route.target, pos, node, route.roadClass < 0);
                    navnodes[route.target] = navnode;
                }
                ccc++;
                // This pass checks the clock only every 100 routes, so a slice can run somewhat
                // past the frame budget.
                if (ccc % 100 == 0 && timer.ElapsedMilliseconds > frameTimeMs)
                {
                    ccc = 0;
                    wasEndSample = true;
                    yield return progress;
                    wasBeginSample = true;
                    wasEndSample = false;
                    timer.Reset();
                    timer.Start();
                }
            }
            if(Singleton<Config>.instance.devConfig.optimizationConfig.loadingWithManyGCCollect)
                GC.Collect();
            Debug.Log("LinkOsmRouting Part1end");
            if (!wasEndSample)
            {

            }
            Debug.Log("LinkOsmRouting Part1end2");

            int routeIndex = 0;
            float roadClassAffinity = Singleton<Config>.instance.devConfig.game.units.roadClassAffinity;
            // Second pass: builds interior graph nodes, costs and both directed connections for
            // each route. Every endpoint already exists from the first pass.
            foreach (var route in routes)
            {

                // create interior nodes
                var routeroadClass = route.roadClass;
                var interiorNodes = new List<CityPointNode>(route.worldCoordinates.Length - 1);
                // Only coordinates strictly between the two ends become interior nodes; a route
                // with two coordinates has none.
                for (int i = 1; i < route.worldCoordinates.Length - 1; i++)
                {
                    totalInteriorNodes++;
                    var node = new CityPointNode(active);
                    allGraphNodes.Add(node);
                    node.SetPosition((Int3)route.worldCoordinates[i]);
                    node.Walkable = true;
                    node.connections = new Connection[2];
                    interiorNodes.Add(node);
                }

                // Each interior node uses slot 0 for the next node and slot 1 for the previous
                // one, at zero cost. The first node's slot 1 and the last node's slot 0 stay
                // unset, and the chain is not linked to the endpoint graph nodes here.
                for (int i = 0; i < interiorNodes.Count - 1; i++)
                {
                    interiorNodes[i].connections[0].node = interiorNodes[i + 1];
                    interiorNodes[i].connections[0].cost = 0;
                    interiorNodes[i + 1].connections[1].node = interiorNodes[i];
                    interiorNodes[i + 1].connections[1].cost = 0;
                }

                var navnodesRouteSource = navnodes[route.source];
                var navnodesRouteTarget = navnodes[route.target];

                TrafficData trafficData = route.trafficData;

                // Negative (offroad) classes count as 50, and classes below 30 are squeezed into
                // 10..20; the result is then divided by 10 and clamped to 0.1..3. For example,
                // class 15 stays 15 and gives 1.5, class 0 becomes 10 and gives 1, and class -1
                // becomes 50 and is clamped to 3.
                float reassignedRoadClass = routeroadClass;

                if (routeroadClass < 0)
                    reassignedRoadClass = 50;

                //rebalance low road classes into range 10..20
                if (reassignedRoadClass < 30)
                    reassignedRoadClass = Mathf.Lerp(10, 20, reassignedRoadClass / 30f);

                //costs
                float roadClassMultiplayer = Mathf.Clamp(reassignedRoadClass / 10f, 0.1f, 3f);

                float nodesDistance = Vector3.Distance(navnodesRouteSource.position, navnodesRouteTarget.position);
                float roadClassLenghtMMultiplayer = 2;
                // Road length over straight-line distance measures how winding the road is, mapped
                // into a 1..2 multiplier; at zero distance the multiplier stays 2. For example,
                // lengthM 1000 over a distance of 0.5 gives 2000, so Lerp(1, 2, 0.0625) = 1.0625.
                if (nodesDistance > 0.0f)
                {
                    float roadCurvature = route.lengthM / nodesDistance;
                    roadClassLenghtMMultiplayer = Mathf.Lerp(1, 2, roadCurvature / 32000f);
                }
                // Overrides the curvature factor whenever either endpoint was created by an
                // offroad route.
                if (navnodesRouteSource.offroad || navnodesRouteTarget.offroad)
                {
                    //offroad roads only as last resource
                    roadClassLenghtMMultiplayer = 4f;

                }
                // Only non-offroad routes can be one-way. For those, the reverse connection costs
                // MAX_COST times the forward one, so it stays usable but is strongly avoided.
                float routeCostMultiPlayerRevCost = 1;
                if (routeroadClass >= 0)
                {
                    bool isOneWay = IsOneWay(route.reverseCost);
                    if (isOneWay)
                    {
                        routeCostMultiPlayerRevCost = (uint)MAX_COST;
                    }
                }
                // The 0.015 floor keeps very short or zero-distance links from costing nothing.
                // Worked example: distance 0.5 with multipliers 1.5 and 1.0625 gives a forward
                // cost of 796 after truncation.
                float limitedDist = Mathf.Max(nodesDistance, 0.015f);
                uint fwdCost = (uint) (limitedDist * 1000 * roadClassMultiplayer * roadClassLenghtMMultiplayer);
                uint revCost = (uint) (limitedDist * 1000 * roadClassMultiplayer * roadClassLenghtMMultiplayer * routeCostMultiPlayerRevCost);
                // Both directions share the same interiorNodes list. The reverse one carries the
                // flag true, lanesReverse and revCost; missing traffic data counts as zero
                // emission and attraction.
                var sourceToTarget = new NavConnection(
                    route.id, false, routeIndex, navnodesRouteSource, navnodesRouteTarget, interiorNodes,
                    route.roadClass, route.lengthM, (int) route.lanesForward, route.boundary,
                    route.districtId, route.GetNewAddress(), fwdCost, trafficData==null?0:trafficData.emission, trafficData==null? 0:trafficData.attraction);
                var targetToSource = new NavConnection(
                    route.id, true, routeIndex, navnodesRouteTarget, navnodesRouteSource, interiorNodes,
                    route.roadClass, route.lengthM, (int)route.lanesReverse, route.boundary,
                    route.districtId, route.GetNewAddress(), revCost, trafficData == null ? 0 : trafficData.emission, trafficData == null ? 0 : trafficData.attraction);

                // Egress holds connections leaving a node and ingress those arriving, which lets
                // GetReverseRoad find a twin in the far node's egress.
                navnodesRouteSource.egress.Add(sourceToTarget);
                navnodesRouteTarget.egress.Add(targetToSource);
                navnodesRouteSource.ingress.Add(targetToSource);
                navnodesRouteTarget.ingress.Add(sourceToTarget);

                navConnections[niC++] = sourceToTarget;
                navConnections[niC++] = targetToSource;
                routeIndex++;

                // Unlike the first pass, this one checks the clock after every route.
                if (timer.ElapsedMilliseconds > frameTimeMs)
                {
                    yield return progress;
                    timer.Reset();
                    timer.Start();
                }
            }

            // This yield comes before the result is stored, so the caller must keep iterating past
            // it.
            yield return progress;
            if (Singleton<Config>.instance.devConfig.optimizationConfig.loadingWithManyGCCollect)
                GC.Collect();

            Debug.LogFormat("Linking done - total {0} interior nodes", totalInteriorNodes);
            // Nodes come in dictionary order. Graph nodes come in creation order: all first-pass
            // endpoint nodes before any interior ones.
            response.responseObject = new LinkResult(navnodes.Values.ToArray(), allGraphNodes.ToArray(), navConnections);
            
            if (Singleton<Config>.instance.devConfig.optimizationConfig.loadingWithManyGCCollect)
                GC.Collect();

        }

        /// <summary>
        /// Treats a route with reverse cost of 10000 or more as one-way.
        /// </summary>
        public static bool IsOneWay(OsmRoute way)
        {
            return way.reverseCost >= 10000f;
        }

        /// <summary>
        /// Compares a connection's cost with 100000.
        /// </summary>
        public static bool IsOneWay(NavConnection way)
        {
            return (float)way.cost >= 100000f;
        }

        /// <summary>
        /// LinkOsmRouting calls this overload with a route's reverseCost.
        /// </summary>
        public static bool IsOneWay(double cost)
        {
            return cost >= 100000d;
        }





        public static IEnumerable<Vector3> SplitRoad(NavConnection con, float count)
        {
            if (count == 0)
                yield break;

            // The segment length is the connection length, passed through M(), divided by count. A
            // count of 0 returns nothing before any division.
            foreach (var pos in SplitRoad(FollowConnection(con).Select(n => (Vector3) n.position), con.lengthM.M()/count))
            {
                yield return pos;
            }
        }

        /// <summary>
        /// Walks the polyline and emits a point for every segmentLength of distance travelled,
        /// carrying leftover distance into the next segment; the first point itself is not emitted.
        /// For example, with points 0 and 10 on one axis and segmentLength 4: total 10 gives frac
        /// 0.6 and point 4, then total 6 gives frac 0.2 and point 8, and the remaining 2 carries
        /// over.
        /// </summary>
        public static IEnumerable<Vector3> SplitRoad(IEnumerable<Vector3> nodes, float segmentLength)
        {
            Vector3? lastPos = null;
            float total = 0.0f;
            foreach (var p in nodes)
            {
                if (lastPos.HasValue)
                {
                    float d = (lastPos.Value - p).magnitude;
                    total += d;
                    while (total >= segmentLength)
                    {
                        var frac = (total - segmentLength)/d;
                        yield return lastPos.Value * frac + p * (1.0f - frac);
                        total -= segmentLength;
                    }
                }
                lastPos = p;
            }
        }


        /// <summary>
        /// Yields the start graph node, then the interior chain from firstInteriorNode, then the
        /// end graph node.
        /// </summary>
        public static IEnumerable<PointNode> FollowConnection(NavConnection con)
        {
            PointNode currentNode = con.from.graphNode;
            yield return currentNode;
            var pNode = con.firstInteriorNode;
            // If the chain loops, the walk stops after 501 interior nodes without yielding the end
            // node.
            long loopGuard = 500;
            while (pNode != null && pNode != con.to.graphNode)
            {
                if (loopGuard-- < 0)
                    yield break;
                yield return pNode;
                // Moves on through whichever slot does not point back at the node just left, so
                // the walk keeps one direction along the chain.
                var iCon = (currentNode == pNode.connections[0].node) ? 1 : 0;
                currentNode = pNode;
                pNode = pNode.connections[iCon].node as PointNode;
            }
            yield return con.to.graphNode;
        }

        public static NavConnection GetReverseRoad(NavConnection nc)
        {
            // Returns the first connection out of the far node that leads back to the start, or
            // null. With several roads between the same two nodes, it may belong to a different
            // road.
            return nc.to.egress.Where(w => w.to == nc.from).FirstOrDefault();
        }



        public static void IncreaseCongestion(JamNode jamNode, float value)
        {
            // Spreads value evenly over the congestion entries and caps each entry at the segment
            // capacity; for example, value 6 over three entries adds 2 to each. An empty list
            // changes nothing.
            float segmentCapacity = TrafficCongestionUpdater.SegmentCapacityLimit(jamNode.road);

            for (int i = 0; i < jamNode.road.congestion.Count; i++)
            {
                jamNode.road.congestion[i] = jamNode.road.congestion[i] + value / jamNode.road.congestion.Count;
                if (jamNode.road.congestion[i] > segmentCapacity)
                {
                    jamNode.road.congestion[i] = segmentCapacity;
                }
            }
        }
        public static void DecreaseCongestion(JamNode jamNode, float value)
        {
            // Each entry's floor is its even share of the initial congestion, so decreasing never
            // takes an entry below that share.
            float jamMin = (float)jamNode.initialCongestion / jamNode.road.congestion.Count;

            for (int i = 0; i < jamNode.road.congestion.Count; i++)
            {
                jamNode.road.congestion[i] = jamNode.road.congestion[i] - value / jamNode.road.congestion.Count;
                if (jamNode.road.congestion[i] < jamMin)
                {
                    jamNode.road.congestion[i] = jamMin;
                }
            }
        }
    }

}
