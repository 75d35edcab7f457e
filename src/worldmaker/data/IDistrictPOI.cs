/*
 * A district's points of interest. Lookups by type return PoiInfo and can pick the first match,
 * one within a distance, the closest, or one away from units, incidents or a flood. The interface
 * also finds nearest addresses and roads. The type-to-objects map can be edited with add, delete
 * and custom-POI calls. Stations can be ordered by distance and stepped through with
 * GetNextStation.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.units;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.utilities.templates;
using Assets.Scripts.General;
using UnityEngine;

namespace com.drarezo.worldmaker.data {
	public interface IDistrictPOI {
		void FillAllPoisForTest();

		bool HasPoiOfType(PoiType type);

		string GetNearestAddress1Fast(Vector3 point);

		string GetNearestAddress1(Vector3 point);

		PoiInfo GetPoiOfType(PoiType type);

		PoiInfo GetPoiOfTypeWithDistanceFromPosition(PoiType type, Vector3 from, float distance);

		PoiInfo GetPoiAwayFromUnitsAndIncydents(PoiType type, System.Collections.Generic.List<Unit> units, System.Collections.Generic.List<Incident> incidents, float minDistance);
		
		IObjectOnMap[] GetPoisOfType(PoiType type);

		PoiInfo GetNextStation(PoiType station);

		void OrderStationsByDistance();

		IObjectOnMap DeletePoi(Vector3 position, PoiType poiType, District district);

		/// <summary>
		/// The delete flag defaults to true.
		/// </summary>
		void AddPoi(IObjectOnMap objectOnMap, PoiType poiType, bool delete = true);

		NiceDictionary<PoiType, IObjectOnMap[]> TypeToArrayMap { get; }
		
		/// <summary>
		/// Coroutine lookup whose nullable position arrives through the result holder. The search
		/// type defaults to roads plus distance, and the incident list defaults to null.
		/// </summary>
		IEnumerator GetClosestPoiOfType(PoiType type, Vector3 point,
		                                       CoroutineResponse<Vector3?> result,
		                                       SearchType searchType = SearchType.BY_ROADS_AND_DISTANCE, System.Collections.Generic.List<Incident> incidents = null);

		NavConnection GetClosestRoad(Vector3 point);

		NavConnection[] GetNavConnections();

		void AddNavConnections(System.Collections.Generic.List<NavConnection> navConnections);

		OsmPOI AddCustomPoi(Vector3 worldPosition, PoiType poiType, District district);

		IObjectOnMap RemoveCustomPoi(Vector3 worldPosition, PoiType poiType, District district);

		void GenerateBeterPoi();
		PoiInfo GetClosestPoiOfTypeByDistance(PoiType type, Vector3 point);
		PoiInfo GetPoiOfTypeAwayFromFlood(PoiType type, FloodGrid flood);
	}
}
