// Stand-in for A* Pathfinding's AstarData: the graphs of an AstarPath.
using System;
using System.Linq;

namespace Pathfinding
{
	public class AstarData
	{
		public NavGraph[] graphs = new NavGraph[0];
		internal AstarPath owner;

		public NavMeshGraph navmesh { get; private set; }

		public NavGraph AddGraph(Type type)
		{
			var graph = (NavGraph)Activator.CreateInstance(type);
			graph.active = owner;
			graph.graphIndex = (uint)graphs.Length;
			graphs = graphs.Append(graph).ToArray();
			navmesh = graphs.OfType<NavMeshGraph>().FirstOrDefault();
			return graph;
		}
	}
}
