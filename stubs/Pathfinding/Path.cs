// Stand-in for A* Pathfinding's Path: a search from a start to an end point (the nearest node to it in the start node's connected area): A* over the nodes' connections, honouring walkability, tags and the graph mask.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
	public class Path
	{
		public List<GraphNode> path = new List<GraphNode>();
		public List<Vector3> vectorPath = new List<Vector3>();
		public string errorLog = "";
		public Vector3 startPoint;
		public Vector3 endPoint;
		public int enabledTags = -1;
		public GraphMask graphMask = -1;

		internal OnPathDelegate callback;
		internal Seeker seeker;
		internal int[] tagPenalties = new int[32];
		bool done;

		public bool error { get; private set; }

		public bool IsDone() => done;

		public uint GetTagPenalty(int tag) => tag >= 0 && tag < tagPenalties.Length && tagPenalties[tag] > 0 ? (uint)tagPenalties[tag] : 0u;

		public bool CanTraverse(GraphNode node) => node.Walkable && ((enabledTags >> (int)node.Tag) & 1) != 0;

		void Fail(string message)
		{
			error = true;
			errorLog += message;
			path.Clear();
			vectorPath.Clear();
		}

		internal void Calculate()
		{
			try { Search(); }
			catch (Exception e) { Fail(e is OutOfMemoryException ? "OOM: " + e.Message : e.Message); }
			done = true;
		}

		void Search()
		{
			var astar = AstarPath.active;
			if (astar == null) { Fail("No AstarPath object found in the scene"); return; }
			var constraint = new NNConstraint { graphMask = graphMask, tags = enabledTags };
			var startInfo = astar.GetNearest(startPoint, constraint);
			if (startInfo.node == null) { Fail("Couldn't find a node close to the start point"); return; }
			if (!CanTraverse(startInfo.node)) { Fail("The node closest to the start point could not be traversed"); return; }
			var area = new HashSet<GraphNode> { startInfo.node };
			for (var queue = new Queue<GraphNode>(area); queue.Count > 0;)
				foreach (var link in queue.Dequeue().Links ?? Array.Empty<Connection>())
					if (link.node != null && link.node.Walkable && area.Add(link.node)) queue.Enqueue(link.node);
			var endInfo = astar.GetNearest(endPoint, new AreaConstraint { graphMask = graphMask, tags = enabledTags, area = area });
			if (endInfo.node == null) { Fail("Couldn't find a node close to the end point"); return; }
			if (!CanTraverse(endInfo.node)) { Fail("The node closest to the end point could not be traversed"); return; }
			if (AstarPath.TryReuse(this)) return;

			GraphNode start = startInfo.node, end = endInfo.node;
			var cost = new Dictionary<GraphNode, ulong> { [start] = 0 };
			var parent = new Dictionary<GraphNode, GraphNode>();
			var open = new PriorityQueue<(GraphNode node, ulong g), ulong>();
			open.Enqueue((start, 0), Heuristic(start, end));
			bool found = false;
			while (open.TryDequeue(out var item, out _))
			{
				if (item.g > cost[item.node]) continue;
				if (item.node == end) { found = true; break; }
				var links = item.node.Links;
				if (links == null) continue;
				foreach (var link in links)
				{
					var other = link.node;
					if (other == null || !CanTraverse(other)) continue;
					// A step costs only the link cost plus the tag penalty here. The library's
					// path also adds the entered node's own Penalty.
					ulong g = item.g + link.cost + GetTagPenalty((int)other.Tag);
					if (cost.TryGetValue(other, out var old) && old <= g) continue;
					cost[other] = g;
					parent[other] = item.node;
					open.Enqueue((other, g), g + Heuristic(other, end));
				}
			}
			if (!found) { Fail("Searched whole area but could not find target"); return; }
			for (var node = end; node != null; node = parent.TryGetValue(node, out var p) ? p : null) path.Add(node);
			path.Reverse();
			// In this stub, a navmesh path's vectorPath is string-pulled from the start point to
			// the end point. The library's path gives the node positions and leaves smoothing to
			// modifiers on the Seeker, such as the FunnelModifier.
			if (start is TriangleMeshNode) vectorPath = NavMeshGraph.Funnel(path, startInfo.position, endInfo.position);
			else vectorPath = path.Select(n => (Vector3)n.position).ToList();
		}

		// The end's constraint, as the library's path constraint: only nodes in the start node's connected area (walkable links).
		class AreaConstraint : NNConstraint
		{
			public HashSet<GraphNode> area;

			public override bool Suitable(GraphNode node) => base.Suitable(node) && area.Contains(node);
		}

		static ulong Heuristic(GraphNode node, GraphNode target) => (ulong)(node.position - target.position).costMagnitude;
	}
}
