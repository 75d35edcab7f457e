// Stand-in for eppz! Geometry's Source.Polygon component: holds the model polygon that a Source.Mesh on the same object meshes.
using UnityEngine;

namespace EPPZ.Geometry.Source
{
	public class Polygon : MonoBehaviour
	{
		public Model.Polygon polygon;

		public void Init(Model.Polygon polygon) => this.polygon = polygon;
	}
}
