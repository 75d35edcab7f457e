// Stand-in for A* Pathfinding's NNInfoInternal: a graph's answer to a nearest-node query.
using UnityEngine;

namespace Pathfinding
{
	public struct NNInfoInternal
	{
		public GraphNode node;
		public GraphNode constrainedNode;
		public Vector3 clampedPosition;
		public Vector3 constClampedPosition;

		public NNInfoInternal(GraphNode node)
		{
			this.node = node;
			constrainedNode = null;
			clampedPosition = constClampedPosition = Vector3.zero;
			UpdateInfo();
		}

		public void UpdateInfo()
		{
			clampedPosition = node != null ? (Vector3)node.position : Vector3.zero;
			constClampedPosition = constrainedNode != null ? (Vector3)constrainedNode.position : Vector3.zero;
		}
	}
}
