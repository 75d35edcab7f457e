// Stand-in for eppz! Geometry's Vertex: one corner of a polygon ring, shared by the two edges that meet there.
using UnityEngine;

namespace EPPZ.Geometry.Model
{
	public class Vertex
	{
		public Vector2 point;

		public Vertex(Vector2 point) { this.point = point; }
	}
}
