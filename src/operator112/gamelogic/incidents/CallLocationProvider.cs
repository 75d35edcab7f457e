/*
 * Supplies locations for calls from the city area: POIs are picked at least a configured distance
 * away from units, and the road for a position is the city's closest road to it.
 */
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class CallLocationProvider : ILocationProvider
	{
        /// <summary>
        /// Read from config once, when the type is first initialised, so later config changes do
        /// not affect it.
        /// </summary>
        public static readonly float MIN_DISTANCE = Singleton<Config>.instance.devConfig.incidents.minCallDistanceFromUnits;

        CityArea cityArea;

        public CallLocationProvider(CityArea cityArea)
        {
            this.cityArea = cityArea;
        }

        public Location GetPOI(PoiType poiType)
        {
            return cityArea.GetPoiOfTypeAwayFromUnits(poiType, MIN_DISTANCE);
        }

        public NavConnection GetRoadAtPosition(Vector3 position)
        {
            return cityArea.GetClosestRoad(position);
        }
    }
}
