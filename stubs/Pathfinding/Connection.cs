// Stand-in for A* Pathfinding's Connection: a link to a neighbour node with its cost.
namespace Pathfinding
{
	public struct Connection
	{
		public GraphNode node;
		public uint cost;

		public Connection(GraphNode node, uint cost) { this.node = node; this.cost = cost; }
	}
}
