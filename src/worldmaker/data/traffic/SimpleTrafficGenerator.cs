/*
 * Seeds and simulates road traffic on a grid of cells, then shows it on road meshes.
 * PrefillTraffic spreads each cell's summarised emission over the connections in that cell,
 * weighting backbone roads and the roads next to them. It then runs TrafficCongestionUpdater
 * passes to even the values out. The updater keeps per-segment congestion on each NavConnection
 * and moves traffic between segments and across junctions; each pass reads congestion and writes
 * tempCongestion. TrafficDisplay maps connections to TrafficScaler objects by id and direction,
 * and each scaler keeps one GameObject per congestion segment, fed from the connection's current
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.worldmaker.data.traffic
{
    public class SimpleTrafficGenerator
    {
        /// <summary>
        /// Holds one SimpleNode per grid cell and is rebuilt on every PrefillTraffic call. Each
        /// node stores the cell's emission and attraction and the roads assigned to it.
        /// </summary>
        private SimpleNode[,] nodes;
       
        /// <summary>
        /// wx and wy give the grid size in cells. Points are mapped to cells of quadSize through
        /// GridFunctions, and anything that lands outside the grid is ignored.
        /// </summary>
        public void PrefillTraffic(List<NavConnection> connections, int wx, int wy, List<TrafficSummary> summarizedTraffic) {
            nodes = new SimpleNode[wx, wy];

            for (int x = 0; x < wx; x++) {
                for (int z = 0; z < wy; z++) {
                    nodes[x, z] = new SimpleNode();
                }
            }

            float cellSize = Singleton<Config>.instance.devConfig.cityGeometry.quadSize;
            foreach (var traffic in summarizedTraffic) {
                // Only the first coordinate of each summary decides its cell. A later summary in
                // the same cell overwrites the values rather than adding to them.
                Vector2Int cell = GridFunctions.GetCellWithoutBounds(traffic.worldCoordinates[0], cellSize);
                if (nodes.InBounds(cell.x, cell.y)) {
                    nodes[cell.x, cell.y].emission = traffic.totalTraffic.emission;
                    nodes[cell.x, cell.y].attraction = traffic.totalTraffic.attraction;
                }
            }
            List<NavConnection> cellBoundaryHighway = new List<NavConnection>();
            List<NavConnection> backboneAdjacentConnections = new List<NavConnection>();
            /*
                We label backbone adjacent so that we can increase congestion levels on segments adjacent to backbones
                so we can imitate outbound / inbound traffic at significant highways separately from regular traffic.
            */
            Dictionary<NavNode, bool> nextToBackbone = new Dictionary<NavNode, bool>();
            // Connections with a class below BackBone are treated as backbone. Their start nodes
            // are collected so the next loop can flag non-backbone connections that end where a
            // backbone connection begins.
            foreach (var connection in connections) {
                if (connection.roadClass < (long)RoadPriority.BackBone) {
                    nextToBackbone[connection.from] = true;
                }
            }
            foreach (var connection in connections) {
                if (connection.roadClass >= (long)RoadPriority.BackBone && nextToBackbone.ContainsKey(connection.to)) {
                    backboneAdjacentConnections.Add(connection);
                    connection.backboneAdjacent = true;
                }
            }
            /*
                Assign roads to the cells they start in and cross
            */
            foreach (var connection in connections) {
                // A connection's home cell is the cell that holds its from node.
                Pathfinding.PointNode node = connection.from.graphNode;
                UnityEngine.Vector3 worldCoord = (UnityEngine.Vector3)node.position;
                UnityEngine.Vector2Int cell = GridFunctions.GetCellWithoutBounds(worldCoord, cellSize);

                if (nodes.InBounds(cell.x, cell.y)) {
                    /*
                        Backbone segments are also registered as backbone roads of every cell they cross.
                    */
                    if (connection.roadClass < (int)RoadPriority.BackBone) {
                        nodes[cell.x, cell.y].backboneRoads.Add(connection);
                    }
                    nodes[cell.x, cell.y].allRoads.Add(connection);
                }

                // FollowConnection yields the nodes along the path. Each time one lands in a
                // different cell, the connection is flagged cellBoundary and put into allRoads of
                // the cell being left. A backbone connection is also added to the new cell's
                // backboneRoads and, once only, to cellBoundaryHighway. Crossings where either
                // cell is off the grid are not recorded, but cell still moves on.
                foreach (var note in Navigation.FollowConnection(connection))
                {
                    if (node == note) continue;

                    Vector2Int otherCell = GridFunctions.GetCellWithoutBounds((UnityEngine.Vector3)note.position, cellSize);
                    if (otherCell != cell) {
                        if (nodes.InBounds(cell.x, cell.y) && nodes.InBounds(otherCell.x, otherCell.y)) {
                            if (connection.roadClass < (int)RoadPriority.BackBone) {
                                nodes[otherCell.x, otherCell.y].backboneRoads.Add(connection);
                                // The Contains check keeps each connection in cellBoundaryHighway
                                // once, even when it crosses many cells.
                                if (!cellBoundaryHighway.Contains(connection))
                                    cellBoundaryHighway.Add(connection);
                            }
                            connection.cellBoundary = true;
                            nodes[cell.x, cell.y].allRoads.Add(connection);
                        }
                        cell = otherCell;
                    }
                }
            }

            /*
                Using the cell emission spread over the backbone road length, update segment congestions.
            */
            const float FAVOUR_ADJACENT = 2.0f; const float PENALISE_BACKBONE = 0.7f;
            const float FAVOUR_BORDER = 1.2f; const float PENALISE_BORDER = 0.5f;
            for (int x = 0; x < wx; x++) {
                for (int z = 0; z < wy; z++) {
                    // Floored at 1 m, so a cell with no backbone roads divides by 1 rather than 0.
                    var summedBackboneRoadLength = Math.Max(1, nodes[x, z].backboneRoads.Sum(r => r.lengthM));
                    var roadEmission = nodes[x, z].emission / summedBackboneRoadLength;
                    var roadAttraction = nodes[x, z].attraction / summedBackboneRoadLength;

                    // Values are assigned, not added. A road listed by several cells keeps the
                    // value from the last of those cells in x-then-z order.
                    foreach (var road in nodes[x, z].allRoads) {
                        var segmentLength = road.lengthM / road.congestion.Count;
                        for (int s = 0; s < road.congestion.Count; s++) {
                            var borderPenalizationValue = PENALISE_BACKBONE;
                            if (road.roadClass < (long)RoadPriority.BackBone) {
                                borderPenalizationValue = FAVOUR_BORDER;
                            }
                            else if (road.backboneAdjacent) {
                                /*
                                     We augment the traffic emission on back bone adjacent roads to simulate 
                                    incoming / outgoing traffic from significant highways (could be outside the modeled region)
                                */
                                borderPenalizationValue = FAVOUR_ADJACENT;
                            }
                            // Worked case: emission 100 over 500 m of backbone gives 0.2 per
                            // metre. On a 300 m road with 3 segments, each segment is 100 m, so a
                            // backbone road gets 0.2 × 100 × 1.2 × 0.5 = 12 per segment, a
                            // backbone-adjacent road gets 20, and any other road gets 7.
                            road.congestion[s] = roadEmission * segmentLength * borderPenalizationValue * PENALISE_BORDER;
                        }
                    }
                }
            }

            /*
                Balance backbone roads so we grant a uniform roads congestion level.
            */
            const int BALANCING_ITERATIONS = 3;
            // Three passes with dt 2 run over the backbone connections that cross cell borders.
            // The foreach drains each pass on the spot and discards its frame waits, so all the
            // work happens inside this call. Each updater is new, so no roadblocks apply.
            for (int it = 0; it < BALANCING_ITERATIONS; ++it) {
                var updater = new TrafficCongestionUpdater(cellBoundaryHighway);
                foreach (var __ in updater.RunTrafficPass(2.0f)) ;
            }
            /*
                Balance the whole map 
            */
            const int ITERATIONS = 1;
            for (int it = 0; it < ITERATIONS; ++it) {
                // The final pass uses dt 1 and covers every connection, not only the border
                // highways.
                var updater = new TrafficCongestionUpdater(connections);
                foreach (var __ in updater.RunTrafficPass(1.0f)) ;
            }
        }
    }

    /// <summary>
    /// Each NavConnection holds congestion as per-segment amounts that are compared with capacities
    /// in cars. A pass moves traffic forward inside a road, and from a road's last segment into the
    /// first segment of the roads leaving its end junction.
    /// </summary>
    public class TrafficCongestionUpdater
    {
        /*
         * Car distance in meters for each speed in CAR_SPEED_KMH
        */
        private static float CAR_SIZE_M = 5.0f;
        private static float[] CAR_SPEED_KMH = new float[] { 15, 40, 70, 120, 300 };
        /// <summary>
        /// Gives the spacing for each speed band: the speed converted by MetricUnits.KmhToMs, times
        /// two, plus the 5 m car length. Values rise with speed, and index 0 is the tightest
        /// spacing, which is the one that sets road capacity.
        /// </summary>
        private static float[] CAR_TO_CAR_DIST = CAR_SPEED_KMH.Select(kmh => MetricUnits.KmhToMs(kmh) * 2f + CAR_SIZE_M).ToArray();

        private static readonly float MAX_TRAFFIC_SPEED = MetricUnits.KmH(Singleton<Config>.instance.devConfig.trafficConfig.unitTrafficSpeed);
        private static readonly float MAX_TRAFFIC_SPEED_ON_SIREN = MetricUnits.KmH(Singleton<Config>.instance.devConfig.trafficConfig.unitTrafficSpeedWithSiren);
        /*
         * Cars passed per second at full transmission.
        */
        private static float CAR_PASS_PER_SEC = 0.5f;
        /*
         * Transmission coefficient for each car distance in CAR_TO_CAR_DIST.
        */
        private static float[] TRANSMISSION_COEFF = new float[] { 0.35f, 0.65f, 0.85f, 1.0f, 1.0f };
        private const bool DEBUG_INGRESS = false;

        /// <summary>
        /// Sums all segments, divides by roadCapacity and doubles the result. Segments totalling 60
        /// on a road of capacity 120 give 1.0.
        /// </summary>
        public static float GetConnectionCongestion(NavConnection nav) {
            float congestion = 0;
            for (int i = 0; i < nav.congestion.Count; ++i) {
                congestion += nav.congestion[i];
            }
            congestion = congestion / nav.roadCapacity * 2;
            return congestion;
        }

        /// <summary>
        /// Below 0.75 the speed is returned unchanged; otherwise it is capped at the configured
        /// traffic speed, or the siren speed when isSirenOn. A road with 40 over capacity 120
        /// scores 0.67 and is not capped. A roadCapacity of 0 yields infinity or NaN, neither of
        /// which is below 0.75, so the cap applies.
        /// </summary>
        public static float ClampSpeedWithTraffic(NavConnection nav, float speed, bool isSirenOn = false) {
            float congestion = GetConnectionCongestion(nav);
            if (congestion < 0.75f) return speed;
            float speedOnTraffic = isSirenOn ? MAX_TRAFFIC_SPEED_ON_SIREN : MAX_TRAFFIC_SPEED;
            return Mathf.Min(speed, speedOnTraffic);
        }

        IEnumerable<NavConnection> allConnections;
        /// <summary>
        /// Stores a roadblock strength from 0 to 1 per connection. UpdateRoadblocks fills it and
        /// EgressByCongestion reads it; it starts empty for each new updater.
        /// </summary>
        private Dictionary<NavConnection, float> trafficPassFactor = new Dictionary<NavConnection, float>();

        public TrafficCongestionUpdater(IEnumerable<NavConnection> allConnections) {
            this.allConnections = allConnections;
        }

        /// <summary>
        /// Only scenes with a road and a positive roadBlock count. The value is clamped to 1, and a
        /// later scene on the same road overwrites an earlier one.
        /// </summary>
        public void UpdateRoadblocks(IEnumerable<com.drarezo.operator112.gamelogic.incidents.Scene> scenes) {
            foreach (var scene in scenes) {
                if (scene.IncidentScene.Location.road != null && scene.IncidentScene.roadBlock > 0) {
                    trafficPassFactor[scene.IncidentScene.Location.road] = Math.Max(0, Math.Min(scene.IncidentScene.roadBlock, 1));
                }
            }
        }

        /// <summary>
        /// Runs one step of dt seconds in four phases: clear the temp buffers, total the demand
        /// each road gets from upstream, move traffic into tempCongestion, then copy back. All
        /// reads come from congestion, so the result does not depend on which connection is handled
        /// first. Nothing runs until the caller iterates the sequence, and phase three yields a
        /// WaitForEndOfFrame after every workPerFrame + 1 roads.
        /// </summary>
        public System.Collections.IEnumerable RunTrafficPass(float dt) {
            // At least 10 roads are handled between yields, whatever the config says.
            var workPerFrame = Math.Max(Singleton<Config>.instance.devConfig.trafficConfig.updateBatchSize, 10);
            var updateAmount = workPerFrame;

            foreach (var thisRoad in allConnections) {
                for (int i = 0; i < thisRoad.tempCongestion.Count; ++i)
                    thisRoad.tempCongestion[i] = 0.0f;
                thisRoad.tempRealIngress = 0;
                thisRoad.tempDesiredIngress = 0;
            }

            foreach (var thisRoad in allConnections) {
                var junction = thisRoad.to;
                for (int i = 0; i < junction.egress.Count; ++i) {
                    // trafficRouting is indexed like junction.egress and must have at least as
                    // many entries. Each downstream road's demand is its routing share of this
                    // road's last segment.
                    float desiredIngress = thisRoad.trafficRouting[i] * thisRoad.congestion.Last();
                    junction.egress[i].tempDesiredIngress += desiredIngress;
                }
            }

            foreach (var thisRoad in allConnections) {
                var junction = thisRoad.to;
                float totalLocalAttraction = RoadLocalAttractionSum(thisRoad, next => true);
                float segmentLimit = SegmentCapacityLimit(thisRoad);
                // Emission minus attraction over dt is spread evenly across the segments. Emission
                // 3, attraction 1, dt 2 and 4 segments add 1 to each segment, and a negative value
                // drains them.
                float inRoadBalance = (-(thisRoad.trafficAttraction * dt) + (thisRoad.trafficEmission * dt)) / thisRoad.congestion.Count;
                for (int i = 0; i < thisRoad.congestion.Count - 1; ++i) {
                    // After the balance is added, the segment is clamped to 75% of its capacity
                    // before any traffic leaves it.
                    float congestion = Mathf.Clamp(thisRoad.congestion[i] + inRoadBalance, 0, segmentLimit * 0.75f);
                    var passed = InroadEgressByCongestion(congestion, i, thisRoad, dt);
                    congestion -= passed;
                    if (congestion < 0) congestion = 0;
                    thisRoad.tempCongestion[i] += congestion;
                    // Traffic that leaves segment i is written to i + 1 in the buffer, so it
                    // cannot move again in this pass.
                    thisRoad.tempCongestion[i + 1] += passed; 
                }

                float newCongestion = Mathf.Clamp(thisRoad.congestion.Last() + inRoadBalance, 0, segmentLimit * 0.75f);

                float totalEgress = 0.0f;
                for (int i = 0; i < junction.egress.Count; ++i) {
                    var maxIngress = CAR_PASS_PER_SEC * junction.egress[i].lanes * dt;
                    var next = junction.egress[i];
                    float roadSelectionChance = thisRoad.trafficRouting[i];
                    // A downstream road admits 0.5 cars per lane per second. When the total demand
                    // on it is higher, every source is scaled by the same ratio: with 2 lanes and
                    // dt 2 it takes 2, so a demand of 8 scales each source by 0.25. Zero demand
                    // gives an infinite ratio and a factor of 1.
                    float passes = EgressByCongestion(roadSelectionChance * newCongestion, thisRoad, next, dt) * System.Math.Min(1, maxIngress / next.tempDesiredIngress);
                    totalEgress += passes;
                    next.tempRealIngress += passes;
                }
                newCongestion -= totalEgress;
                if (newCongestion < 0) newCongestion = 0;
                // Whatever stays in the last segment after egress is kept there.
                thisRoad.tempCongestion[thisRoad.tempCongestion.Count - 1] += newCongestion;

                if (updateAmount-- <= 0) {
                    updateAmount = workPerFrame;
                    yield return new WaitForEndOfFrame();
                }
            }

            // Copies the buffer back into congestion, which must be at least as long as
            // tempCongestion.
            foreach (var road in allConnections) {
                for (int i = 0; i < road.tempCongestion.Count; ++i) {
                    road.congestion[i] = road.tempCongestion[i] + (i != 0 ? 0 : road.tempRealIngress); // We tranfer ingress at the beginning
                }
            }
        }

        public static float RoadLocalAttractionSum(NavConnection thisRoad, Func<NavConnection, bool> egressFilter) {
            // Sums effectiveTrafficAttraction over the roads leaving this road's end node. Roads
            // that lead straight back to this road's start are skipped, then egressFilter is
            // applied.
            return thisRoad.to.egress.Where(next => next.to != thisRoad.from).Where(egressFilter).Select(n => n.effectiveTrafficAttraction).Sum();
        }

        /// <summary>
        /// A target that ends where the source starts gets a token 0.01 for source classes at or
        /// above BackBone, or 0.001 below it. Otherwise the chance is the target's share of
        /// totalLocalAttraction, or an even share of the egress count when that total is 0. The
        /// result is divided by the target's cost floored at 1, so 30 of 120 attraction at cost 2
        /// gives 0.125. The chances for one junction need not sum to 1.
        /// </summary>
        public static float RoadSelectionChance(float totalLocalAttraction, NavConnection source, NavConnection target) {
            float chance = 0f;
            if (source.from == target.to) {
                if (source.roadClass >= (long)RoadPriority.BackBone) {
                    chance = 0.01f;
                }
                else {
                    chance = 0.001f;
                }
            }
            else if (totalLocalAttraction > 0) {
                chance = target.effectiveTrafficAttraction / totalLocalAttraction;
            }
            else {
                chance = 1f / source.to.egress.Count;
            }
            return chance / Mathf.Max(target.cost, 1f);
        }

        public static float SegmentCapacityLimit(NavConnection nav) {
            return RoadCapacityLimit(nav) / nav.congestion.Count;
        }

        /// <summary>
        /// Counts the cars that fit at the tightest spacing: length times lanes over
        /// CAR_TO_CAR_DIST[0]. SegmentCapacityLimit divides this evenly by the segment count.
        /// </summary>
        public static float RoadCapacityLimit(NavConnection nav) {
            return nav.lengthM * nav.lanes / CAR_TO_CAR_DIST[0];
        }

        /// <summary>
        /// Moves at most CAR_PASS_PER_SEC × dt × transmission from segment i, but no more than
        /// input and no more than the free room in segment i + 1. Spacing is the segment length
        /// over the old congestion c1. An empty segment gives infinite spacing and full
        /// transmission, so with dt 2 up to 1 car passes.
        /// </summary>
        public float InroadEgressByCongestion(float input, int inroadIndex, NavConnection road, float dt) {
            /*
                [i] - c1 - [i+1] - c2 - [last]
            */
            float c1 = road.congestion[inroadIndex];
            float c2 = road.congestion[inroadIndex + 1];
            float capacity = Math.Max(0, SegmentCapacityLimit(road) - c2);

            float transmissionCoeff = GetTransmissionCoeff(road.lengthM / road.congestion.Count / c1);
            float roadClassCoeff = 1f;

            float desiredPasses = CAR_PASS_PER_SEC * dt * transmissionCoeff * roadClassCoeff;

            var maxPasses = Math.Min(Math.Min(desiredPasses, capacity), input);
            return maxPasses;
        }

        /// <summary>
        /// Applies the same limits as the in-road case, measured against the target's first
        /// segment. Two extra factors apply: a road-class share at junctions with more than two
        /// roads in or out, and 1 minus the source's roadblock factor. A full roadblock therefore
        /// stops all outflow.
        /// </summary>
        public float EgressByCongestion(float input, NavConnection source, NavConnection target, float dt) {
            float c1 = source.congestion.Last();
            float c2 = target.congestion.First();
            float capacity = Math.Max(0, SegmentCapacityLimit(target) - c2);
            float transmissionCoeff = 1;
            float roadClassCoeff = 1;

            if (source.to.egress.Count <= 2 && source.to.ingress.Count <= 2) {
                roadClassCoeff = 1.0f;
            }
            else {
                roadClassCoeff = GetRoadClassCoeff(source);
            }
            transmissionCoeff = GetTransmissionCoeff(source.lengthM / source.congestion.Count / source.congestion.Last());

            float roadBlockCoeff = 0;

            if (trafficPassFactor.ContainsKey(source)) {
                roadBlockCoeff = trafficPassFactor[source];
            }

            float desiredPasses = CAR_PASS_PER_SEC * dt * transmissionCoeff * roadClassCoeff * Math.Max(0f, Math.Min(1f - roadBlockCoeff, 1));

            var maxPasses = Math.Min(Math.Min(desiredPasses, capacity), input);
            return maxPasses;
        }

        public static TrafficLevel GetCongestionLevel(NavConnection nc) {
            // Spacing is length over total congestion. Zero congestion gives infinity and the top
            // index, and the index is cast straight to TrafficLevel.
            TrafficLevel level = (TrafficLevel) GetCongestionIndex((nc.lengthM / nc.congestion.Sum()));
            return level;
        }

        /// <summary>
        /// Scans from the top and returns the highest band whose spacing fits into carSpace.
        /// Spacing below every band, or NaN, returns 0.
        /// </summary>
        public static int GetCongestionIndex(float carSpace) {
            for (int i = CAR_TO_CAR_DIST.Length - 1; i >= 0; --i)
                if (CAR_TO_CAR_DIST[i] <= carSpace)
                    return i;
            return 0;
        }

        /// <summary>
        /// The top band returns its coefficient directly, and spacing below band 0 returns the
        /// lowest coefficient. Between bands the value is interpolated linearly, so spacing halfway
        /// between bands 1 and 2 gives (0.65 + 0.85) / 2 = 0.75.
        /// </summary>
        public float GetTransmissionCoeff(float carSpace) {
            int index = GetCongestionIndex(carSpace);
            if (index >= CAR_TO_CAR_DIST.Length - 1) {
                return TRANSMISSION_COEFF[index];
            }
            if (carSpace < CAR_TO_CAR_DIST[0])
            {
                return TRANSMISSION_COEFF[0];
            }
            // Interpolate values
            float delta = CAR_TO_CAR_DIST[index + 1] - CAR_TO_CAR_DIST[index];
            float valueA = TRANSMISSION_COEFF[index + 1] * (carSpace - CAR_TO_CAR_DIST[index]) / delta;
            float valueB = TRANSMISSION_COEFF[index] * (CAR_TO_CAR_DIST[index + 1] - (carSpace)) / delta;
            // Space at the lower bound returns the lower coefficient and space at the upper
            // bound returns the upper one.
            return  valueA + valueB;
        }

        public float GetRoadClassCoeff(NavConnection way) {
            var allPaths = way.to.ingress;
            // Each ingress road at the junction is weighted by its last-segment congestion over
            // roadClass squared, so lower class numbers dominate. With equal congestion, classes 1
            // and 2 weigh 1 and 0.25, giving shares of 0.8 and 0.2. The added 0.0001 keeps an
            // all-empty junction from dividing by zero.
            double totalRoadClassFactor = allPaths.Select(w => w.congestion.Last() / Math.Pow(w.roadClass, 2)).Sum();
            double roadTypeCoeff = way.congestion.Last() / Math.Pow(way.roadClass, 2);

            return (float) (roadTypeCoeff / (totalRoadClassFactor + 0.0001f));
        }
    }

    /// <summary>
    /// Keeps TrafficScaler lookups by connection id, one dictionary for forward connections and one
    /// for reverse, and passes display refreshes on to them.
    /// </summary>
    public class TrafficDisplay
    {
        private Dictionary<long, TrafficScaler> trafficScalers1 = new Dictionary<long, TrafficScaler>();
        private Dictionary<long, TrafficScaler> trafficScalers2 = new Dictionary<long, TrafficScaler>();
        /// <summary>
        /// A coroutine that fills both dictionaries, yielding a frame whenever more than 1/15 s of
        /// real time has passed since the last yield. A connection with no scaler is still stored,
        /// as null, and is flagged ignoreForTraffic. A connection with a scaler is linked back as
        /// that scaler's TrafficConnection.
        /// </summary>
        public System.Collections.IEnumerator Init(NavConnection[] allConnections, Dictionary<long, TrafficScaler> trafficScalersMap1, Dictionary<long, TrafficScaler> trafficScalersMap2) {
            float timeLastFrame = Time.realtimeSinceStartup;
            float timeCheck = 1.0f / 15f;
            trafficScalers1.Clear();
            trafficScalers2.Clear();

            Debug.Log("TrafficDisplay Init allConnections.Length=" + allConnections.Length);

            for (int i=0; i < allConnections.Length; ++i)
            {
                NavConnection connection = allConnections[i];
                if (Time.realtimeSinceStartup - timeLastFrame > timeCheck) {
                    yield return null;
                    timeLastFrame = Time.realtimeSinceStartup;
                }

                if (Singleton<Config>.instance.devConfig.optimizationConfig.loadingWithManyGCCollect2)
                    GC.Collect();

                TrafficScaler trafficScaler;
                if (!connection.isReverse)
                {
                    // TryGetValue leaves trafficScaler null on a miss, and the null check below
                    // relies on that.
                    trafficScalersMap1.TryGetValue(connection.id, out trafficScaler);
                    trafficScalers1[connection.id] = trafficScaler;
                }
                else
                {
                    trafficScalersMap2.TryGetValue(connection.id, out trafficScaler);
                    trafficScalers2[connection.id] = trafficScaler;
                }

                if (trafficScaler != null)
                {
                    trafficScaler.TrafficConnection = connection;
                }
                else
                {
                    connection.ignoreForTraffic = true; 
                }
            }
        }

        /// <summary>
        /// Refreshes every stored scaler with isFlood false, skipping null entries.
        /// </summary>
        public void UpdateDisplay(TrafficDisplayMode trafficDisplayMode) {
            foreach (var scaler in trafficScalers1.Values)
            {
                if (scaler != null)
                    scaler.UpdateDisplay(false);
            }
            foreach (var scaler in trafficScalers2.Values)
            {
                if (scaler != null)
                    scaler.UpdateDisplay(false);
            }
        }

        /// <summary>
        /// Refreshes only the listed connections, choosing the dictionary by isReverse.
        /// </summary>
        public void UpdateDisplay(IEnumerable<NavConnection> connections, TrafficDisplayMode trafficDisplayMode)
        {
            foreach (var connection in connections)
            {
                TrafficScaler scaler = null;
                bool foundScaler = false;
                if (!connection.isReverse)
                {
                    foundScaler = trafficScalers1.TryGetValue(connection.id, out scaler);
                }
                else
                {
                    foundScaler = trafficScalers2.TryGetValue(connection.id, out scaler);
                }
                if (foundScaler && scaler!=null)
                    scaler.UpdateDisplay(false);
            }
        }

        /// <summary>
        /// Looks up each entry by its JamNode's road rather than by the key, and passes isFlood
        /// through.
        /// </summary>
        public void UpdateDisplay(Assets.Scripts.General.NiceDictionary<NavConnection, JamNode> connections, TrafficDisplayMode trafficDisplayMode, bool isFlood)
        {
            foreach (var kv in connections)
            {
                NavConnection connection;
                JamNode jamn = kv.Value;
                connection = jamn.road;
                TrafficScaler scaler = null;
                bool foundScaler = false;
                if (!connection.isReverse)
                {
                    foundScaler = trafficScalers1.TryGetValue(connection.id, out scaler);
                }
                else
                {
                    foundScaler = trafficScalers2.TryGetValue(connection.id, out scaler);
                }
                if (foundScaler && scaler!=null)
                    scaler.UpdateDisplay(isFlood);
            }
        }
    }

    /// <summary>
    /// Draws a connection's congestion as one mesh-backed GameObject per segment. It is set up
    /// either eagerly with a ready mesh, or lazily with a route whose mesh is built when the first
    /// segment is spawned. UpdateDisplay does nothing until TrafficConnection is set.
    /// </summary>
    public class TrafficScaler
    {
        public float WayMeshLength = 0;
        public List<WayTrafficMaterial> segments = new List<WayTrafficMaterial>();
        public NavConnection TrafficConnection;
        public Mesh RoadMesh;
        public bool isReverse;

        // Lazy initialisation
        private Transform parent = null;
        private string name;
        private Vector3 position;
        internal int layer;
        private OsmRoute route = null;

        public void InitEager(Transform parent, string name, Mesh roadMesh, com.drarezo.worldmaker.builder.PreparedMesh mesh, bool isReverse)
        {
            this.parent = parent;
            this.name = name;
            RoadMesh = roadMesh;
            WayMeshLength = mesh.Length();
            position = mesh.Translate;
            this.isReverse = isReverse;
        }

        public void InitLazy(Transform parent, OsmRoute route, bool isReverse) {
            this.parent = parent;
            this.route = route;
            this.isReverse = isReverse;
        }

        public void UpdateDisplay(bool isFlood) {
            if (TrafficConnection == null) return;

            // The connection's segment count decides how many display objects exist, and each
            // object gets the congestion value at its own index.
            int numCells = TrafficConnection.congestion.Count;

            // On a count change old objects are destroyed and the list is cleared before new
            // segments are appended.
            if (segments.Count != numCells) {
                foreach (var seg in segments) {
                    UnityEngine.Object.Destroy(seg.gameObject);
                }
                segments.Clear();
                for (int i = 0; i < numCells; ++i) {
                    segments.Add(SpawnSegment(i, numCells));
                }
            }

            for (int i = 0; i < numCells; ++i) {
                WayTrafficMaterial seg = segments[i];
                seg.SetCongestion(TrafficConnection.congestion[i]);
                if (seg.wayTrafficDebug)
                    seg.wayTrafficDebug.UpdateData(TrafficConnection);
                seg.UpdateDisplayFast(isFlood);
            }
        }

        /// <summary>
        /// Builds RoadMesh from route only when no mesh exists yet and a route was given. Lane
        /// counts are floored at 1, and the first float argument is 0.005 per lane. One-way roads
        /// pass 0 to 1 with the forward lanes. Two-way roads sum both directions' lanes and pass 0,
        /// 0.5, -1 for forward or 0.5, 1, 1 for reverse.
        /// </summary>
        private void SetupRoadMeshIfNeeded()
        {
            if (RoadMesh != null || route == null)
                return;
            var lanesForward = Math.Max(1, route.lanesForward);
            var lanesReverse = Math.Max(1, route.lanesReverse);
            com.drarezo.worldmaker.builder.PreparedMesh mesh;
            if (Navigation.IsOneWay(route))
            {
                mesh = com.drarezo.worldmaker.builder.Ways.GenerateMesh(route, string.Empty, 0.005f * lanesForward, 0f, 1f, -1f, lanesForward);
            }
            else
            {
                float wayWidth = lanesForward + lanesReverse;
                if (!isReverse)
                    mesh = com.drarezo.worldmaker.builder.Ways.GenerateMesh(route, string.Empty, 0.005f * wayWidth, 0f, 0.5f, -1f, lanesForward);
                else
                    mesh = com.drarezo.worldmaker.builder.Ways.GenerateMesh(route, string.Empty, 0.005f * wayWidth, 0.5f, 1f, 1f, lanesReverse);
            }
            // On a null mesh, RoadMesh stays null and the segment is later spawned with no
            // geometry.
            if (mesh == null)
            {
                Debug.LogError("com.landetec setuproadmesh null2");
                return;
            }
            RoadMesh = mesh.ToUnityMesh();
            RoadMesh.RecalculateBounds();
            WayMeshLength = mesh.Length();
            position = mesh.Translate;
            this.name = mesh.Name;
        }
        /// <summary>
        /// Each segment is its own static GameObject under parent. It shares RoadMesh, sits at the
        /// mesh translation, and has shadows, light probes and motion vectors turned off. It
        /// receives its index and the total count through SetSegment.
        /// </summary>
        private WayTrafficMaterial SpawnSegment(int idx, int count) {
            SetupRoadMeshIfNeeded();
            GameObject go;
            if (Singleton<Config>.instance.devConfig.optimizationConfig.giveNameForGameObjectInCity)
            {
                go = new GameObject($"{name}-{idx}");
            }
            else
            {
                go = new GameObject(string.Empty);
            }
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = RoadMesh;
            go.transform.position = position;
            go.isStatic = true;
            go.layer = layer;
            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            WayTrafficMaterial segment = go.AddComponent<WayTrafficMaterial>();
            WayCongestionDisplayMode displayMode = Singleton<Config>.instance.devConfig.trafficConfig.DisplayMode;
            // The display mode is a static on WayTrafficMaterial, so setting it here applies to
            // every segment. NONE is replaced by TEXTURE.
            if (displayMode == WayCongestionDisplayMode.NONE)
                displayMode = WayCongestionDisplayMode.TEXTURE;
            WayTrafficMaterial.mode = displayMode;
            segment.highway = TrafficConnection;
            segment.uvLength = WayMeshLength;
            // Per-segment capacity is the connection's roadCapacity split evenly across its
            // segments.
            segment.roadCapacityLimit = TrafficConnection.roadCapacity / TrafficConnection.congestion.Count;
            segment.SetSegment(idx, count);
            if(segment.wayTrafficDebug != null)
            {
                if(TrafficConnection.isReverse)
                {
                    segment.wayTrafficDebug.navRev = TrafficConnection;
                }
                else
                {
                    segment.wayTrafficDebug.navFwd = TrafficConnection;
                }                
            }
            return segment;
        }

        /// <summary>
        /// Passes the flag to every segment that exists now; segments spawned later are not
        /// affected.
        /// </summary>
        public void SetShown(bool v) {
            foreach(var s in segments) {
                s.ShowTrafficTexture(v);
            }
        }

        internal bool IsVisible() {
            // True when any segment's renderer is visible to some camera, and false when no
            // segments exist.
            return segments.Any(s => s.GetComponent<Renderer>().isVisible);
        }
    }
}
