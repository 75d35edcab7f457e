/*
 * Sorts a district's map objects into per-type arrays in the inherited TypeToArrayMap and serves
 * them to callers. Init fills the building, bridge, construction and amenity entries, and when
 * enabled it also files some roads as buildings. AddNavConnections separately adds the ROAD entry,
 * which RoadCount and GetNavConnections read. SpawnPois places marker objects and picks a random
 * start index for each emergency station type. GetNextStation then hands out station positions
 * from those indices, so it relies on SpawnPois having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    public class AreaPOI : POI, IDistrictPOI
    {
        public const string POLICE = "police";
        public const string FIRE = "fire_station";
        public const string MEDIC = "hospital";
        public const string SCHOOL = "school";

        /// <summary>
        /// Current positions in the police, fire and hospital arrays; SpawnPois seeds them and
        /// GetNextStation passes them by reference to NextElement.
        /// </summary>
        private int policeIndex, fireIndex, medicIndex;

        public AreaPOI(CityData data, float quadSize) : base(data, quadSize)
        {}

        public int RoadCount
        {
            // Reads the ROAD entry, which only AddNavConnections creates.
            get { return TypeToArrayMap[PoiType.ROAD].Length; }
        }

        public override void Init(long districtID)
        {
            // A district must have at least one road; an empty or null highway list stops
            // initialisation here.
            if (data.highways.IsNullOrEmpty()) throw new Exception("District without roads");
            var factor = (float) data.buildings.Length / data.highways.Length;

            if (!data.buildings.IsNullOrEmpty())
            {
                // Buildings at or above TALL_BUILDING_HEIGHT_M go to TALL_BUILDING. Lower ones go
                // to BUILDING only if they have no amenity, so a low building with an amenity
                // lands in neither list.
                TypeToArrayMap.Add(PoiType.TALL_BUILDING, data.buildings.Where(b => b.height >= TALL_BUILDING_HEIGHT_M).ToArray());
                TypeToArrayMap.Add(PoiType.BUILDING, data.buildings.Where(b => b.height < TALL_BUILDING_HEIGHT_M && string.IsNullOrEmpty(b.amenity)).ToArray());
            }

            var pandemicConfig = Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.game.pandemicConfig;
            // Runs only when the config flag is set and this district's ID is in the configured
            // list.
            if (pandemicConfig.createFakeBuilding && pandemicConfig.listIdDistrictToCreateFakeBuilding.Contains(districtID))
            {
                int RATIO = pandemicConfig.howMuchRoadChangeToBuilding;
                Debug.Log("adding fake building");
                var emptyLand = new List<IObjectOnMap>();

                // BUILDING exists only if the district had buildings; otherwise the list starts
                // empty.
                if (TypeToArrayMap.ContainsKey(PoiType.BUILDING))
                {
                    emptyLand = TypeToArrayMap[PoiType.BUILDING].ToList();                    
                }

                int whichRoad = 0;
                foreach (var aRoad in data.highways)
                {
                    // The counter is raised before the test, so with RATIO 3 the 3rd, 6th, 9th…
                    // roads qualify. Bridges still advance the count but are never added. RATIO
                    // must be non-zero, because the modulo throws on zero.
                    whichRoad++;

                    if (aRoad.bridgeId <= 0 && whichRoad%RATIO==0)
                    {
                        emptyLand.Add(aRoad);
                    }
                }

                TypeToArrayMap[PoiType.BUILDING] = emptyLand.ToArray();
            }
            // BRIDGE is always added, possibly as an empty array, which keeps the debug spawn
            // lookup valid.
            TypeToArrayMap.Add(PoiType.BRIDGE, data.highways.Where(w => w.bridgeId > 0).ToArray());

            // CONSTRUCTION is present only when the data has construction areas, so readers of
            // that type must check for it first.
            if (!data.constructionAreas.IsNullOrEmpty()) TypeToArrayMap.Add(PoiType.CONSTRUCTION, data.constructionAreas);
            ProcessPois(data, quadSize);
        }

        public override void SpawnPois(Transform parent)
        {
            // All markers are parented under one "pois" object, which is attached to the given
            // parent.
            parentObject= new GameObject {name = "pois"};
            var poiPrefab = Resources.Load<GameObject>("Models/POIBase");
            parentObject.transform.parent = parent;
            var parentTransform = parentObject.transform;

            // Station markers are always spawned. Their entries come from ProcessPois during Init,
            // so Init must run first.
            TypeToArrayMap[PoiType.FIRE_STATION].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_firestation"));
            TypeToArrayMap[PoiType.POLICE_STATION].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_station"));
            TypeToArrayMap[PoiType.HOSPITAL].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_hospital"));
            
            var cityGeometry = Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.cityGeometry;
            // Non-station markers appear only in debug spawn mode; buildings need a second flag as
            // well.
            if (cityGeometry.debugSpawn)
            {
                TypeToArrayMap[PoiType.BANK].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_bank"));
                TypeToArrayMap[PoiType.COASTLINE].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_coast"));
                TypeToArrayMap[PoiType.RAIL_CROSSING].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_rail"));

                TypeToArrayMap[PoiType.PARK].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_park"));
                TypeToArrayMap[PoiType.RESTAURANT].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_restaurant"));
                TypeToArrayMap[PoiType.SCHOOL].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_school"));
                TypeToArrayMap[PoiType.BRIDGE].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_bridge"));
                TypeToArrayMap[PoiType.AIRPORT].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_airport"));

                if (cityGeometry.debugSpawnBuilding)
                {
                    TypeToArrayMap[PoiType.BUILDING].ToList().ForEach(p => SpawnPoi(parentTransform, poiPrefab, p, "i_building"));
                }
            }

            // Random.Next(n) returns a value from 0 to n-1, and 0 when n is 0, so an empty station
            // list still gets index 0.
            var r = new System.Random();
            policeIndex = r.Next(TypeToArrayMap[PoiType.POLICE_STATION].Length);
            fireIndex = r.Next(TypeToArrayMap[PoiType.FIRE_STATION].Length);
            medicIndex = r.Next(TypeToArrayMap[PoiType.HOSPITAL].Length);
        }

        public void AddNavConnections(List<NavConnection> navConnections)
        {
            // Two passes use the same filter: the first counts, the second copies. This keeps only
            // two-way connections whose ends are both on road, and gives an array of exact size.
            var count = 0;
            for (var i = 0; i < navConnections.Count; i++)
            {
                if (Navigation.IsOneWay(navConnections[i]) || navConnections[i].from.offroad || navConnections[i].to.offroad) continue;
                count++;
            }

            var navConnections2 = new NavConnection[count];
            count = 0;

            for (var i = 0; i < navConnections.Count; i++)
            {
                if (Navigation.IsOneWay(navConnections[i]) || navConnections[i].from.offroad || navConnections[i].to.offroad) continue;

                navConnections2[count] = navConnections[i];
                count++;
            }

            // Stored as ROAD for RoadCount and GetNavConnections.
            TypeToArrayMap.Add(PoiType.ROAD, navConnections2);
        }

        private void ProcessPois(CityData cityData, float quadSize)
        {
            ProcessPoi(cityData, PoiType.BANK, "bank");
            ProcessPoi(cityData, PoiType.COASTLINE, "coastline");
            ProcessPoi(cityData, PoiType.RAIL_CROSSING, "rail_crossing");
            ProcessPoi(cityData, PoiType.PARK, "park");
            // Four amenity tags all go into the RESTAURANT category.
            ProcessPoi(cityData, PoiType.RESTAURANT, new[] {"restaurant", "bar", "pub", "cafe"});
            ProcessPoi(cityData, PoiType.SCHOOL, new[] {SCHOOL});
            ProcessPoi(cityData, PoiType.AIRPORT, "airport");

            ProcessPoi(cityData, PoiType.FIRE_STATION, FIRE);
            ProcessPoi(cityData, PoiType.HOSPITAL, MEDIC);
            ProcessPoi(cityData, PoiType.POLICE_STATION, POLICE);
        }

        public NavConnection[] GetNavConnections()
        {
            // The cast succeeds because AddNavConnections stores only NavConnection values under
            // ROAD.
            return TypeToArrayMap[PoiType.ROAD].Cast<NavConnection>().ToArray();
        }

        public IObjectOnMap[] GetUnitsStations()
        {
            // The result lists police first, then hospitals, then fire stations.
            return TypeToArrayMap[PoiType.POLICE_STATION].Concat(TypeToArrayMap[PoiType.HOSPITAL]).Concat(TypeToArrayMap[PoiType.FIRE_STATION]).ToArray();
        }

        public void OrderStationsByDistance()
        {
            TypeToArrayMap[PoiType.POLICE_STATION].ShuffleByDistance();
            TypeToArrayMap[PoiType.HOSPITAL].ShuffleByDistance();
            TypeToArrayMap[PoiType.FIRE_STATION].ShuffleByDistance();
        }

        public PoiInfo GetNextStation(PoiType station)
        {
            // Returns UNKNOWN when the district has no station of the requested type.
            if (!HasPoiOfType(station)) return PoiInfo.UNKNOWN;

            IObjectOnMap p;

            switch (station)
            {
                case PoiType.POLICE_STATION:
                    // Each station type has its own index, so police, fire and hospital requests
                    // do not affect each other's sequence.
                    p = TypeToArrayMap[PoiType.POLICE_STATION].NextElement(ref policeIndex);
                    break;
                case PoiType.HOSPITAL:
                    p = TypeToArrayMap[PoiType.HOSPITAL].NextElement(ref medicIndex);
                    break;
                case PoiType.FIRE_STATION:
                    p = TypeToArrayMap[PoiType.FIRE_STATION].NextElement(ref fireIndex);
                    break;
                default:
                    // Any type other than the three station types logs an error and returns
                    // UNKNOWN.
                    Debug.LogError("Requested incorrect unit stations: " + station);
                    return PoiInfo.UNKNOWN;
            }

            var info = new PoiInfo {position = p.GetPoint()};
            return info;
        }

        /// <summary>
        /// Every type except hospital and fire station, including non-station types, maps to the
        /// police name.
        /// </summary>
        public static string PoiTypeToName(PoiType type)
        {
            switch (type)
            {
                case PoiType.HOSPITAL:
                    return MEDIC;
                case PoiType.FIRE_STATION:
                    return FIRE;
                default:
                    return POLICE;
            }
        }

        /// <summary>
        /// Same fallback: types other than hospital and fire station get the police icon.
        /// </summary>
        public static string PoiTypeToStationIcon(PoiType type)
        {
            switch (type)
            {
                case PoiType.HOSPITAL:
                    return "medic_bg_mobile";
                case PoiType.FIRE_STATION:
                    return "fire_bg_mobile";
                default:
                    return "police_bg_mobile";
            }
        }

        /// <summary>
        /// Same fallback to the police entry for all other types.
        /// </summary>
        public static string PoiTypeToStationBackground(PoiType type)
        {
            switch (type)
            {
                case PoiType.HOSPITAL:
                    return "medic_deploy";
                case PoiType.FIRE_STATION:
                    return "fire_deploy";
                default:
                    return "police_deploy";
            }
        }
    }
}
