/*
 * A vertex of the navigation graph, with a position, an optional link to a pathfinding graph node,
 * and lists of incoming and outgoing connections. Each constructed node registers itself in a
 * static list. CleanStatic uses that list to break every node's references at once. The lookup
 * methods search the outgoing list in order and return the first connection that matches.
 */
using com.drarezo.worldmaker.data.traffic;
using Pathfinding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    public class NavNode
    {
        public readonly long id;
        public readonly Vector3 position;
        public CityPointNode graphNode;
        public readonly bool offroad; // its a graph made from highways, so this would mean that we exited to a road
        public List<NavConnection> ingress = new List<NavConnection>(2);
        public List<NavConnection> egress = new List<NavConnection>(2);
        public long attraction;

        /// <summary>
        /// Nodes are added here on construction and never removed one at a time, so they stay
        /// reachable until CleanStatic runs.
        /// </summary>
        private static List<NavNode> AllNavNodes = new List<NavNode>();

        public NavNode(long id_, Vector3 position_, CityPointNode graphNode_, bool offroad_)
        {
            AllNavNodes.Add(this);
            id = id_;
            position = position_;
            offroad = offroad_;
            if (graphNode_ != null)
            {
                graphNode = graphNode_;
                // The back-link lets code holding the graph node reach its nav node. With a null
                // graph node, neither side is linked.
                graphNode.navNode = this;// link the node back to here
            }
        }

        /// <summary>
        /// Afterwards every registered node has null graphNode, ingress and egress, so it should
        /// not be used for lookups. Nodes created later go into a fresh registry.
        /// </summary>
        public static void CleanStatic()
        {
            Debug.Log("GraphNodes set to null by CleanStatic function");
            foreach (var nn in AllNavNodes)
            {
                nn.graphNode = null;
                nn.ingress.Clear();
                nn.egress.Clear();
                nn.ingress = null;
                nn.egress = null;
            }
            AllNavNodes.Clear();
            AllNavNodes = new List<NavNode>();
        }

        /// <summary>
        /// Returns the first outgoing connection whose end is other. Asking for the node itself,
        /// when no connection loops back, yields its first outgoing connection instead.
        /// </summary>
        public NavConnection FindConnectionTo(NavNode other)
        {
            if (egress != null)
                foreach (NavConnection nc in egress)
                {
                    if (nc != null && nc.to == other)
                        return nc;
                }
            if (other == this)
            {
                return egress[0];
            }

            return null;
        }
        //if we find the specific interior node return a connection leading to that in/though the NavNode
        public NavConnection FindConnectionThrough(CityPointNode interior)
        {

            // Each connection's interior list is searched in turn, so the cost grows with the
            // number and length of outgoing connections. The first match wins.
            foreach (NavConnection nc in egress)
            {
                if (nc.interiorNodes.Contains(interior))
                {
                    return nc;
                }
            }
            return null;
        }
    }
}
