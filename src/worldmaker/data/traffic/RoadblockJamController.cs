/*
 * Simulates traffic jams behind roadblocks by gradually raising congestion on a road and the roads
 * feeding it, and later lowering it back. StartCongestion builds a JamTree by walking upstream
 * from the blocked road level by level, then registers a stepping iterator for it. ClearCongestion
 * swaps that iterator for an unjamming one. CustomUpdate counts calls and from time to time starts
 * MakeWork, which advances each registered iterator by one step with a few frames between them.
 * Each step walks the tree by depth, so a road fills only once its parent is full and empties only
 * once its parent is back at its starting level.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.worldmaker.data.traffic
{
    public class RoadblockJamController : IUpdatable
    {
        /// <summary>
        /// Default total jam length, compared against the summed lengthM of the jammed roads and
        /// clamped by config.
        /// </summary>
        public const int DEFAULT_LENGTH = 1100;
        /// <summary>
        /// Frames MakeWork waits after advancing each jam's iterator; with 5 and four jams, one
        /// pass takes about 20 frames.
        /// </summary>
        public static int frameWaitEachJam = 5;

        /// <summary>
        /// Iterators that raise congestion, keyed by tree; unjamsInProgress holds the ones that
        /// lower it. ClearCongestion moves a tree from the first to the second.
        /// </summary>
        private NiceDictionary<JamTree, System.Collections.IEnumerator> ongoingJams = new NiceDictionary<JamTree, IEnumerator>();
        private NiceDictionary<JamTree, System.Collections.IEnumerator> unjamsInProgress = new NiceDictionary<JamTree, IEnumerator>();
        
        /// <summary>
        /// Counts CustomUpdate calls up to UPDATES_TO_CONGESTION_UPDATE. MakeWork sets it to the
        /// frames it spent, so the next pass starts once the remaining updates have gone by.
        /// </summary>
        private int updateCounter = 0;
        private const int UPDATES_TO_CONGESTION_UPDATE = 100;
        private Coroutine corutineMakeWork;

        /// <summary>
        /// Clamps length to the configured range, collects the upstream roads within it and
        /// registers a jammer; no road changes until MakeWork advances it. The returned tree is the
        /// handle that ClearCongestion needs.
        /// </summary>
        public JamTree StartCongestion(NavConnection rootRoad, bool isFlood, int length = DEFAULT_LENGTH)
        {
            int calculatedLength = Mathf.Clamp(length, Singleton<Config>.instance.devConfig.trafficConfig.roadBlockMinLength, Singleton<Config>.instance.devConfig.trafficConfig.roadBlockMaxLength);
            int maxDepth;
            var roadsToJam = PopulateRoadsToJam(rootRoad, calculatedLength, out maxDepth);
            JamTree jamTree = new JamTree(roadsToJam, maxDepth, isFlood);
            ongoingJams.Add(jamTree, CreateRoadJammer(jamTree));
            return jamTree;
        }

        /// <summary>
        /// Ends every jam at once, with no gradual unjamming. Each road in each tree gets back the
        /// congestion recorded when the tree was built, spread evenly over its entries, and the
        /// display is refreshed per tree. Unjammers that are already running are not touched.
        /// </summary>
        public void ClearAllCongestionImmediately()
        {
            for (var iter = ongoingJams.Count - 1; iter >= 0; iter--)
            {
                // This is always the last entry, and it is removed right away, so each pass takes
                // a different tree.
                var jamTree = ongoingJams.Last().Key;
                if (this.ongoingJams.ContainsKey(jamTree))
                {
                    this.ongoingJams.Remove(jamTree);
                }

                for (int curDepth = 0; curDepth < jamTree.size; curDepth++)
                {
                    List<JamNode> nodesToCongest = jamTree.nodes.Values.ToList().Where(n => n.depth == curDepth).ToList();

                    float congestionOverflow;

                    // If more than 1 node on the depth, then congestion must be split evenly
                    for (int i = 0; i < nodesToCongest.Count; i++)
                    {
                        // For example, an initial total of 6 on a road with 3 entries sets each
                        // entry to 2.
                        congestionOverflow = nodesToCongest[i].initialCongestion / nodesToCongest[i].road.congestion.Count;

                        for (int j = 0; j < nodesToCongest[i].road.congestion.Count; j++)
                        {
                            nodesToCongest[i].road.congestion[j] = congestionOverflow;
                        }
                    }
                }

                //Update cities controller for UI update
                MonoBehaviourSingleton<GameManager>.instance.cityGameObject.UpdateTrafficDisplayForRoads(jamTree.nodes, jamTree.isFlood);
            }
        }

        /// <summary>
        /// The gradual version: every ongoing jam gets an unjammer at the default speed.
        /// </summary>
        public void ClearAllCongestion()
        {
            for (int i = ongoingJams.Count - 1; i >= 0; i--)
            {
                ClearCongestion(ongoingJams.Last().Key);
            }
        }
        
        /// <summary>
        /// Start clearing the jam given from a source road.
        /// </summary>
        /// <param name="jamTree">Jam tree to be cleared</param>
        public void ClearCongestion(JamTree jamTree, float speed = 0)
        {
            // Removing the tree here stops further jamming. A tree that is already being cleared
            // keeps its first unjammer, and the new speed is ignored.
            if (this.ongoingJams.ContainsKey(jamTree))
            {
                this.ongoingJams.Remove(jamTree);
            }

            if (!this.unjamsInProgress.ContainsKey(jamTree))
            {
                this.unjamsInProgress.Add(jamTree, CreateRoadUnJammer(jamTree, speed));
            }
        }

        /// <summary>
        /// Clear the jam on a set of roads until it reaches the max Congetsion specified
        /// </summary>
        /// <param name="jamTree">Jam tree to be cleared.</param>
        /// <returns></returns>
        private IEnumerator CreateRoadUnJammer(JamTree jamTree, float speed = 0)
        {
            // Scratch list that AffectCongestion refills for each depth.
            List<JamNode> nodesToCongest = new List<JamNode>();
            
            while (true)
            {
                float congestionDecrease;
                // A speed of 0 means the configured rate. Both are scaled by game time, by 100 and
                // by the decrease multiplier, so the drop per step follows game speed.
                if (speed == 0)
                {
                    congestionDecrease = Singleton<Config>.instance.devConfig.trafficConfig.roadBlockCongestionIncrease * TimeController.GameTimeDelta * 100 * Singleton<Config>.instance.devConfig.trafficConfig.multiplayerDecreasJam;

                }else
                {
                    congestionDecrease = speed * TimeController.GameTimeDelta * 100 * Singleton<Config>.instance.devConfig.trafficConfig.multiplayerDecreasJam;
                }

                // Ends once every node is back at its initial congestion with its parent also
                // released.
                if (!AffectCongestion(nodesToCongest, jamTree, DecreaseCongestion, congestionDecrease))
                    break;

                yield return null;
            }
        }

        /// <summary>
        /// Mirrors the unjammer, but raises congestion at the configured rate until every road in
        /// the tree is at capacity.
        /// </summary>
        private IEnumerator CreateRoadJammer(JamTree jamTree)
        {
            List<JamNode> nodesToCongest = new List<JamNode>();

            while (true)
            {
                //Congest Roads by increasing congestion value on each road until road limit is reached
                float congestionIncrease = Singleton<Config>.instance.devConfig.trafficConfig.roadBlockCongestionIncrease * TimeController.GameTimeDelta * 100;

                if (!AffectCongestion(nodesToCongest, jamTree, IncreaseCongestion, congestionIncrease))
                    break;

                yield return null;
            }
        }

        /// <summary>
        /// Runs one step over the tree. Depth by depth from the root, it collects that depth's
        /// nodes into the scratch list, applies the effector to each and refreshes the display. It
        /// returns true while any node was worked on or held back by its parent, so the caller
        /// keeps stepping, and false once all nodes are done. A tree with no nodes returns false at
        /// once.
        /// </summary>
        private bool AffectCongestion(List<JamNode> nodes, JamTree jamTree, Func<JamNode, float, bool> effectorFunc, float value)
        {
            bool wasAffectedAtLeastOnce = false;
            if (jamTree.nodes == null || jamTree.nodes.Values == null || jamTree.nodes.Values.Count == 0)
                return wasAffectedAtLeastOnce;
            
            // size is one past the deepest depth, so every depth is visited.
            for (int curDepth = 0; curDepth < jamTree.size; curDepth++)
            {
                foreach (KeyValuePair<NavConnection, JamNode> currentEntry in jamTree.nodes)
                {
                    if (currentEntry.Value.depth == curDepth)
                        nodes.Add(currentEntry.Value);
                }

                foreach (var node in nodes)
                {
                    // The effector returns false for a node still held back by its parent or still
                    // being worked on; that node counts as handled.
                    if (effectorFunc(node, value))
                        continue;
                    else
                        wasAffectedAtLeastOnce = true;
                }
                nodes.Clear();

                //Update cities controller for UI update
                MonoBehaviourSingleton<GameManager>.instance.cityGameObject.UpdateTrafficDisplayForRoads(jamTree.nodes, jamTree.isFlood);
            }

            return wasAffectedAtLeastOnce;
        }

        /// <summary>
        /// condition1 means the parent allows work on this node, and condition2 that the node
        /// itself still needs it. It returns true only when the parent allows and the node needs no more work.
        /// </summary>
        private bool AffectCongestion(JamNode node, float value, bool condition1, bool condition2, Action<JamNode, float> effectorAction)
        {
            if (condition1)
            {
                if (condition2)
                {
                    effectorAction(node, value);
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The root has no parent, so it is lowered first; each child waits until its parent is
        /// back at or below its starting congestion, so clearing spreads outward from the block.
        /// </summary>
        private bool DecreaseCongestion(JamNode node, float value)
        {
            return this.AffectCongestion(
                node,
                value,
                node.parentRoad == null|| node.parentRoad.congestion.Sum() <= node.parentInitialCongestion, //Congest until parent road breaks initial congestion
                node.road.congestion.Sum() > node.initialCongestion, //Congest until road is completely empty again
                Navigation.DecreaseCongestion
                );
        }

        /// <summary>
        /// A node is filled only once its parent has reached capacity, so the jam grows upstream
        /// from the blocked road one level at a time.
        /// </summary>
        private bool IncreaseCongestion(JamNode node, float value)
        {
            return this.AffectCongestion(
                node,
                value,
                node.parentRoad == null || node.parentRoad.congestion.Sum() >= TrafficCongestionUpdater.RoadCapacityLimit(node.parentRoad), //Congest until parent road is full
                node.road.congestion.Sum() < TrafficCongestionUpdater.RoadCapacityLimit(node.road), //Congest until road is full
                Navigation.IncreaseCongestion
                );
        }

        /// <summary>
        /// Get the roads that are affected by the jams.
        /// </summary>
        /// <param name="rootRoad">Road that jam is started at.</param>
        /// <param name="maxLength">Max length of all roads that are congested.</param>
        /// <returns></returns>
        private NiceDictionary<NavConnection, JamNode> PopulateRoadsToJam(NavConnection rootRoad, float maxLength, out int maxDepth)
        {
            // A breadth-first walk: each round takes the nodes at the current depth and adds their
            // upstream roads at the next depth, ending at the first empty depth. For example, with
            // maxLength 1100 and a chain of roads of 400, 500 and 300, the cumulative lengths are
            // 400, 900 and 1200. The third road is added but not expanded, which gives maxDepth 3.
            NiceDictionary<NavConnection, JamNode> roadsToJam = new NiceDictionary<NavConnection, JamNode>();

            // The root's parent is null, which releases it from the parent checks in the
            // effectors.
            JamNode rootNode = new JamNode(rootRoad, null, 0, 0);
            roadsToJam.Add(rootRoad, rootNode);

            int localMaxDepth = 0;
            List<JamNode> nodesToCongest = new List<JamNode>();
            while (true)
            {
                nodesToCongest = roadsToJam.Values.ToList().Where(n => n.depth == localMaxDepth).ToList();

                if (nodesToCongest.Count == 0)
                    break;

                foreach (JamNode node in nodesToCongest)
                {
                    this.TraverseRoadsToJam(roadsToJam, node, maxLength);
                }

                nodesToCongest.Clear();

                localMaxDepth++;
            }

            if (!Singleton<Config>.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
            {
               Debug.Log("ROADS TO CONGEST: " + roadsToJam.Values.Count.ToString());
            }

            maxDepth = localMaxDepth;
            return roadsToJam;
        }

        /// <summary>
        /// Adds the roads that enter this road's start node. It skips roads already in the tree,
        /// the road leaving from this road's end, any road with an offroad end and any road marked
        /// to be ignored for traffic. A node whose cumulative length already reaches maxLength adds
        /// nothing, so the last road can push the total past the limit.
        /// </summary>
        private void TraverseRoadsToJam(NiceDictionary<NavConnection, JamNode> roadsToJam, JamNode parentNode, float maxLength)
        {
            if (parentNode.jamLength >= maxLength)
                return;
            
            if (!parentNode.road.from.ingress.IsNullOrEmpty())
            {
                foreach (NavConnection connection in parentNode.road.from.ingress)
                {
                    if (!roadsToJam.ContainsKey(connection)
                        && connection.from != parentNode.road.to
                        && !connection.to.offroad
                        && !connection.from.offroad
                        && !connection.ignoreForTraffic)
                    {
                        JamNode node = new JamNode(connection, parentNode.road, parentNode.jamLength, parentNode.depth + 1);
                        roadsToJam.Add(connection, node);
                    }
                }
            }
        }

        /// <summary>
        /// Counts up to 100 calls, then starts MakeWork on the UpdateSystem singleton unless a pass
        /// is still running.
        /// </summary>
        public void CustomUpdate()
        {
            if (updateCounter < UPDATES_TO_CONGESTION_UPDATE)
                updateCounter++;
            else
            {
                if (corutineMakeWork == null)
                    corutineMakeWork = MonoBehaviourSingleton<UpdateSystem>.instance.StartCoroutine(MakeWork());
            }
        }

        private IEnumerator MakeWork()
        {
            // A pass that ended inside StartCoroutine would leave corutineMakeWork set for good, so
            // it begins a frame later.
            yield return null;
            float timeLast = Time.time;
            int countFrame = 0;
            int iCount = this.unjamsInProgress.Values.Count;
            // Advances each unjammer by one step, from the highest index down, and drops it once
            // it finishes. Any change in the count ends the loop, so at most one finished iterator
            // is removed per pass.
            for (int i = unjamsInProgress.Values.Count - 1; i >= 0; i--)
            {
                var currentJam = unjamsInProgress.Values.ToList()[i];
                var currentKey = unjamsInProgress.Keys.ToList()[i];

                if (!currentJam.MoveNext())
                {
                    this.unjamsInProgress.Remove(currentKey);
                }

                for (int j = 0; j < frameWaitEachJam; j++)
                {
                    countFrame++;
                    yield return new WaitForEndOfFrame();
                }
                if (iCount != unjamsInProgress.Values.Count)
                {
                    break;
                }
            }
            iCount = this.ongoingJams.Values.Count;
            // The same for the jammers.
            for (int i = ongoingJams.Values.Count - 1; i >= 0; i--)
            {
                var currentJam = ongoingJams.Values.ToList()[i];
                var currentKey = ongoingJams.Keys.ToList()[i];

                if (!currentJam.MoveNext())
                {
                    this.ongoingJams.Remove(currentKey);
                }

                for (int j = 0; j < frameWaitEachJam; j++)
                {
                    countFrame++;
                    yield return new WaitForEndOfFrame();
                }
                if (iCount != ongoingJams.Values.Count)
                {
                    break;
                }
            }

            this.corutineMakeWork = null;
            // The frames spent count toward the next 100-update wait; after a pass of 120 frames,
            // the next pass starts on the following update.
            this.updateCounter = countFrame;
        }

        public UpdateCategory GetUpdateCategory()
        {
            return UpdateCategory.LARGE_AREA_SIMULATION;
        }
    }

    /// <summary>
    /// One road in a jam tree. jamLength is the summed lengthM from the root down to and including
    /// this road. The congestion totals are snapshots taken at construction; unjamming and
    /// ClearAllCongestionImmediately restore them.
    /// </summary>
    public struct JamNode
    {
        public NavConnection road;
        public NavConnection parentRoad;
        public float jamLength;
        public int depth;
        public float initialCongestion;
        public float parentInitialCongestion;

        public JamNode(NavConnection road, NavConnection parentRoad, float currentJamLength, int depth)
        {
            this.road = road;
            this.parentRoad = parentRoad;
            this.jamLength = currentJamLength + road.lengthM;
            this.depth = depth;
            this.initialCongestion = road.congestion.Sum();
            this.parentInitialCongestion = (parentRoad != null) ? parentRoad.congestion.Sum() : 0;
        }
    }
    /// <summary>
    /// nodes maps each road to its JamNode, size is the depth count from PopulateRoadsToJam, and
    /// isFlood is passed on to the traffic display.
    /// </summary>
    public struct JamTree
    {
        public NiceDictionary<NavConnection, JamNode> nodes;
        public float size;
        public bool isFlood;

        public JamTree(NiceDictionary<NavConnection, JamNode> nodes, float size, bool isFlood)
        {
            this.nodes = nodes;
            this.size = size;
            this.isFlood = isFlood;
        }
    }
    public class SimpleNode
    {
        public float emission = 0.0f;
        public float attraction = 0.0f;
        public List<NavConnection> backboneRoads = new List<NavConnection>();
        public List<NavConnection> allRoads = new List<NavConnection>();

    }
}
