/*
 * Builds a custom A* navigation graph from OSM road routes and answers spatial queries over it.
 * ScanInternal runs the road linking first and keeps the returned nav nodes, graph nodes and
 * connections. It then wires each graph node's outgoing connections and sets its position, and
 * builds a quad tree over the graph nodes if the config asks for one. Nearest-node queries scan
 * every graph node, while the area queries use the quad tree when it exists, so all queries need a
 * completed scan. SearchGridParent copies the search-area layer visibility into a static flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Assets.Scripts.General;
using Pathfinding;
using Pathfinding.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data.traffic;
using com.drarezo.operator112.updates;

namespace com.drarezo.worldmaker.data {
	public class RoadGraph : NavGraph
	{
        /// <summary>
        /// Tag numbers for graph nodes; OFFROAD is the one SetOffroadsTag writes.
        /// </summary>
        public static int ROAD = 0;
        public static int RAIL = 1;
        public static int OFFROAD = 2;
		public static int ROAD_WITH_POLICE = 3;
        public OsmRoute[] routes;

		/// <summary>
		/// Filled by ScanInternal from the linking result.
		/// </summary>
		private NavNode[] navNodes;
		private NavConnection[] navConnections;
        /// <summary>
        /// The pathfinding nodes that the nearest-node and area queries search.
        /// </summary>
        private CityPointNode[] graphNodes;
		public const int BATCH_SIZE = 100;

		/// <summary>
		/// Built only when the config flag checked in ScanInternal is set; it stays null otherwise,
		/// which switches GetPointNodesForCubeTile to a full scan.
		/// </summary>
		private QuadTree<PointNode> quadTree;   

		/// <inheritdoc cref="NavGraph.GetNodes"/>
		public override void GetNodes (Action<GraphNode> action) {
		}

		public RoadGraph()
		{ }

		public NavNode[] GetNavNodes()
		{
			return navNodes;
		}

		public NavConnection[] GetNavConnections()
		{
			return navConnections;
		}

		/// <summary>
		/// Runs as an iterator so the caller can show progress. The linking result in response is
		/// read only after the linking loop has been drained.
		/// </summary>
		protected override IEnumerable<Progress> ScanInternal () {
			var msStart = (long)(Time.realtimeSinceStartup * 1000);
			var nodeIndex = new Dictionary<long, NavNode>(2 * this.routes.Length);
			var response = new CoroutineResponse<LinkResult>();
			var linkingSw = new Stopwatch();
			linkingSw.Start();
			// Linking progress is mapped into the range 0 to 1.
			foreach (var p in Navigation.LinkOsmRouting(routes, active, response))
			{
				yield return p.MapTo(0f, 1f);	
			}
			linkingSw.Stop();
			Debug.LogFormat("Linking roads done in {0} ms", linkingSw.ElapsedMilliseconds);
			var result = response.responseObject;
			this.navNodes = result.navNodes;
			this.graphNodes = result.graphNodes;
			this.navConnections = result.navConnections;
			foreach(var node in this.navNodes)
			{
				// Indexes nodes by id so each egress connection's target can be resolved to its
				// graph node.
				nodeIndex[node.id] = node;
			}
			//How we transform the data to make it usable by the game
			var transformSw = new Stopwatch();
			transformSw.Start();
			foreach(var node in this.navNodes)
			{
				if (node == null)
				{
					UnityEngine.Debug.Log("null waynode? ");
					continue;
				}
				var graphNode = node.graphNode;
				if(node.egress == null)
				{
					UnityEngine.Debug.Log("null neighbours? " + node.id);
				}
				var pathCount = node.egress.Count;
				// One slot per egress connection. Each slot holds either the road's first interior
				// node or the target's graph node.
				var neighbours = new Connection[pathCount];
				var costs = new uint[pathCount];
				var i = 0;
				foreach (var p in node.egress)
				{
					var neighbour = nodeIndex[p.to.id].graphNode;
					if (p == null)
					{
						UnityEngine.Debug.Log("null neighbour? ");
						continue;
					}
					if (p.firstInteriorNode != null)
					{
						neighbours[i].node = p.firstInteriorNode;
						neighbours[i].cost = p.cost;
						i++;

						// Links the interior node back to this node: slot 0 if it is still empty,
						// otherwise slot 1, with cost 0, so the first interior node also connects
						// to this node.
						int connectionIndex = p.firstInteriorNode.connections[0].node == null ? 0 : 1;
						p.firstInteriorNode.connections[connectionIndex].node = graphNode;
						p.firstInteriorNode.connections[connectionIndex].cost = 0;

					}
					else
					{
						neighbours[i].node = nodeIndex[p.to.id].graphNode;
						neighbours[i].cost = p.cost;
						i++;
					}
				}
				graphNode.connections = neighbours;
				graphNode.Walkable = true;

				// Converts to Int3 fixed point by multiplying each axis by Int3.Precision and
				// truncating; with a precision of 1000, x = 12.5 becomes 12500.
				graphNode.SetPosition(new Int3((int)(node.position.x * Int3.Precision), (int)(node.position.y * Int3.Precision), (int)(node.position.z * Int3.Precision)));
			}
			yield return new Progress(1, "done");
			transformSw.Stop();
			Debug.LogFormat("Transforming roads done in {0} ms", transformSw.ElapsedMilliseconds);
			var msEnd = (long)(Time.realtimeSinceStartup * 1000);
			var msElapsed = msEnd - msStart;
			Debug.LogFormat("Done creating Road Graph! {0} ms, {1} roads", msElapsed, routes.Length);

			// The quad tree is optional; without it, GetPointNodesForCubeTile scans all nodes.
			if(Singleton<Config>.instance.devConfig.optimizationConfig.createQuadTreeForRoadGraph)
			{
				Debug.Log("Create quad tree for RoadGraphNode");
				var msEnd2 = (long)(Time.realtimeSinceStartup * 1000);

				CreateQuadTree();
				
				var msEnd3 = (long)(Time.realtimeSinceStartup * 1000);
				// This is measured from msStart, so the logged time covers the whole scan, not
				// only the quad tree.
				var msElapsed2 = msEnd3 - msStart;
				Debug.LogFormat("Done creating quadTree! {0} ms, {1} roads", msElapsed2, graphNodes.Length);
			}
			else
			{
				Debug.Log("NotCreate quad tree for RoadGraphNode");
			}
		}

		/// <summary>
		/// Queries the quad tree with a square of side squareWidth centred on center in x and z. It
		/// returns the first node, in retrieval order, whose 3D distance lies strictly between
		/// minDistance and maxDistance, which need not be the nearest one. It needs the quad tree
		/// built by ScanInternal.
		/// </summary>
		public PointNode GetNerestRoadBetweanDistance(Vector3 center,float squareWidth,float minDistance,float maxDistance)
		{
			var searchRect = new Rect(center.x - squareWidth / 2, center.z - squareWidth / 2, squareWidth, squareWidth);
			var nearbyNodes = quadTree.RetrieveObjectsInArea(searchRect);

			foreach (var node in nearbyNodes)
			{
				float distance = Vector3.Distance((Vector3)node.position , center);

				if (distance > minDistance && distance < maxDistance)
				{
					return node;
				}
			}
			// With no node in the distance band, the first node in the square is returned with an
			// error log; null comes back only when the square holds no node.
			if(nearbyNodes.Count > 0)
			{
				Debug.LogError("GetNerestRoadBetweanDistance returning first");
				return nearbyNodes[0];
			}
			
			Debug.LogError("GetNerestRoadBetweanDistance returning null");
			return null;
		}

		/// <summary>
		/// The bounds are the min and max of all node positions, so the tree covers exactly the
		/// graph. A single node, or nodes lying on one line, give a zero-width or zero-height
		/// rectangle. The node capacity per quad comes from config.
		/// </summary>
		private void CreateQuadTree()
		{
			Rect rectGraph = new Rect();
			float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;

			foreach (var pointNode in graphNodes)
			{
				// GetPosition gives the ground plane, x and z, as the quad tree stores nodes.
				Vector2 pos = pointNode.GetPosition();
				if (minX > pos.x)
				{
					minX = pos.x;
				}
				if (minY > pos.y)
				{
					minY = pos.y;
				}
				if (maxX < pos.x)
				{
					maxX = pos.x;
				}
				if (maxY < pos.y)
				{
					maxY = pos.y;
				}

			}
			rectGraph = new Rect(minX, minY, maxX - minX, maxY - minY);

			quadTree = new QuadTree<PointNode>(Singleton<Config>.instance.devConfig.optimizationConfig.maxObjectInQuad, rectGraph);

			foreach (var node in graphNodes)
			{
				quadTree.Insert(node);
			}
		}

		public override NNInfoInternal GetNearest(Vector3 position, NNConstraint constraint, GraphNode hint) {
			return GetNearestForce(position, constraint);
		}

		/// <summary>
		/// A linear scan over all graph nodes using squared distances. It tracks the nearest node
		/// overall and the nearest node that passes the constraint. When constrainDistance is set,
		/// that second node must also lie within maxNearestNodeDistanceSqr.
		/// </summary>
		public override NNInfoInternal GetNearestForce(Vector3 position, NNConstraint constraint) {
			// Before a scan there are no nodes, so an empty result is returned.
			if (graphNodes == null) return new NNInfoInternal();

			float maxDistSqr = constraint != null && constraint.constrainDistance ? AstarPath.active.maxNearestNodeDistanceSqr : float.PositiveInfinity;
            float minDist = float.PositiveInfinity;
			GraphNode minNode = null;
			float minConstDist = float.PositiveInfinity;
			GraphNode minConstNode = null;

			for(int i = 0; i < graphNodes.Length; i++) {
				var node = graphNodes[i];

				if(node == null) continue;
                Vector3 nodePos = (Vector3)node.position;

				var dist = (position - nodePos).sqrMagnitude;

				if (dist < minDist) {
					minDist = dist;
					minNode = node;
				}

				// With no constraint, any node is suitable, so the nearest non-null node wins.
				if (dist < minConstDist && dist < maxDistSqr && (constraint == null || constraint.Suitable(node))) {
					minConstDist = dist;
					minConstNode = node;
				}
			}

			var nnInfo = new NNInfoInternal(minNode);
			nnInfo.constrainedNode = minConstNode;

			if (minConstNode != null)
			{
				nnInfo.constClampedPosition = (Vector3)minConstNode.position;
			}
			else if (minNode != null)
			{
				// No constrained node found, fall back to the nearest node
				nnInfo.constrainedNode = minNode;
				nnInfo.constClampedPosition = (Vector3)minNode.position;
			}

            return nnInfo;
		}

		/// <summary>
		/// Yields the nodes inside a square tile of side magnitude centred on center. The quad tree
		/// path tests only x and z. The fallback compares the largest of the three axis offsets, y
		/// included, against half the side; with magnitude 100, a node offset by (30, 0, -49) is
		/// yielded since 49 ≤ 50.
		/// </summary>
		public IEnumerable<PointNode> GetPointNodesForCubeTile(Vector3 center, float magnitude)
		{
			//If quadtree is created (physicaly, that is) filter node based on quadtree, otherwise loop through all
			if (quadTree != null)
			{
				var rect = new Rect(center.x - magnitude / 2, center.z - magnitude / 2, magnitude, magnitude);
				var tmp = quadTree.RetrieveObjectsInArea(rect);

				if (tmp == null) yield break;

				foreach (var item in tmp)
				{
					yield return item;
				}
			}
			else
			{
				foreach (var node in graphNodes)
				{
					var pos = (Vector3)node.position;

					var mag = Math.Max(Math.Abs(center.x - pos.x), Math.Max(Math.Abs(center.y - pos.y), Math.Abs(center.z - pos.z)));

					if (mag <= magnitude / 2)
					{
						yield return node;
					}
				}
			}
		}

        /// <summary>
        /// Gives the graph node of each nav node flagged offroad the OFFROAD tag; other nodes keep
        /// their tag. Needs navNodes from a completed scan.
        /// </summary>
        public void SetOffroadsTag()
        {
			var offroadTag = (UInt32)OFFROAD;
            foreach (var node in this.navNodes)
            {
                if (node.offroad)
                {
                    node.graphNode.Tag = offroadTag;
                }
            }   
        }
    }

	/// <summary>
	/// Keeps the static AllColliderNeedToBeEnable in step with the visibility of the search-area
	/// map layer. The handler is added in Awake and removed in OnDestroy, so a destroyed object is
	/// not left on the event.
	/// </summary>
	public class SearchGridParent : MonoBehaviour
    {

		/// <summary>
		/// Shared by all instances; the last SEARCH_AREAS change wins.
		/// </summary>
		public static bool AllColliderNeedToBeEnable = false;

		void Awake()
        {
			ViewData.LayerVisibilityChanged += HandleLayerChange;
		}

		void OnDestroy()
		{
			ViewData.LayerVisibilityChanged -= HandleLayerChange;
		}

		private void HandleLayerChange(MapLayer layer, bool isEnabled)
		{
			if (layer == MapLayer.SEARCH_AREAS)
				AllColliderNeedToBeEnable = isEnabled;
		}

	}
}
