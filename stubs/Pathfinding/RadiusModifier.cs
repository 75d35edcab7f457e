// Stand-in for A* Pathfinding's RadiusModifier: a path smoothing modifier; here it leaves paths as they are.
using UnityEngine;

namespace Pathfinding
{
	public class RadiusModifier : MonoBehaviour
	{
		public float radius = 1f;
		public int detail = 10;
	}
}
