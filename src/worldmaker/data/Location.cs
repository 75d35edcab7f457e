/*
 * Describes a place on the map by its district, position, road, address and POI type. The address
 * comes from the district's nearest address or, failing that, the district's name. A Location in a
 * water district can report its distance to the nearest coast. A Location can also be swapped for
 * another POI of the same type that lies away from a flood.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using FullSerializer;
using UnityEngine;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.math;

namespace com.drarezo.worldmaker.data
{
    public class Location
    {
        /// <summary>
        /// PoiType values, as ints, whose own POI address is kept; for other types the address is
        /// looked up from the position.
        /// </summary>
        public static readonly List<int> SHOW_NAME_FOR_POIS = new List<int> { 3, 2, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 16, 17, 22, 18, 19, 20 };

        public PoiType poiType;
        public District district;
        public Vector3 position;
        public NavConnection road;
        public string address;
        public bool unknown;

        /// <summary>
        /// fsIgnore keeps these links out of FullSerializer output.
        /// </summary>
        [XmlAttribute]
        [fsIgnore]
        public Location cityDataFuncLibraryNearLocation;
        [XmlAttribute]
        [fsIgnore]
        public Location cityDataFuncLibraryNearLocationSecondWay;

        public Location(District district, PoiInfo poi, PoiType poiType)
        {
            this.district = district;
            position = poi.position;
            road = poi.road;
            // When the address is replaced, the looked-up value is written to poi.address before
            // being copied.
            if (!SHOW_NAME_FOR_POIS.Contains((int)poiType) || string.IsNullOrEmpty(poi.address)) poi.address = GetAddress(position);
            address = poi.address;
            unknown = poi.unknown;
            this.poiType = poiType;
        }

        /// <summary>
        /// poiType stays at its default value and unknown stays false.
        /// </summary>
        public Location(District district, Vector3 position, NavConnection road = null)
        {
            this.district = district;
            this.position = position;
            this.road = road;
            address = GetAddress(position);
        }

        public bool IsOnWater => district != null && (district is WaterDistrict);

        /// <summary>
        /// Returns null for land locations and whenever an exception is thrown. Otherwise it takes
        /// the world-space distance to the nearest water-coast POI, truncates it to an int and
        /// passes it to MathUtils.RoundToBiggestNumber.
        /// </summary>
        public int? CoastDistanceMeters()
        {
            try
            {
                if (IsOnWater)
                {
                    var closestCoastPoi = district.GetClosestPoiOfTypeByDistance(PoiType.WATER_COAST, position);
                    var distance = Vector3.Distance(GameManager.instance.cityGameObject.posMapper.ToWorldSpace(closestCoastPoi.position), GameManager.instance.cityGameObject.posMapper.ToWorldSpace(position));
                    return MathUtils.RoundToBiggestNumber((int)distance);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Returns empty without a district; the district's object name stands in when no nearest
        /// address is found.
        /// </summary>
        private string GetAddress(Vector3 position)
        {
            if (district == null)
                return string.Empty;

            string tmpAddress = district.GetNearestAddress(position);
            if (string.IsNullOrEmpty(tmpAddress))
                tmpAddress = district.name;

            return tmpAddress;
        }

        public Location GetNewLocationAwayFromFlood(FloodGrid floodGrid)
        {
            // If the looked-up POI is flagged unknown, this location is returned unchanged.
            var tmpLocation = new Location(district, district.POI.GetPoiOfTypeAwayFromFlood(poiType, floodGrid), poiType);
            if (tmpLocation.unknown)
            {
                return this;
            }
            else
            {
                return tmpLocation;
            }

        }
        public override string ToString()
        {
            return string.Format("Address {0} Position {1} District {2}", address, position, district);
        }
    }
}
