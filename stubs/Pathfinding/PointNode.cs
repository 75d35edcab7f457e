// Stand-in for A* Pathfinding's PointNode: a point with connections set by its graph (the project's road graph builds them).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class PointNode : GraphNode
	{
		// Every point node made since the last AstarPath.CleanStatic, so that it can break their links.
		internal static List<PointNode> all = new List<PointNode>();

		public Connection[] connections;

		public PointNode(AstarPath astar) : base(astar)
		{
			all.Add(this);
		}

		internal override Connection[] Links => connections;

		public void SetPosition(Int3 value)
		{
			position = value;
		}

		// The ground-plane position (world x and z), as the quad tree stores nodes.
		public Vector2 GetPosition() => new Vector2(position.x * Int3.PrecisionFactor, position.z * Int3.PrecisionFactor);

		// Drops the links to other nodes, so static lists do not keep an old graph alive.
		protected internal virtual void CleanStaticLocal()
		{
			connections = null;
		}
	}
}
