// Stand-in for A* Pathfinding's GraphMask: a bit mask of graph indices.
namespace Pathfinding
{
	public struct GraphMask
	{
		public readonly int value;

		public GraphMask(int value) { this.value = value; }

		public static implicit operator GraphMask(int mask) => new GraphMask(mask);

		public static GraphMask FromGraph(NavGraph graph) => new GraphMask(1 << (int)graph.graphIndex);

		public bool Contains(int graphIndex) => ((value >> graphIndex) & 1) != 0;
	}
}
