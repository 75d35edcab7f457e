// Stand-in for A* Pathfinding's path queue (internal): paths asked for in one frame are searched and handed to their callbacks at the start of the next.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	internal static class PathProcessor
	{
		static List<Path> queue = new List<Path>();

		static PathProcessor()
		{
			Host.FrameStarted += Process;
		}

		internal static void Add(Path p) => queue.Add(p);

		internal static void Clear() => queue.Clear();

		// A path whose seeker was destroyed meanwhile is dropped without a callback.
		static void Process()
		{
			var paths = queue;
			queue = new List<Path>();
			foreach (var p in paths)
			{
				if (p.seeker == null) continue;
				p.Calculate();
				AstarPath.Completed(p);
				try { p.callback?.Invoke(p); }
				catch (Exception e) { Debug.LogException(e); }
				p.callback = null;
			}
		}
	}
}
