// Stand-in for A* Pathfinding's FunnelModifier: the navmesh graph string-pulls every path itself, so this marker does nothing.
using UnityEngine;

namespace Pathfinding
{
	public class FunnelModifier : MonoBehaviour
	{
	}
}
