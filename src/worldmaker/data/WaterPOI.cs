/*
 * Answers point-of-interest queries for a water district: ports, coast points, deep water and sea.
 * Ports are a list of PortPOI objects, while the other three types come from the
 * WaterDistrictPolygons geometry. That geometry supplies a coast point list, meshes for random
 * sampling and polygons for closest and in-range searches. AddPorts builds the port list from
 * saved ports plus ports placed along large water outlines. SpawnPorts then draws them, keeps the
 * parent transform for ports added later and picks the start of the GetNextStation cycle. Road
 * queries return nothing, and addresses come from WaterMarkersIndexes built from the same
 * polygons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using Assets.Scripts.General;
using com.drarezo.utilities.templates;
using EPPZ.Geometry.Model;
using LocalizationEditor;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.worldmaker.data
{
    public class WaterPOI : IDistrictPOI
    {
        public const string SEA_NAME = "sea";

        /// <summary>
        /// GetClosestPoiOfType draws this many random mesh points for deep and sea water and keeps
        /// the closest of them, so the result is approximate. A higher value gives a closer point
        /// at the cost of more samples per call.
        /// </summary>
        public static int howManyTimeSearchMax = 50;

        /// <summary>
        /// Null until AddPorts or AddPoi assigns it; every port query and the GetNextStation cycle
        /// read this list.
        /// </summary>
        private List<PortPOI> ports;
        /// <summary>
        /// Cursor into ports for GetNextStation, passed by ref to NextElement and set to a random
        /// start in SpawnPorts.
        /// </summary>
        private int portIndex = 0;
        /// <summary>
        /// Built from the same polygons in the constructor; fed by AddPoiIndex and read by
        /// GetNearestAddress1.
        /// </summary>
        private WaterMarkersIndexes indexes;

        /// <summary>
        /// An empty array rather than null, so GetNavConnections always hands back an array;
        /// AddNavConnections does not fill it.
        /// </summary>
        private NavConnection[] navConnections = new NavConnection[0];

        private WaterDistrictPolygons waterPolygons;

        /// <summary>
        /// Set by SpawnPorts; AddPortObject puts ports created later under this transform.
        /// </summary>
        private Transform portsParent;

        public WaterPOI(WaterDistrictPolygons waterPolygons)
        {
            this.waterPolygons = waterPolygons;
            this.indexes = new WaterMarkersIndexes(waterPolygons);
        }

        /// <summary>
        /// Only ports may be added on water, and the new port goes into the existing list, so
        /// AddPorts or AddPoi must have created it first. The returned OsmPOI describes the port
        /// for callers that keep OSM records. Its id comes from the position; for example, x 12.7
        /// and z 3 give 12.7 - 3000000 = -2999987.3, which the cast truncates to -2999987.
        /// </summary>
        public OsmPOI AddCustomPoi(Vector3 worldPosition, PoiType poiType, District district)
        {
            if (poiType != PoiType.PORT) {
                throw new System.Exception("Can't spawn non-port poi on water");
            }

            // Map coordinates for the x and y fields; worldCoordinates keeps the Unity position
            // unchanged.
            Vector2 osmPosition = GameManager.instance.cityGameObject.posMapper.ToWorldSpace(worldPosition);

            PortPOI port = AddPortObject(worldPosition);
            ports.Add(port);

            OsmPOI fakeOsmPOI = new OsmPOI();
            fakeOsmPOI.type = "port";
            fakeOsmPOI.isBuilding = false;
            fakeOsmPOI.id = (long) (worldPosition.x - 1000000 * worldPosition.z);
            fakeOsmPOI.worldCoordinates = new[] {worldPosition};
            fakeOsmPOI.x = new[] {osmPosition.x};
            fakeOsmPOI.y = new[] {osmPosition.y};

            return fakeOsmPOI;
        }

        public PortPOI AddPortObject(Vector3 worldPosition)
        {
            PortPOI port = new PortPOI(worldPosition);
            // Ports placed this way get the harbor icon and keep their sell button, unlike the
            // ports from SpawnPorts.
            SpawnPort(portsParent, Resources.Load<GameObject>("Models/POIBase"), port, "i_harbor", true);

            return port;
        }

        /// <summary>
        /// A coroutine whose answer is left in result.responseObject. Ports and coast points give
        /// the exact nearest by straight-line distance, while deep and sea water give the best of
        /// howManyTimeSearchMax random mesh samples.
        /// </summary>
        public IEnumerator GetClosestPoiOfType(PoiType type, Vector3 point, CoroutineResponse<Vector3?> result, SearchType searchType = SearchType.BY_ROADS_AND_DISTANCE, List<Incident> incidents = null)
        {
            // This branch sets null and ends the coroutine after its single yield, so the loops
            // below only run when data of the type exists.
            if (!HasPoiOfType(type))
            {
                result.responseObject = null;
                yield return null;
                yield break;
            }

            // Starting at MaxValue makes the first candidate always win. For example, coast points
            // at distances 5, 3 and 8 update the result at 5, then at 3, and ignore 8.
            float distanceMin = float.MaxValue;
            if (type == PoiType.PORT)
            {
                float distancetmp;
                for (int i = 0; i < ports.Count; i++)
                {
                    Vector3 pos = ports[i].GetPoint();
                    distancetmp = Vector3.Distance(pos, point);
                    if (distancetmp < distanceMin)
                    {
                        result.responseObject = pos;
                        distanceMin = distancetmp;
                    }
                }
            }
            else if (type == PoiType.WATER_COAST)
            {
                float distancetmp;
                for (int i = 0; i < waterPolygons.WaterCoastPoints.Count; i++)
                {
                    Vector3 pos = waterPolygons.WaterCoastPoints[i];
                    distancetmp = Vector3.Distance(pos, point);
                    if (distancetmp < distanceMin)
                    {
                        result.responseObject = pos;                        
                        distanceMin = distancetmp;
                    }
                }
            }
            else if (type == PoiType.WATER_DEEP)
            {
                float distancetmp;
                for (int i = 0; i < howManyTimeSearchMax; i++)
                {
                    var pos = waterPolygons.DeepWaterMesh.GetRandomPointOnMesh();
                    distancetmp = Vector3.Distance(pos, point);
                    if (distancetmp < distanceMin)
                    {
                        result.responseObject = pos;
                        distanceMin = distancetmp;
                    }
                }
            }
            else if (type == PoiType.WATER_SEA)
            {
                float distancetmp;
                for (int i = 0; i < howManyTimeSearchMax; i++)
                {
                    var pos = waterPolygons.SeaMesh.GetRandomPointOnMesh();
                    distancetmp = Vector3.Distance(pos, point);
                    if (distancetmp < distanceMin)
                    {
                        result.responseObject = pos;
                        distanceMin = distancetmp;
                    }
                }
            }
            else
            {
                result.responseObject = null;
            }
            // The result is already set here, so a caller that waits on the coroutine reads it
            // after this single step.
            yield return null;
        }

        /// <summary>
        /// Returns a random point of the type, not the nearest one. A port or coast point is picked
        /// from its list, while deep and sea points are sampled on their meshes.
        /// </summary>
        public Vector3? GetPointForPOI(PoiType type)
        {
            if (!HasPoiOfType(type))
            {
                return null;
            }

            if (type == PoiType.PORT)
            {
                return ports.RandomElement().GetPoint();
            }

            if (type == PoiType.WATER_COAST)
            {
                return waterPolygons.WaterCoastPoints.RandomElement();
            }

            if (type == PoiType.WATER_DEEP)
            {
                return waterPolygons.DeepWaterMesh.GetRandomPointOnMesh();
            }

            if (type == PoiType.WATER_SEA)
            {
                return waterPolygons.SeaMesh.GetRandomPointOnMesh();
            }
            return null;
        }

        /// <summary>
        /// Water has no road network, so this logs an error and returns null.
        /// </summary>
        public NavConnection GetClosestRoad(Vector3 point)
        {
            Debug.LogError("Asking WaterPOI for road");
            return null;
        }

        public NavConnection[] GetNavConnections()
        {
            return navConnections;
        }

        /// <summary>
        /// Water has no road network, so the connections are not kept.
        /// </summary>
        public void AddNavConnections(List<NavConnection> navConnections)
        {
        }

        /// <summary>
        /// Only ports are objects on the map; coast, deep and sea spots come from the geometry, so
        /// the map is built anew from the ports on each call.
        /// </summary>
        public NiceDictionary<PoiType, IObjectOnMap[]> TypeToArrayMap
        {
            get
            {
                NiceDictionary<PoiType, IObjectOnMap[]> map = new NiceDictionary<PoiType, IObjectOnMap[]>();
                // With no port list yet, the map is returned without a PORT entry.
                if (ports != null)
                {
                    map[PoiType.PORT] = ports.ToArray();
                }
                return map;
            }
        }

        /// <summary>
        /// Only ports are listed; any other type, or a call before ports exist, gives null rather
        /// than an empty array.
        /// </summary>
        public IObjectOnMap[] GetPoisOfType(PoiType type)
        {
            if (type == PoiType.PORT && ports != null)
            {
                return ports.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Ports are the only stations on water; they are reordered as land stations are, and
        /// GetNextStation keeps cycling from its current index.
        /// </summary>
        public void OrderStationsByDistance()
        {
            // IsNullOrEmpty also covers the case where the list has not been created yet.
            if (ports.IsNullOrEmpty())
            {
                return;
            }

            // ShuffleByDistance works on an IObjectOnMap array, so the ports are copied out and
            // cast back into a new list.
            IObjectOnMap[] stations = ports.ToArray();
            stations.ShuffleByDistance();
            ports = stations.Cast<PortPOI>().ToList();
        }

        /// <summary>
        /// Removes the port nearest to position, not one exactly at it.
        /// </summary>
        public IObjectOnMap DeletePoi(Vector3 position, PoiType poiType, District district)
        {
            if (poiType != PoiType.PORT)
            {
                throw new ArgumentOutOfRangeException(nameof(poiType), "Function DeletePoi can only remove PORT");
            }

            // Squared distance keeps the same ordering as distance without square roots. If
            // several ports tie, FirstOrDefault takes the first one returned.
            PortPOI closestPort = ports.AnyMinBy(p => Vector3.SqrMagnitude(position - p.GetPoint())).FirstOrDefault();
            ports.Remove(closestPort);
            district.RemoveExistingPois(poiType);
            return closestPort;
        }

        /// <summary>
        /// Only ports can be added; ports are spaced when they are placed, so delete changes
        /// nothing here.
        /// </summary>
        public void AddPoi(IObjectOnMap objectOnMap, PoiType poiType, bool delete = true)
        {
            // The as-cast yields null for anything that is not a PortPOI, so a wrong object and a
            // wrong type both end in the log branch.
            PortPOI port = objectOnMap as PortPOI;
            if (poiType != PoiType.PORT || port == null)
            {
                Debug.LogError("Can't add non-port poi to water: " + poiType);
                return;
            }

            // Creating the list here lets AddPoi work before AddPorts. AddPorts later assigns a
            // whole new list to this field.
            if (ports == null)
            {
                ports = new List<PortPOI>();
            }
            ports.Add(port);
        }

        /// <summary>
        /// Water points are sampled from the geometry, so every water type that has data stays as
        /// it is; there is nothing to fill.
        /// </summary>
        public void FillAllPoisForTest()
        {
        }

        /// <summary>
        /// Addresses on water come from the marker indexes, so no lookup trees are built.
        /// </summary>
        public void GenerateBeterPoi()
        {
        }


        /// <summary>
        /// Takes the nearest marker name from the indexes and formats it into a localized text. The
        /// text key is chosen by the direction of the point within the city area.
        /// </summary>
        public string GetNearestAddress1(Vector3 point)
        {
            string minAddress = indexes.GetNearestAddress(point);
            return LEManager.GetFormat("text.descriptions.city_" + GameManager.instance.CityArea.GetDirectionBaseOnPosition(point, true), minAddress);
        }

        /// <summary>
        /// Water has no faster lookup, so this gives the same result as GetNearestAddress1.
        /// </summary>
        public string GetNearestAddress1Fast(Vector3 point)
        {
            return GetNearestAddress1(point);
        }

        /// <summary>
        /// Only ports act as stations. Each call moves portIndex on through the list, so repeated
        /// calls walk through the ports in their current order.
        /// </summary>
        public PoiInfo GetNextStation(PoiType station)
        {
            if (station != PoiType.PORT)
            {
                return PoiInfo.UNKNOWN;
            }

            PoiInfo outpost = new PoiInfo();
            outpost.position = ports.NextElement(ref portIndex).GetPoint();

            return outpost;
        }

        /// <summary>
        /// Gives a random point of the type, the same as GetPoiOfType.
        /// </summary>
        public PoiInfo GetPoiAwayFromUnitsAndIncydents(PoiType type, List<Unit> units, List<Incident> incidents,
            float minDistance)
        {
            return GetPoiOfType(type);
        }

        /// <summary>
        /// Wraps GetPointForPOI. Road and address stay null on water, and UNKNOWN means the type
        /// has no data.
        /// </summary>
        public PoiInfo GetPoiOfType(PoiType type)
        {
            Vector3? poiPosition = GetPointForPOI(type);
            if (poiPosition == null)
            {
                return PoiInfo.UNKNOWN;
            }

            PoiInfo poi = new PoiInfo();
            poi.position = poiPosition.Value;
            poi.road = null;
            poi.address = null;
            return poi;
        }
        
        /// <summary>
        /// Picks a random candidate of the type closer than distance to from, using a strict
        /// comparison. For example, coast points at 30 and 80 with distance 50 allow only the
        /// first. Deep and sea water go through GetPointFromPolygonInRange on the XZ plane. Only
        /// the port branch fills in an address, and no match gives UNKNOWN.
        /// </summary>
        public PoiInfo GetPoiOfTypeWithDistanceFromPosition(PoiType type, Vector3 from, float distance)
        {
            if (HasPoiOfType(type))
            {
                Vector3? result = null;
                switch (type)
                {
                    case PoiType.WATER_DEEP:
                        result = GetPointFromPolygonInRange(waterPolygons.DeepWater, from.ToVector2WithoutY(), distance);
                        break;
                    case PoiType.WATER_SEA:
                        result = GetPointFromPolygonInRange(waterPolygons.SeaPolygon, from.ToVector2WithoutY(), distance);
                        break;
                    case PoiType.WATER_COAST:
                        // Shuffling a copy leaves the shared list in its order and makes the pick
                        // random among the points in range, not always the earliest one.
                        Vector3[] shufflePoints = waterPolygons.WaterCoastPoints.ToArray();
                        ListShuffle.Shuffle(shufflePoints);
                        foreach (Vector3 shufflePoint in shufflePoints)
                        {
                            if (Vector3.Distance(from, shufflePoint) < distance)
                            {
                                result = shufflePoint;
                                break;
                            }
                        }
                        break;
                    case PoiType.PORT:
                        PortPOI[] shufflePorts = ports.ToArray();
                        ListShuffle.Shuffle(shufflePorts);
                        foreach (var port in shufflePorts)
                        {
                            if (Vector3.Distance(from, port.GetPoint()) < distance)
                            {
                                PoiInfo returnPoi = new PoiInfo();
                                returnPoi.position = port.GetPoint();
                                returnPoi.road = null;
                                returnPoi.address = port.GetAddress();
                                return returnPoi;
                            }
                        }
                        break;
                }

                if (result != null)
                {
                    PoiInfo returnPoi = new PoiInfo();
                    returnPoi.position = result.Value;
                    returnPoi.road = null;
                    returnPoi.address = null;
                    return returnPoi;
                }
            }
            return PoiInfo.UNKNOWN;
        }

        /// <summary>
        /// A point inside the polygon is returned as it is. A point outside gets the nearest
        /// polygon vertex, not the nearest point on an edge.
        /// </summary>
        public Vector3? GetClosestFromPolygon(Polygon polygon, Vector2 from)
        {
            if (polygon.ContainsPoint(from))
            {
                return from.ToVector3WithoutY();
            }
            
            Vector2 closest = polygon.GetAllPoints().AnyMinBy(p => Vector2.SqrMagnitude(from - p)).FirstOrDefault();
            return closest.ToVector3WithoutY();
        }

        /// <summary>
        /// From inside the polygon, this makes up to 10 random tries in a circle whose radius
        /// halves after each miss. For example, range 100 tries radii 100, 50, 25 and so on down to
        /// about 0.2, then falls back to from itself. From outside, it returns a random vertex
        /// within range, or null if none is close enough.
        /// </summary>
        public Vector3? GetPointFromPolygonInRange(Polygon polygon, Vector2 from, float range)
        {
            if (polygon.ContainsPoint(from))
            {
                for (int i = 0; i < 10; i++)
                {
                    Vector2 point = from + Random.insideUnitCircle * range;
                    if (polygon.ContainsPoint(point))
                    {
                        return point.ToVector3WithoutY();
                    }

                    range *= 0.5f;
                }
                return from.ToVector3WithoutY();
            }

            Vector2[] points = polygon.GetAllPoints().ToArray();
            ListShuffle.Shuffle(points);
            foreach (Vector2 point in points)
            {
                if (Vector2.Distance(from, point) < range)
                {
                    return point.ToVector3WithoutY();
                }
            }
            return null;
        }

        /// <summary>
        /// Every query checks this first. Deep and sea water count as present when their mesh
        /// exists, and types that are not water or port always give false.
        /// </summary>
        public bool HasPoiOfType(PoiType type)
        {
            switch (type)
            {
                case PoiType.WATER_COAST:
                    return !waterPolygons.WaterCoastPoints.IsNullOrEmpty();
                case PoiType.WATER_DEEP:
                    return waterPolygons.DeepWaterMesh != null;
                case PoiType.WATER_SEA:
                    return waterPolygons.SeaMesh != null;
                case PoiType.PORT:
                    return !ports.IsNullOrEmpty();
                default:
                    return false;
            }
        }


        /// <summary>
        /// Removes the port nearest to worldPosition from the list. The OsmPOI is built from
        /// worldPosition itself with the same id formula as AddCustomPoi, so a port added at a
        /// position and removed at that same position gets the same id.
        /// </summary>
        public IObjectOnMap RemoveCustomPoi(Vector3 worldPosition, PoiType poiType, District district)
        {
            if (poiType != PoiType.PORT)
            {
                throw new ArgumentOutOfRangeException(nameof(poiType), "Function RemoveCustomPoi can only remove PORT");
            }

            PortPOI closestPort = ports.AnyMinBy(p => Vector3.SqrMagnitude((worldPosition - p.GetPoint()))).FirstOrDefault();

            ports.Remove(closestPort);

            Vector2 osmPosition = GameManager.instance.cityGameObject.posMapper.ToWorldSpace(worldPosition);

            OsmPOI fakeOsmPOI = new OsmPOI();
            fakeOsmPOI.type = "port";
            fakeOsmPOI.isBuilding = false;
            fakeOsmPOI.id = (long)(worldPosition.x - 1000000 * worldPosition.z);
            fakeOsmPOI.worldCoordinates = new[] { worldPosition };
            fakeOsmPOI.x = new[] { osmPosition.x };
            fakeOsmPOI.y = new[] { osmPosition.y };

            return fakeOsmPOI;
        }

        /// <summary>
        /// Starts from the saved ports, reading each stored position with y and x swapped into
        /// toUnitySpace. It then walks the outline of every large enough water polygon and places a
        /// port each time distanceBetweenPorts of outline has been covered. New ports are also
        /// written into existingWater.ports, so that list ends up holding both saved and new ports.
        /// </summary>
        public void AddPorts(ExistingWater existingWater, Vector2? botLeft, Vector2? topRight, WebMercatorMapper posMapper)
        {
            // This local list shadows the field until the final assignment.
            List<PortPOI> ports = new List<PortPOI>();
            bool isEmpty = existingWater.ports.IsNullOrEmpty();
            foreach (var port in existingWater.ports)
            {
                ports.Add(new PortPOI(posMapper.toUnitySpace(port.y, port.x, 0)));
            }

            // The counter starts at 0, so the first eligible vertex gets a port. For example, with
            // a spacing of 200 and segments of 120, vertex 1 reaches -120 and gets a port, then
            // the counter resets to 200. Vertex 2 brings it to 80, and vertex 3 brings it to -40
            // and gets the next port.
            float distance = 0;
            List<Polygon> polygons = waterPolygons.Water.GetAllPolygons();
            for (int i = 0; i < polygons.Count; i++)
            {
                // Polygons smaller than minWaterArea get no generated ports.
                if (polygons[i].absArea < Singleton<Config>.instance.devConfig.game.waterConfig.waterGeometry.minWaterArea)
                {
                    continue;
                }

                        for (var j = 1; j < polygons[i].points.Length; j++)
                        {
                    // When saved ports exist, vertices inside the saved bounds are skipped without
                    // taking their segment length off the counter.
                    if (!isEmpty && waterPolygons.IsInBounds(polygons[i].points[j], botLeft, topRight))
                    {
                        continue;
                    }
                            distance -= Vector3.Distance(polygons[i].points[j - 1], polygons[i].points[j]);

                            if (distance <= 0)
                            {
                                Vector3 position = polygons[i].points[j].ToVector3WithoutY();

                                // A vertex on the district border is skipped while the counter
                                // stays at or below 0, so the next vertex is tried instead.
                                if (waterPolygons.IsPointOnBorder(position))
                                {
                                    continue;
                                }

                                ports.Add(new PortPOI(position));
                                existingWater.ports.Add((Vector3) posMapper.ToWorldSpace(position));
                                distance = Singleton<Config>.instance.devConfig.game.waterConfig.distanceBetweenPorts;
                            }
                        }
                       
                    } 

                // If no port was placed, the first vertex of the first polygon is used whatever
                // its area, so the list ends with at least one port.
                if (ports.Count == 0)
                {
                    Debug.LogError("0 ports spawned for water");
                    Vector3 position = polygons[0].points[0].ToVector3WithoutY();
                    ports.Add(new PortPOI(position));
                    existingWater.ports.Add((Vector3) posMapper.ToWorldSpace(position));
                }

            this.ports = ports;
        }

        /// <summary>
        /// Must run after AddPorts. Generated ports get the plain port icon and no sell button. The
        /// cycle start is random within [0, Count).
        /// </summary>
        public void SpawnPorts(Transform parentTransform)
        {
            portsParent = parentTransform;

            var poiPrefab = Resources.Load<GameObject>("Models/POIBase");

            ports.ToList().ForEach(p =>
                {
                    SpawnPort(parentTransform, poiPrefab, p, "i_port");
                }
            );

            var rng = new System.Random();
            portIndex = rng.Next(this.ports.Count);
        }

        /// <summary>
        /// Places the prefab under parent at the port's point and scales it evenly by quadSize
        /// times POI_ICON_SCALE. It then marks the icon as a port and loads its sprite from the
        /// icons folder by iconName. The sell button is removed unless isSellAble is true.
        /// </summary>
        public void SpawnPort(Transform parent, GameObject poiPrefab, IObjectOnMap osmPOI, string iconName, bool isSellAble = false)
        {
            GameObject poi = GameObject.Instantiate(poiPrefab, parent);
            poi.transform.position = osmPOI.GetPoint();
            poi.name = osmPOI.GetName();
            var scale = Singleton<Config>.instance.devConfig.cityGeometry.quadSize * POI.POI_ICON_SCALE;
            poi.transform.localScale = new Vector3(scale, scale, scale);
            var iconComponent = poi.GetComponent<POIObject>();
            iconComponent.SetPoiType(PoiType.PORT, null);
            iconComponent.SetSprite(Resources.Load<Sprite>("Graphics/Icons/POIs/" + iconName));
            if (!isSellAble)
            {
                iconComponent.DestroySellButton();
            }
        }

        /// <summary>
        /// Lists, in the order port, coast, deep, sea, only the types for which HasPoiOfType holds.
        /// </summary>
        public List<PoiType> GetExistingPois()
        {
            List<PoiType> pois = new List<PoiType>();
            CheckAndAddExisitngPois(pois, PoiType.PORT);
            CheckAndAddExisitngPois(pois, PoiType.WATER_COAST);
            CheckAndAddExisitngPois(pois, PoiType.WATER_DEEP);
            CheckAndAddExisitngPois(pois, PoiType.WATER_SEA);
            return pois;
        }

        public void CheckAndAddExisitngPois(List<PoiType> list, PoiType type)
        {
            if (HasPoiOfType(type))
            {
                list.Add(type);
            }
        }

        /// <summary>
        /// Gives exact answers, unlike the sampled GetClosestPoiOfType. Coast points and ports take
        /// the nearest by squared distance. Deep and sea water use the polygons, so a point already
        /// in the water comes back unchanged.
        /// </summary>
        public PoiInfo GetClosestPoiOfTypeByDistance(PoiType type, Vector3 point)
        {
            if (HasPoiOfType(type))
            {
                Vector3? result = null;
                switch (type)
                {
                    case PoiType.WATER_COAST:
                        result = waterPolygons.WaterCoastPoints.AnyMinBy(p => Vector3.SqrMagnitude(point - p)).FirstOrDefault();
                        break;
                    case PoiType.WATER_DEEP:
                        result = GetClosestFromPolygon(waterPolygons.DeepWater, point.ToVector2WithoutY());
                        break;
                    case PoiType.WATER_SEA:
                        result = GetClosestFromPolygon(waterPolygons.SeaPolygon, point.ToVector2WithoutY());
                        break;
                    case PoiType.PORT:
                        result = ports.AnyMinBy(p => Vector3.SqrMagnitude(point - p.GetPoint())).FirstOrDefault().GetPoint();
                        break;
                }

                if (result != null)
                {
                    PoiInfo returnPoi = new PoiInfo();
                    returnPoi.position = result.Value;
                    returnPoi.road = null;
                    returnPoi.address = null;
                    return returnPoi;
                }
            }
            return PoiInfo.UNKNOWN;
        }

        /// <summary>
        /// Takes the coast point with the largest squared distance from point. Road and address are
        /// left null.
        /// </summary>
        public PoiInfo GetFarthestCoastPointByDistance(Vector3 point)
        {
            var result = waterPolygons.WaterCoastPoints.AnyMaxBy(p => Vector3.SqrMagnitude(point - p)).FirstOrDefault();
            PoiInfo returnPoi = new PoiInfo();
            returnPoi.position = result;
            returnPoi.road = null;
            returnPoi.address = null;
            return returnPoi;
        }

        /// <summary>
        /// Adds to the indexes that GetNearestAddress1 searches.
        /// </summary>
        public void AddPoiIndex(OsmPOI poi)
        {
            this.indexes.AddPoiIndex(poi);
        }

        /// <summary>
        /// Gives a random point of the type, the same as GetPoiOfType.
        /// </summary>
        public PoiInfo GetPoiOfTypeAwayFromFlood(PoiType type, FloodGrid flood)
        {
            return GetPoiOfType(type);
        }

        /// <summary>
        /// Reinforcement points, when there are any, take precedence over ports. The nearest one to
        /// target is found by sorting on squared distance.
        /// </summary>
        public Vector3 GetClosestWaterSpawnPoint(Vector3 target)
        {
            if (!waterPolygons.ReinforcementPoints.IsNullOrEmpty())
            {
                return waterPolygons.ReinforcementPoints.OrderBy(p => Vector3.SqrMagnitude(target - p)).First();
            }

            return ports.OrderBy(p => Vector3.SqrMagnitude(target - p.point)).First().point;
        }
    }
}
