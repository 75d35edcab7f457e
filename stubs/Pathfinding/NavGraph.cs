// Stand-in for A* Pathfinding's NavGraph: the base of the graphs (the project's RoadGraph, NavMeshGraph): scan and nearest-node queries.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public abstract class NavGraph
	{
		public AstarPath active;
		public uint graphIndex;

		public abstract void GetNodes(Action<GraphNode> action);

		protected internal abstract IEnumerable<Progress> ScanInternal();

		public virtual NNInfoInternal GetNearest(Vector3 position, NNConstraint constraint, GraphNode hint) => GetNearestForce(position, constraint);

		// The nearest node, and the nearest one the constraint accepts, over all the nodes the graph enumerates.
		public virtual NNInfoInternal GetNearestForce(Vector3 position, NNConstraint constraint)
		{
			float maxDistSqr = constraint != null && constraint.constrainDistance && active != null ? active.maxNearestNodeDistanceSqr : float.PositiveInfinity;
			float minDist = float.PositiveInfinity, minConstDist = float.PositiveInfinity;
			GraphNode minNode = null, minConstNode = null;
			GetNodes(node =>
			{
				float dist = ((Vector3)node.position - position).sqrMagnitude;
				if (dist < minDist) { minDist = dist; minNode = node; }
				if (dist < minConstDist && dist < maxDistSqr && (constraint == null || constraint.Suitable(node))) { minConstDist = dist; minConstNode = node; }
			});
			var info = new NNInfoInternal(minNode) { constrainedNode = minConstNode };
			info.UpdateInfo();
			return info;
		}
	}
}
