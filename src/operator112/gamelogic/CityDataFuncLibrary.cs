/*
 * Location helpers for incident scripts. Near and NearAtPoi pick a spot close to a given Location:
 * Near uses a road node found in the first A* graph within configured distance bounds, and
 * NearAtPoi uses a point of interest of a named type. Both link the result and its source to each
 * other through two fields. AtPos wraps a raw position in a Location for its district.
 * FakeCityDataFuncLibrary makes Near return its input unchanged, and CommonScriptFunctions
 * truncates script floats to ints.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PathPoint = System.Tuple<UnityEngine.AnimationCurve, System.Collections.Generic.List<UnityEngine.Vector3>>;
using Connection = System.Tuple<string, com.drarezo.worldmaker.data.Location, bool>;
using Road = System.Tuple<com.drarezo.worldmaker.data.Location, com.drarezo.worldmaker.data.Location>;
using System;
using com.drarezo.worldmaker.data;
using Pathfinding;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.gamelogic
{
	public class CityDataFuncLibrary
	{
		public static Location NearStatic(Location pos) {
			Debug.Log("12CityDataFuncLibraryNear");
			return NearByRoadVersion2(pos);
		}

		[ScriptCallable]
		public virtual Location Near(Location pos) {
			Location near = NearByRoadVersion2(pos);
			// The link runs both ways: the result points back to pos, and pos points forward to
			// the result through the "SecondWay" field.
			near.cityDataFuncLibraryNearLocation = pos;
			pos.cityDataFuncLibraryNearLocationSecondWay = near;
			return near; 
		}

		[ScriptCallable]
		public virtual Location NearAtPoi(Location pos, string poi, float range)
		{
			// The name is upper-cased before parsing, so "building" matches PoiType.BUILDING. A
			// name with no matching enum member makes Enum.Parse throw ArgumentException.
			PoiType poiType = (PoiType)Enum.Parse(typeof(PoiType), poi.ToUpper());
			Location poiPos = NearPosAtPoi(pos.position, poiType, range);
			// Both links are set only when a POI was found; otherwise null is returned and pos is
			// left untouched.
			if(poiPos != null)
            {
				poiPos.cityDataFuncLibraryNearLocation = pos;
				pos.cityDataFuncLibraryNearLocationSecondWay = poiPos;
			}

			return poiPos;
		}

		public Location NearPosAtPoi(Vector3 pos, PoiType poiType, float range)
		{			
			// Tries a POI within range first. If there is none, it falls back to the closest POI
			// of that type at any distance, so the result can lie beyond range and may still be
			// null.
			Location res = GameManager.instance.CityArea.GetPoiOfTypeWithDistanceFromPosition(poiType, pos, range);
			if(res == null)
            {
				res = GameManager.instance.CityArea.GetClosestPoiOfTypeByDistance(poiType, pos);
			}

			return res;
		}

		[ScriptCallable]
		public Location AtPos(Vector3 pos)
			{
			// The district is found from pos.ToVector2WithoutY(), while the Location keeps the
			// full 3D position.
			return new Location(GameManager.instance.CityArea.GetDistrictForPoint(pos.ToVector2WithoutY()), pos, null);
		}

		Location NearInPerimeter(Location pos) {
			// Zeroing y leaves a horizontal offset of length at most 1, which can be close to
			// zero.
			Vector3 e = UnityEngine.Random.onUnitSphere;
			e.y = 0;
			Location near = new Location(pos.district, pos.position + e, null);
			return near;
		}

        static Location NearByRoadVersion2(Location pos)
        {
			// The cast assumes graph 0 is a RoadGraph. The search uses the configured square size
			// and the min/max distance bounds.
			RoadGraph graph = (RoadGraph)AstarPath.active.graphs[0];
			var testNode = graph.GetNerestRoadBetweanDistance(pos.position, Config.instance.devConfig.incidents.nearByRoadVersion2SquareToSearchRoad, 
				Config.instance.devConfig.incidents.nearByRoadVersion2Min, Config.instance.devConfig.incidents.nearByRoadVersion2Max);
			// If no node is found, the Location is placed at pos itself and an error is logged.
			Vector3 randomPoint = pos.position;
			if (testNode != null)
			{
				randomPoint = (Vector3)testNode.position;
			}
			else
			{
				Debug.LogError("fail find near NearByRoadVersion2");
			}
			// The returned Location keeps pos.road, not a road taken from the found node.
			NavConnection navConnection = pos.road;

			Location loc = new Location(pos.district, randomPoint, null);
			loc.road = navConnection;
			return loc;
        }

		Location NearByRoad(Location pos) {
			NavConnection realRoad = pos.road;
			List<NavConnection> egress = realRoad.to.egress;
			List<NavConnection> ingress = realRoad.from.ingress;
			NavConnection realRoad1 = realRoad;
			// Chooses one of the roads leaving realRoad.to or entering realRoad.from. With 2
			// egress and 3 ingress, index 0–1 takes egress[i] and its far end, and index 2–4 takes
			// ingress[index-2] and its start end.
			int newRoadIndex = (int)(UnityEngine.Random.value * (egress.Count + ingress.Count));
			Vector3 randomPoint = pos.position;
			if (newRoadIndex >= egress.Count) {
				realRoad1 = ingress[newRoadIndex - egress.Count];
				randomPoint = realRoad1.from.position;
			} else {
				realRoad1 = egress[newRoadIndex];
				randomPoint = realRoad1.to.position;
			}

			Location loc = new Location(pos.district, randomPoint, null);
			loc.road = realRoad1;
			return loc;
		}


		public string Log(string text)
		{
			// Returns the text unchanged, so the call can sit inside a larger expression.
			Debug.Log(String.Format("--- {0}", text));
			return text;
		}
	}

    public class FakeCityDataFuncLibrary: CityDataFuncLibrary
    {
		[ScriptCallable]
		public override Location Near(Location pos)
		{
			return pos;
		}
	}
	public class CommonScriptFunctions
	{

		public static int RoundWithWarning(float points, string name)
		{
			// For 3.25 the fraction is 0.25, which is above 0.01, so a warning is logged and 3 is
			// returned. For -2.7 the cast gives -2, the fraction is -0.7, and no warning is
			// logged.
			float fractional = points - (int)points;

			if (fractional > 0.01f)
			{
				Debug.LogWarningFormat("Fractional amount of {1} dropped {0:0.000}", fractional, name);
			}

			return (int)points;
		}
	}
}
