// Stand-in for A* Pathfinding's GraphNode: a node's position, walkability and tag, and its links for the search.
namespace Pathfinding
{
	public abstract class GraphNode
	{
		public Int3 position;

		protected GraphNode(AstarPath astar) { }

		public bool Walkable { get; set; } = true;

		public uint Tag { get; set; }

		// The links the search follows: the node's connections.
		internal abstract Connection[] Links { get; }
	}
}
