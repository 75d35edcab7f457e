/*
 * Chooses incident locations and roads, preferring a district when one is given and falling back
 * to the whole city area. POIs must keep the configured minimum distance from units, which is read
 * from config once, when the type is first used. When neither area is set, both lookups return
 * null.
 */
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class CityLocationProvider : ILocationProvider
    {
        public static readonly float MIN_DISTANCE = Singleton<Config>.instance.devConfig.incidents.minIncidentDistanceFromUnits;

        public CityArea CityArea;
        public District District;

        public CityLocationProvider(CityArea CityArea, District District = null)
        {
            this.CityArea = CityArea; 
            this.District = District;
        }

        /// <summary>
        /// The district is used only if it lists this POI type among its existing ones. Otherwise
        /// the city area's own lookup is used with the same minimum distance.
        /// </summary>
        public Location GetPOI(PoiType poiType)
        {
            if (District != null && District.existingPois.Contains(poiType) )
            {
                return District.GetPoiOfTypeAwayFromUnitsAndIncydents(poiType, MIN_DISTANCE);
            }
            else if (CityArea != null)
            {
                return CityArea.GetPoiOfTypeAwayFromUnits(poiType, MIN_DISTANCE);
            }
            return null;
        }

        /// <summary>
        /// Unlike GetPOI, any district that is set answers road lookups, whatever POI types it
        /// holds.
        /// </summary>
        public NavConnection GetRoadAtPosition(Vector3 position)
        {
            if (District != null)
            {
                return District.GetRoadAtPosition(position);
            }
            else if (CityArea != null)
            {
                return CityArea.GetClosestRoad(position);
            }
            else
            {
                return null;
            }
        }
    }
}
