/*
 * Collects the city's spawn-related points of interest and places markers for them. Init fills the
 * per-type arrays in TypeToArrayMap through ProcessPoi for fire stations, hospitals, police
 * stations and border roads. SpawnPois must run after Init: it creates a "spawnpoints" object
 * under the given parent and passes the POIBase prefab and a type-specific icon name to SpawnPoi
 * for each point. Border roads get markers only when debugSpawn is on.
 */
using System;
using System.Linq;
using UnityEngine;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.util;

namespace com.drarezo.worldmaker.data
{
    public class SpawnPoints : POI
    {
        Transform parentTransform;
        int portIndex;

        public SpawnPoints(CityData data, float quadSize) : base(data, quadSize)
        {
        }

        public override void Init(long DistrictID)
        {
            base.ProcessPoi(base.data, PoiType.FIRE_STATION, "fire_station");
            base.ProcessPoi(base.data, PoiType.HOSPITAL, "hospital");
            base.ProcessPoi(base.data, PoiType.POLICE_STATION, "police");
            base.ProcessPoi(base.data, PoiType.BORDER_ROAD, "border_road");
        }

        public override void SpawnPois(Transform parent)
        {
            parentObject = new GameObject()
            {
                name = "spawnpoints"
            };

            GameObject poiPrefab = Resources.Load<GameObject>("Models/POIBase");
            parentObject.transform.parent = parent;
            parentTransform = parentObject.transform;

            TypeToArrayMap[PoiType.FIRE_STATION].ToList().ForEach(p =>
                SpawnPoi(parentTransform, poiPrefab, p, "i_firestation"));
            TypeToArrayMap[PoiType.POLICE_STATION].ToList().ForEach(p =>
                SpawnPoi(parentTransform, poiPrefab, p, "i_station"));
            TypeToArrayMap[PoiType.HOSPITAL].ToList().ForEach(p =>
                SpawnPoi(parentTransform, poiPrefab, p, "i_hospital"));
            if (Singleton<Config>.instance.devConfig.cityGeometry.debugSpawn)
            {
                TypeToArrayMap[PoiType.BORDER_ROAD].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_poi"));
            }
        }

        /// <summary>
        /// Checks the array of every type, so a POI of any of the four types counts.
        /// </summary>
        public bool ContainsPoi(OsmPOI poi)
        {
            foreach (IObjectOnMap[] pois in TypeToArrayMap.Values)
            {
                if (pois.Contains<IObjectOnMap>(poi))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
