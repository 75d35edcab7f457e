/*
 * Builds the shapes the map needs from one water polygon: coast points away from the map edge, an
 * offset deep-water area, an offset port-exclusion area, merged sea polygons, trimmed river paths,
 * and later their meshes. The constructor computes the map size and the derived polygons. Callers
 * then add sea polygons and call OffsetSeaPolygon before running the GenerateMeshes coroutine, so
 * that a sea mesh can exist. Added POI markers decide the water body's name, by majority marker
 * name or type, and are also registered with WaterPOI. Beaches are later split into one-point POIs
 * and handed to land districts.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.math;
using EPPZ.Geometry.AddOns;
using EPPZ.Geometry.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    public class WaterDistrictPolygons
    {
        public EPPZ.Geometry.Model.Polygon Water { get; private set; }
        public WebMercatorMapper posMapper;
        private float width;
        private float height;

        /// <summary>
        /// Markers are kept in insertion order with no duplicate filtering, so a name that repeats
        /// carries more weight when the water name is chosen.
        /// </summary>
        List<OsmPOI> poiMarkers = new List<OsmPOI>();
        public Mesh WaterMesh { get; set; }
        public List<Vector3> WaterCoastPoints { get; private set; }

        public string Name { get; private set; }

        public EPPZ.Geometry.Model.Polygon DeepWater { get; private set; }
        public EPPZ.Geometry.Model.Polygon SeaPolygon { get; private set; }
        public List<OsmPOI> PoiMarkers { get => poiMarkers; }
        public WaterPOI WaterPOI { get; private set; }
        public List<OsmPOI> Beaches { get; private set; }
        public List<River> Rivers { get; private set; }
        /// <summary>
        /// Coast points that lie within 0.5 of the map edge are moved here out of WaterCoastPoints.
        /// </summary>
        public List<Vector3> ReinforcementPoints { get; private set; }
        public EPPZ.Geometry.Model.Polygon PortsPolygon { get; private set; }

        /// <summary>
        /// Zero when deep water was never generated or was dropped for being too small.
        /// </summary>
        public float DeepWaterArea
        {
            get
            {
                if (DeepWater != null)
                {
                    return DeepWater.absArea;
                }
                return 0;
            }
        }

        public Mesh DeepWaterMesh { get; private set; }
        public Mesh SeaMesh { get; private set; }
        public float Width { get => width; }
        public float Height { get => height; }

        /// <summary>
        /// Rivers and SeaPolygon stay null until CreateRivers and AddSeaPolygon are called. Beaches
        /// starts empty.
        /// </summary>
        public WaterDistrictPolygons(EPPZ.Geometry.Model.Polygon allWater, WebMercatorMapper posMapper)
        {
            Water = allWater;
            this.posMapper = posMapper;

            // Width and height must be set before GenerateCoastPoints, because IsPointOnBorder
            // compares against them. The map spans x from 0 to width and z from -height to 0; for
            // example, 40 grid cells of quad size 2.5 give a width of 100.
            width = GameManager.instance.cityGameObject.gridSpanW * Config.instance.devConfig.cityGeometry.quadSize;
            height = GameManager.instance.cityGameObject.gridSpanH * Config.instance.devConfig.cityGeometry.quadSize;

            GenerateCoastPoints();
            GenerateDeepWater();

            GeneratePortsPolygon();
            WaterPOI = new WaterPOI(this);
            Beaches = new List<OsmPOI>();
        }

        /// <summary>
        /// This only collects pieces; the union into one shape happens in OffsetSeaPolygon, so call
        /// that after the last AddSeaPolygon.
        /// </summary>
        public void AddSeaPolygon(EPPZ.Geometry.Model.Polygon seaPolygon)
        {
            if (SeaPolygon == null)
            {
                SeaPolygon = seaPolygon;
            }
            else
            {
                SeaPolygon.AddPolygon(seaPolygon);
            }
        }

        /// <summary>
        /// Mutates the passed rivers in place, trimming their coordinates against Water before the
        /// River objects are built.
        /// </summary>
        public void CreateRivers(List<OsmNamedPolygon> osmRivers)
        {
            osmRivers.ForEach(r =>
            {
                RemoveRiverOutsidePoints(r);
            });

            Rivers = River.CreateRivers(osmRivers, width, height);
        }

        /// <summary>
        /// When both endpoints lie in Water the river is left untouched, even if middle points are
        /// outside. Otherwise the first point is always kept and each later point outside Water is
        /// dropped; for example A(out), B(in), C(out), D(in) becomes A, B, D. Assumes at least one
        /// coordinate.
        /// </summary>
        public void RemoveRiverOutsidePoints(OsmNamedPolygon river)
        {
            if ((Water.ContainsPoint(river.worldCoordinates[0].ToVector2WithoutY()) &&
                Water.ContainsPoint(river.worldCoordinates[river.worldCoordinates.Length - 1].ToVector2WithoutY())))
            {
                return;
            }

            List<Vector3> newCoordinates = new List<Vector3>() { river.worldCoordinates[0] };
            for (int i = 1; i < river.worldCoordinates.Length; i++)
            {
                if (Water.ContainsPoint(river.worldCoordinates[i].ToVector2WithoutY()))
                {
                    newCoordinates.Add(river.worldCoordinates[i]);
                }
            }
            river.worldCoordinates = newCoordinates.ToArray();
        }

        /// <summary>
        /// Drops the sea entirely when offsetting fails or leaves less than minWaterArea, so in
        /// that case no SeaMesh is built.
        /// </summary>
        public void OffsetSeaPolygon()
        {
            if (SeaPolygon != null)
            {
                SeaPolygon = SeaPolygon.UnionPolygon();

                EPPZ.Geometry.Model.Polygon offsetedPolygon = SeaPolygon.OffsetPolygon(
                    Config.instance.devConfig.game.waterConfig.waterGeometry.seaOffset);
                if (offsetedPolygon == null || offsetedPolygon.absArea < Config.instance.devConfig.game.waterConfig.waterGeometry.minWaterArea)
                {
                    SeaPolygon = null;
                }
                else
                {
                    SeaPolygon = offsetedPolygon;
                }
            }
        }

        /// <summary>
        /// Collects the offset outline plus each nested polygon's points in the XZ plane at y 0. If
        /// the offset fails, both lists stay empty.
        /// </summary>
        private void GenerateCoastPoints()
        {
            EPPZ.Geometry.Model.Polygon offsetedPolygon = Water.OffsetPolygon(
                Config.instance.devConfig.game.waterConfig.waterGeometry.coastPointsOffset);

            WaterCoastPoints = offsetedPolygon != null ? offsetedPolygon.points.ToVector3ArrayXZ(0f).ToList() : new List<Vector3>();
            if (offsetedPolygon != null)
                foreach (EPPZ.Geometry.Model.Polygon p in offsetedPolygon.Polygons)
                {
                    WaterCoastPoints.AddRange(p.points.ToVector3ArrayXZ(0f));
                }

            ReinforcementPoints = new List<Vector3>();
            // Walks backwards so RemoveAt does not shift items not yet visited; as a result
            // ReinforcementPoints end up in reverse order.
            for (int i = WaterCoastPoints.Count - 1; i >= 0; i--)
            {
                if (IsPointOnBorder(WaterCoastPoints[i]))
                {
                    ReinforcementPoints.Add(WaterCoastPoints[i]);
                    WaterCoastPoints.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// PortsPolygon stays null when offsetting fails, and IsGoodPointForPort then accepts every
        /// point.
        /// </summary>
        private void GeneratePortsPolygon()
        {
            EPPZ.Geometry.Model.Polygon offsetedPolygon = Water.OffsetPolygon(-0.35f);
            if (offsetedPolygon != null)
            {
                PortsPolygon = offsetedPolygon;
            }
        }

        public bool IsGoodPointForPort(Vector2 point)
        {
            return !(PortsPolygon != null && PortsPolygon.ContainsPoint(point));
        }

        /// <summary>
        /// Projects the point onto each Water edge and keeps the closest projection by squared
        /// distance, which ranks the same as true distance without a square root. Edges with both
        /// ends on the map border are skipped, so ports snap to real coast. If every edge is
        /// skipped, the result is Vector2.zero.
        /// </summary>
        public Vector2 GetPointForPort(Vector2 point)
        {
            Vector2 newPoint = Vector2.zero;
            float newDistance = float.MaxValue;
            foreach (var e in Water.GetAllEdges())
            {
                if ((IsPointOnBorder(e.a.ToVector3WithoutY()) && IsPointOnBorder(e.b.ToVector3WithoutY())))
                {
                    continue;
                }

                Vector2 projectedPoint = EPPZ.Geometry.Geometry.GetPointOnEdge(e, point);
                if (Vector2.SqrMagnitude(point - projectedPoint) < newDistance)
                {
                    newDistance = Vector2.SqrMagnitude(point - projectedPoint);
                    newPoint = projectedPoint;
                }
            }

            return newPoint;
        }

        /// <summary>
        /// True within 0.5 of any map edge. With width and height 100, the points (99.6, z -50) and
        /// (50, z -0.3) are on the border and (50, z -50) is not.
        /// </summary>
        public bool IsPointOnBorder(Vector3 point)
        {
            return (point.x < 0.5f || point.x > width - 0.5f || point.z > -0.5f || point.z < -height + 0.5f);
        }

        /// <summary>
        /// Null when offsetting fails or when the result is smaller than minDeepWaterArea.
        /// </summary>
        private void GenerateDeepWater()
        {
            DeepWater = Water.OffsetPolygon(Config.instance.devConfig.game.waterConfig.waterGeometry.deepWaterOffset);
            if (DeepWater != null && DeepWater.absArea < Config.instance.devConfig.game.waterConfig.waterGeometry.minDeepWaterArea)
            {
                DeepWater = null;
            }
        }

        /// <summary>
        /// Runs as a coroutine. Each mesh step is awaited, then a frame is yielded if more than
        /// about 1/15 second of real time has passed since the last yield, spreading the work over
        /// frames. DeepWaterMesh and SeaMesh stay null when their polygons are null.
        /// </summary>
        public IEnumerator GenerateMeshes()
        {
            float timeLastFrame = Time.realtimeSinceStartup;
            float timeCheck = 0.06666667f;
            UnityEngineAddOns.MeshRespons meshResponsWater = new UnityEngineAddOns.MeshRespons();
            yield return UnityEngineAddOns.MeshXZ(Water, meshResponsWater, "waterPolygon", false);
            WaterMesh = meshResponsWater.mesh;

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
            {
                yield return null;
                timeLastFrame = Time.realtimeSinceStartup;
            }

            UnityEngineAddOns.MeshRespons meshResponsDeepWater = new UnityEngineAddOns.MeshRespons();
            if (DeepWater != null)
            {
                yield return UnityEngineAddOns.MeshXZ(DeepWater, meshResponsDeepWater, string.Empty, false);
                DeepWaterMesh = meshResponsDeepWater.mesh;
            }

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
            {
                yield return null;
                timeLastFrame = Time.realtimeSinceStartup;
            }

            if (SeaPolygon != null)
            {
                yield return UnityEngineAddOns.MeshXZ(SeaPolygon, meshResponsDeepWater, string.Empty, false);
                SeaMesh = meshResponsDeepWater.mesh;
            }

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
            {
                yield return null;
                timeLastFrame = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Uses strict bounds: a point exactly on an edge, or a call with either bound missing,
        /// returns false. For example, (1,1) within (0,0)-(2,2) is true and (0,1) is false.
        /// </summary>
        public bool IsInBounds(Vector2 point, Vector2? botLeft, Vector2? topRight)
        {
            if (botLeft.HasValue && topRight.HasValue)
            {
                if (point.x > botLeft.Value.x)
                {
                    if (point.x < topRight.Value.x)
                    {
                        if (point.y > botLeft.Value.y)
                        {
                            if (point.y < topRight.Value.y)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the centroid only when it lies inside Water, since a concave shape's centroid can
        /// fall outside. Otherwise it takes the first point of the coast-offset outline, or of
        /// Water itself if that offset fails, and then maps the point with posMapper.
        /// </summary>
        public Vector2 GetPointForIdentifier()
        {
            Vector2 p;

            if (Water.ContainsPoint(Water.centroid))
            {
                p = Water.centroid;
            }
            else
            {
                EPPZ.Geometry.Model.Polygon offsetedPolygon = Water.OffsetPolygon(
                    Config.instance.devConfig.game.waterConfig.waterGeometry.coastPointsOffset);
                p = offsetedPolygon != null ? offsetedPolygon.points[0] : Water.points[0];
            }

            return posMapper.ToWorldSpace(p);
        }

        /// <summary>
        /// Keeps the marker in the list used for naming and also registers it with WaterPOI.
        /// </summary>
        public void AddPoiMarker(OsmPOI poi)
        {
            poiMarkers.Add(poi);
            WaterPOI.AddPoiIndex(poi);
        }

        /// <summary>
        /// Call this after all markers are added, and pass the same usedNames list for every water
        /// body so that fallback names get numbered.
        /// </summary>
        public void GetDataFromMarkers(List<string> usedNames)
        {
            Name = GetNameForWater(usedNames);
        }

        /// <summary>
        /// Picks the most frequent non-empty marker name. Among equal counts the name seen first
        /// wins, because GroupBy keeps first-appearance order and OrderByDescending is stable. A
        /// winning name of "sea", or no name at all, falls back to GetNameFromType.
        /// </summary>
        public string GetNameForWater(List<string> usedNames)
        {
            string name = string.Empty;

            var itemsWNames = poiMarkers.GroupBy(s => s.name).Where(g => (g.Key != null && g.Key.Length > 0));
            if (itemsWNames != null && itemsWNames.Count() > 0)
            {
                name = itemsWNames.OrderByDescending(g => g.Count()).First().Key;
            }

            if (name == null || name.Length == 0 || name == "sea")
            {
                name = GetNameFromType(usedNames);
            }

            return name;
        }

        /// <summary>
        /// Applies the same majority rule to marker types, normalizes the result, then numbers it
        /// by prior use. If usedNames already holds "lake" twice, countInList is 2 and the suffix
        /// comes from MathUtils.ToRomanNumber(3). usedNames is mutated and stores the normalized
        /// type rather than the localized text. Names taken from markers never enter it.
        /// </summary>
        public string GetNameFromType(List<string> usedNames)
        {
            string name = string.Empty;
            var itemsWTypes = poiMarkers.GroupBy(s => s.type).Where(g => (g.Key != null && g.Key.Length > 0));
            if (itemsWTypes != null && itemsWTypes.Count() > 0)
            {
                name = itemsWTypes.OrderByDescending(g => g.Count()).First().Key;
            }
            // With no typed markers, the empty name normalizes to "water".
            name = NormalizeWaterType(name);

            string addon = string.Empty;
            int countInList = usedNames.Count(s => s == name);
            usedNames.Add(name);
            if (countInList > 0)
            {
                addon = " " + MathUtils.ToRomanNumber(countInList + 1);
            }

            return LocalizationEditor.LEManager.Get("text.descriptions.waterType_" + name) + addon;
        }

        /// <summary>
        /// Any other value, including null or empty, maps to "water".
        /// </summary>
        public static string NormalizeWaterType(string type)
        {
            switch (type)
            {
                case "lake":
                    return "lake";
                case "riverbank":
                    return "river";
                case "sea":
                    return "sea";
                default:
                    return "water";
            }
        }

        /// <summary>
        /// Each beach coordinate is looked up by plane index in mapIndexes. When the first route in
        /// that cell has a district id that resolves to a district, that coordinate becomes its own
        /// one-point copy of the beach, added to that district. A beach can therefore yield several
        /// POIs or none.
        /// </summary>
        public void AssignBeachesToLandDistricts(Dictionary<int, List<OsmRoute>> mapIndexes,
            CityArea cityArea)
        {
            List<OsmPOI> usedBeaches = new List<OsmPOI>();
            for (int j = Beaches.Count - 1; j >= 0; j--)
            {
                for (int i = 0; i < Beaches[j].worldCoordinates.Length; i++)
                {
                    int index = Math2d.GetPlaneIndex(Beaches[j].worldCoordinates[i]);
                    if (mapIndexes.ContainsKey(index) && mapIndexes[index].Count > 0
                        && mapIndexes[index][0].districtId.HasValue)
                    {
                        District district = cityArea.GetDistrictForId(mapIndexes[index][0].districtId.Value);
                        if (district != null)
                        {
                            OsmPOI newPoi = new OsmPOI()
                            {
                                id = Beaches[j].id,
                                name = Beaches[j].name,
                                type = Beaches[j].type,
                                worldCoordinates = new Vector3[] { Beaches[j].worldCoordinates[i] }
                            };
                            usedBeaches.Add(newPoi);
                            district.AddPoi(newPoi, PoiType.BEACH, false);
                        }
                    }
                }
            }

            // Afterwards Beaches holds only the assigned copies. Clearing first also empties the
            // old list for anyone still holding a reference to it.
            Beaches.Clear();
            Beaches = usedBeaches;
        }
    }
}
