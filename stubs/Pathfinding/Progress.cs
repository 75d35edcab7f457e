// Stand-in for A* Pathfinding's Progress: a scan's progress (0..1) and what it is doing.
using UnityEngine;

namespace Pathfinding
{
	public struct Progress
	{
		public readonly float progress;
		public readonly string description;

		public Progress(float progress, string description)
		{
			this.progress = progress;
			this.description = description;
		}

		public Progress MapTo(float min, float max, string prefix = null) =>
			new Progress(Mathf.Lerp(min, max, progress), prefix + description);
	}
}
