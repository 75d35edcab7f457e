/*
 * Search scope; BY_ROADS_AND_DISTANCE is zero and is the default in GetClosestPoiOfType.
 */
namespace com.drarezo.worldmaker.data {
	public enum SearchType {
		BY_ROADS_AND_DISTANCE,
		ONLY_BY_ROADS,
		ONLY_BY_DISTANCE,
	}
}
