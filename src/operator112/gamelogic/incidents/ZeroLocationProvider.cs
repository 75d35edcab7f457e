/*
 * Location provider with no map behind it: each POI request gives a location at the world origin
 * with no district, and road and grid-cell lookups return null.
 */
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class ZeroLocationProvider : ILocationProvider
	{
		public ZeroLocationProvider()
		{

		}

		public Location GetPOI(PoiType poiType)
		{
			var poi = new PoiInfo();
			poi.position = Vector3.zero;
			return new Location(null, poi, poiType);
		}

		public NavConnection GetRoadAtPosition(Vector3 position)
		{
			return null;
		}

		public Location GetLocationBaseOnGridCell(int x, int y, float cellSize)
		{
			return null;
		}
	}
}
