using UnityEngine;

namespace com.drarezo.utilities.pathfinding
{
	public static class PathfindingUtils
	{
		/// <summary>
		/// Moves a unit's target onto the nearest node of the road graph, so the unit is sent to a
		/// point it can reach; without a pathfinder or a node the target stays as given.
		/// </summary>
		public static Vector3 ClampUnitTargetPoint(Vector3 target)
		{
			if (AstarPath.active == null)
			{
				return target;
			}
			var nearest = AstarPath.active.GetNearest(target);
			return nearest.node != null ? nearest.position : target;
		}
	}
}
