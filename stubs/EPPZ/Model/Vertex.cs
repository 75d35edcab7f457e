// Stand-in for eppz! Geometry's Vertex: one corner of a polygon ring, shared by the two edges that meet there.
using UnityEngine;

namespace EPPZ.Geometry.Model
{
	public class Vertex
	{
		public Vector2 point;
		public float x => point.x;
		public float y => point.y;

		public Vertex(Vector2 point) { this.point = point; }
	}
}
