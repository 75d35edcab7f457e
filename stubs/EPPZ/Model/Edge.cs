// Stand-in for eppz! Geometry's Edge: a polygon side between two shared vertices, linked to its neighbours in the ring.
namespace EPPZ.Geometry.Model
{
	public class Edge : Segment
	{
		public Vertex vertexA, vertexB;
		public Edge previousEdge, nextEdge;

		public Edge(Vertex vertexA, Vertex vertexB)
		{
			this.vertexA = vertexA;
			this.vertexB = vertexB;
			a = vertexA.point;
			b = vertexB.point;
		}
	}
}
