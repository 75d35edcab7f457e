using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using Assets.Scripts.General;
using com.drarezo.operator112.util;

namespace com.drarezo.worldmaker.data {
	/// <summary>
	/// A node representing an individual point in the Nav graph; This node represents the end/start of a road.
	/// </summary>
	public class CityPointNode : PointNode {
		public NavNode navNode;
		private static List<CityPointNode> AllCityPointNode = new List<CityPointNode>();

		public CityPointNode(AstarPath astar) : base(astar) {}
        
		/// <summary>
		/// Breaks the links both ways: interior nodes of each outgoing connection are cleaned
		/// first, then the connection's ends are dropped, so no static reference keeps the old
		/// graph alive. Leaves navNode null, so a second call would throw.
		/// </summary>
		protected override void CleanStaticLocal() {
			base.CleanStaticLocal();
			foreach(NavConnection connection in navNode.egress)
			{			
				foreach(CityPointNode cityPointNode in connection.interiorNodes)
				{
					cityPointNode.CleanStaticLocal();
				}				
				connection.from = null;
				connection.to= null;
				connection.interiorNodes.Clear();
			}
            navNode.egress.Clear();
			navNode.ingress.Clear();
			navNode = null;
		}
	}
}
