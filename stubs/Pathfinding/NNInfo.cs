// Stand-in for A* Pathfinding's NNInfo: the nearest node found and the closest point on it.
using UnityEngine;

namespace Pathfinding
{
	public struct NNInfo
	{
		public readonly GraphNode node;
		public readonly Vector3 position;

		public NNInfo(NNInfoInternal internalInfo)
		{
			node = internalInfo.node;
			position = internalInfo.clampedPosition;
		}
	}
}
