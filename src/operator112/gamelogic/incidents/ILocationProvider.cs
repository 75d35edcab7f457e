/*
 * Looks up a location for a POI type, and the road connection at a world position.
 */
using UnityEngine;
using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.gamelogic.incidents {
    public interface ILocationProvider {
        Location GetPOI(PoiType poiType);
		NavConnection GetRoadAtPosition(Vector3 position);
    }
}
