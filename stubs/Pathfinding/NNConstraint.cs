// Stand-in for A* Pathfinding's NNConstraint: which graphs and nodes a nearest-node query accepts.
namespace Pathfinding
{
	public class NNConstraint
	{
		public GraphMask graphMask = -1;
		public bool constrainWalkability = true;
		public bool walkable = true;
		public bool constrainTags = true;
		public int tags = -1;
		public bool constrainDistance = true;

		public static NNConstraint None => new NNConstraint { constrainWalkability = false, constrainTags = false, constrainDistance = false };

		public virtual bool SuitableGraph(int graphIndex, NavGraph graph) => graphMask.Contains(graphIndex);

		/// <summary>
		/// Unlike the library's NNConstraint, this stub has no area check (constrainArea and area),
		/// so only walkability and tags are tested here.
		/// </summary>
		public virtual bool Suitable(GraphNode node)
		{
			if (constrainWalkability && node.Walkable != walkable) return false;
			if (constrainTags && ((tags >> (int)node.Tag) & 1) == 0) return false;
			return true;
		}
	}
}
