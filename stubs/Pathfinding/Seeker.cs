// Stand-in for A* Pathfinding's Seeker: the component that asks for paths, with its tag penalties and traversable tags.
using UnityEngine;

namespace Pathfinding
{
	public class Seeker : MonoBehaviour
	{
		public int[] tagPenalties = new int[32];
		public int traversableTags = -1;
		public GraphMask graphMask = -1;
		// Local addition: set by the project while a road search runs, to skip path modifiers.
		public bool blockModifires;

		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback) => StartPath(start, end, callback, graphMask);

		// The path is searched at the start of the next frame; then the callback gets it.
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback, GraphMask graphMask)
		{
			var p = new Path
			{
				startPoint = start,
				endPoint = end,
				callback = callback,
				seeker = this,
				graphMask = graphMask,
				enabledTags = traversableTags,
				tagPenalties = (int[])tagPenalties.Clone(),
			};
			PathProcessor.Add(p);
			return p;
		}
	}
}
