/*
 * Turns raw water tile data into water district polygons. GeneratePolygons reads all water into
 * one polygon, unions and simplifies it, and uses SplitPolygon to separate it into bodies of water
 * in waterPolygons. CreateWaterDistrictPolygons then wraps each body and attaches the sea
 * polygons, and afterwards POI markers, beaches and rivers are assigned. These later steps read
 * waterDistrictPolygons and the beach and river lists filled by the reader, so they run in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.math;
using com.drarezo.worldmaker.builder;
using EPPZ.Geometry.Model;
using UnityEngine;
using EPPZ.Geometry;

namespace com.drarezo.worldmaker.data
{
    public class WaterArea
    {
        List<Polygon> waterPolygons;
        List<Polygon> seaPolygons;
        List<OsmPOI> beaches;
        List<OsmNamedPolygon> rivers;

        WebMercatorMapper posMapper;

        public List<WaterDistrictPolygons> waterDistrictPolygons;

        /// <summary>
        /// Union of all district water, built on first request and cached by GetTotalPolygon.
        /// </summary>
        private Polygon totalPolygon;

        public WaterArea(List<WaterData> waterDataList, WebMercatorMapper posMapper, bool hadWaterPreviously)
        {
            this.posMapper = posMapper;
            this.seaPolygons = new List<Polygon>();
            GeneratePolygons(waterDataList, hadWaterPreviously);
        }

        /// <summary>
        /// False when GeneratePolygons stopped before creating districts, or when every body failed
        /// to become a district.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !waterDistrictPolygons.IsNullOrEmpty();
            }
        }

        public float TotalAreaOfWater
        {
            get
            {
                return waterDistrictPolygons.Sum(w => w.Water.absArea);
            }
        }

        public float TotalAreaOfDeepWater
        {
            get
            {
                return waterDistrictPolygons.Sum(w => w.DeepWaterArea);
            }
        }

        public void GeneratePolygons(List<WaterData> waterDataList, bool hadWaterPreviously)
        {
            WaterGeometry waterGeometry = Config.instance.devConfig.game.waterConfig.waterGeometry;
            var reader = new WaterDataReader();
            // The reader also fills beaches, seaPolygons and rivers. A null polygon means no tile
            // held water, and the method then stops before any district exists.
            var polygon = reader.ReadWaterData(waterDataList, posMapper, out beaches, out seaPolygons, out rivers);
            if (polygon != null)
            {
                // Unions the polygon, passing each ring's points through SimplifyCurvePoints with
                // the configured tolerance.
                polygon = polygon.UnionPolygon(v => Math2d.SimplifyCurvePoints(v.ToList(), waterGeometry.polygonSimplification).ToArray());
            }
            else
            {
                return;
            }
            SplitPolygon(polygon, waterGeometry.minWaterArea);

            // No body reached minWaterArea. If this map had water before, it retries with
            // dontSimplify. That flag only changes the result for polygons over 20000 points,
            // where the first pass shrank the outline and raised the small-ring threshold.
            if (waterPolygons.IsNullOrEmpty())
            {
                if (hadWaterPreviously)
                {
                    SplitPolygon(polygon, waterGeometry.minWaterArea, true);
                }

                if (waterPolygons.IsNullOrEmpty())
                {
                    return;
                }
            }

            CreateWaterDistrictPolygons();
            AssignWaterPoiMarkers(waterDataList);
            AssignBeachesToWater();
            AssignRiversToWater();
        }

        /// <summary>
        /// Sorts the outer ring and all child rings together by descending area, so a containing
        /// body is always kept before the rings inside it.
        /// </summary>
        public void SplitPolygon(Polygon polygon, float minWaterArea, bool dontSimplify = false)
        {
            float minPolygonArea = 0.01f;
            // Over 20000 points, the whole outline is shrunk by 0.1, and rings must exceed 0.1
            // instead of 0.01 to be merged as children.
            if (polygon.GetAllPoints().Count() > 20000 && !dontSimplify)
            {
                polygon = polygon.OffsetPolygon(-0.1f); //a little bit more cramped together.. attention in method below
                minPolygonArea = 0.1f;
            }


            List<Polygon> polygons = new List<Polygon>() { Polygon.PolygonWithPoints(polygon.points) };
            if (!polygon.Polygons.IsNullOrEmpty())
            {
                polygons.AddRange(polygon.Polygons);
            }

            polygons = polygons.OrderByDescending(p => p.absArea).ToList();


            // Returns without assigning waterPolygons, so any value from an earlier call is kept.
            if (polygons[0].absArea <= minWaterArea)
                return; // water areas are too small to be useful

            // add new list instead of adding to existing
            waterPolygons = new List<Polygon>() { polygons[0] };

            for (int i = 1; i < polygons.Count; i++)
            {
                bool found = false;
                // A ring becomes a child only when it is larger than minPolygonArea, is not an
                // inner ring of the original outline, and lies inside a kept body. The first
                // containing body wins.
                if (polygons[i].absArea > minPolygonArea && !IsInnerPolygon(polygon, polygons[i]))
                {
                    foreach (Polygon p in waterPolygons)
                    {
                        if (Geometry.IsPolygonContainsPolygonFast(p, polygons[i]))
                        {
                            p.AddPolygon(polygons[i]);
                            found = true;
                            break;
                        }
                    }
                }

                // Rings that were not merged survive as separate bodies only above minWaterArea.
                // Example: with minWaterArea 5, a ring of area 3 that no body contains is
                // discarded.
                if (!found && polygons[i].absArea > minWaterArea)
                {
                    waterPolygons.Add(polygons[i]);
                }
            }
        }

        /// <summary>
        /// Returns true is the complete polygon should not be effected when calculating the path of another polygon (created together and not seperate water objects)
        /// </summary>
        public bool IsInnerPolygon(Polygon allWater, Polygon polygonToCheck)
        {
            // Shrinks the ring by 0.01 and tests its first point against the whole water polygon.
            // A ring too small to shrink yields null and counts as not inner.
            Polygon smallerPolygonToCheck = polygonToCheck.OffsetPolygon(-0.01f);
            if (smallerPolygonToCheck == null || !allWater.ContainsPoint(smallerPolygonToCheck.points[0]))
            {
                return false;
            }
            return true;
        }

        public void RemoveSmallPolygons(Polygon polygon, float minWaterArea)
        {
            // OrderByDescending buffers the filtered rings on first use, so removing entries from
            // polygon.Polygons inside the loop does not break the enumeration.
            var polygonsToRemove = polygon.Polygons.Where(p => p.absArea < minWaterArea).OrderByDescending(p => p.absArea);
            foreach (var p in polygonsToRemove)
            {
                var smallerPolygonToCheck = p.OffsetPolygon(-0.01f);
                // A small ring is removed when it shrinks to nothing, when its area is below 0.01,
                // or when its shrunk first point lies inside the polygon. Otherwise it stays.
                if (smallerPolygonToCheck == null || p.absArea < 0.01f || polygon.ContainsPoint(smallerPolygonToCheck.points[0]))
                {
                    polygon.Polygons.Remove(p);
                }
            }
            if(polygon != null)
                polygon.Calculate();
        }

        public void CreateWaterDistrictPolygons()
        {
            waterDistrictPolygons = new List<WaterDistrictPolygons>();
            foreach (Polygon polygon in waterPolygons)
            {
                // A body that throws while being wrapped is logged and skipped, so the district
                // list can be shorter than waterPolygons.
                try
                {
                    var waterDistrictPolygon = new WaterDistrictPolygons(polygon, posMapper);
                    waterDistrictPolygons.Add(waterDistrictPolygon);
                }catch(Exception e)
                {
                    Debug.LogWarning("Error creating water district: " + e.Message + e.StackTrace);
                }
            }
            foreach (Polygon polygon in seaPolygons)
            {
                // A sea polygon goes to the first district whose water contains its centroid or
                // the first point of its outline shrunk by 0.1. A sea that matches no district is
                // dropped.
                Polygon smallerPolygonToCheck = polygon.OffsetPolygon(-0.1f);
                bool foundWaterDistrict = false;
                foreach (var waterDistrict in waterDistrictPolygons)
                {
                    if (waterDistrict.Water.ContainsPoint(polygon.centroid) || (smallerPolygonToCheck != null && waterDistrict.Water.ContainsPoint(smallerPolygonToCheck.points[0])))
                    {
                        foundWaterDistrict = true;
                        waterDistrict.AddSeaPolygon(polygon);
                    }
                    if (foundWaterDistrict)
                        break;
                }
            }
            foreach (var waterDistrict in waterDistrictPolygons)
            {
                waterDistrict.OffsetSeaPolygon();
            }
        }

        public void AssignWaterPoiMarkers(List<WaterData> waterDataList)
        {
            if (waterDistrictPolygons.Count == 0)
                return;
            // This index is kept across POIs, and the district that matched last is tested first,
            // so consecutive POIs in the same water match on the first try. The j loop only counts
            // attempts, capping them at the number of districts. A POI inside no district gets no
            // marker.
            int currentWaterPolygonIndex = 0;
            foreach (var w in waterDataList)
            {
                if (w.poi == null)
                    continue;
                for (int i = 0; i < w.poi.Length; i++)
                {
                    Vector2 poiPoint = w.poi[i].GetPoint().ToVector2WithoutY();
                    for (int j = 0; j < waterDistrictPolygons.Count; j++)
                    {
                        if (waterDistrictPolygons[currentWaterPolygonIndex].Water.ContainsPoint(poiPoint))
                        {
                            waterDistrictPolygons[currentWaterPolygonIndex].AddPoiMarker(w.poi[i]);
                            break;
                        }
                        currentWaterPolygonIndex = waterDistrictPolygons.NextIndex(currentWaterPolygonIndex);
                    }
                }
            }
            // The same list instance is passed to every district in order.
            List<string> addressParts = new List<string>();
            foreach (var waterDistrict in waterDistrictPolygons)
            {
                waterDistrict.GetDataFromMarkers(addressParts);
            }
        }

        public Polygon GetTotalPolygon()
        {
            // The cache is never cleared in this class, so later district changes are not
            // reflected. With no districts the result is null and is rebuilt on the next call.
            if (totalPolygon != null)
                return totalPolygon;

            foreach (var w in waterDistrictPolygons)
            {
                if (totalPolygon == null)
                {
                    totalPolygon = w.Water.Copy();
                }
                else
                {
                    totalPolygon.AddPolygon(w.Water.Copy());
                }
            }
            return totalPolygon;
        }

        public void AssignBeachesToWater()
        {
            for (int i = 0; i < waterDistrictPolygons.Count; i++)
            {
                // Grows each district's water by beachMaxDistance. A beach belongs to the first
                // district, in list order, whose grown area contains any of its points.
                var offsetPolygon = waterDistrictPolygons[i].Water.OffsetPolygon(Config.instance.devConfig.game.waterConfig.waterGeometry.beachMaxDistance);

                // Loops backwards so that RemoveAt does not skip the next beach. Removing a beach
                // keeps it from being assigned to two districts.
                for (int j = beaches.Count - 1; j >= 0; j--)
                {
                    foreach (Vector3 point in beaches[j].worldCoordinates)
                    {
                        if (offsetPolygon.ContainsPoint(point.ToVector2WithoutY()))
                        {
                            waterDistrictPolygons[i].Beaches.Add(beaches[j]);
                            beaches.RemoveAt(j);
                            break;
                        }
                    }
                }
            }

            // Beaches near no water are discarded. After this the list is null, so the method runs
            // once per GeneratePolygons, after the reader has filled it.
            beaches.Clear();
            beaches = null;
        }

        public void AssignRiversToWater()
        {
            // Groups rivers by district, so each district receives all its rivers in a single
            // CreateRivers call.
            Dictionary<WaterDistrictPolygons, List<OsmNamedPolygon>> waterDistricts = new Dictionary<WaterDistrictPolygons, List<OsmNamedPolygon>>();
            for (int i = 0; i < rivers.Count; i++)
            {
                // Tries the endpoints first, and checks interior points only if neither end lies
                // in a district with deep water. A river touching no such district is not
                // assigned.
                WaterDistrictPolygons waterDistrict = WaterPolygonsWithStartOrEndPoint(rivers[i]);
                if (waterDistrict == null)
                {
                    waterDistrict = WaterPolygonsWithAnyPoint(rivers[i]);
                }
                if (waterDistrict != null)
                {
                    if (waterDistricts.ContainsKey(waterDistrict))
                        waterDistricts[waterDistrict].Add(rivers[i]);
                    else
                    {
                        waterDistricts.Add(waterDistrict, new List<OsmNamedPolygon>() { rivers[i] });
                    }
                }
            }
            foreach (KeyValuePair<WaterDistrictPolygons, List<OsmNamedPolygon>> keyValue in waterDistricts)
            {
                keyValue.Key.CreateRivers(keyValue.Value);
            }
        }

        public WaterDistrictPolygons WaterPolygonsWithStartOrEndPoint(OsmNamedPolygon river)
        {
            for (int i = 0; i < waterDistrictPolygons.Count; i++)
            {
                if (waterDistrictPolygons[i].DeepWater == null)
                    continue;
                if (waterDistrictPolygons[i].Water.ContainsPoint(river.worldCoordinates[0].ToVector2WithoutY()) ||
                    waterDistrictPolygons[i].Water.ContainsPoint(river.worldCoordinates[river.worldCoordinates.Length - 1].ToVector2WithoutY()))
                {
                    return waterDistrictPolygons[i];
                }
            }
            return null;
        }

        public WaterDistrictPolygons WaterPolygonsWithAnyPoint(OsmNamedPolygon river)
        {
            for (int i = 0; i < waterDistrictPolygons.Count; i++)
            {
                if (waterDistrictPolygons[i].DeepWater == null)
                    continue;
                // Tests every second interior point: j = 1, 3, 5 … while below Length - 1. With 6
                // coordinates that is indices 1 and 3, and rivers with two points are never tested
                // here.
                for (int j = 1; j < river.worldCoordinates.Length - 1; j += 2)
                {
                    if (waterDistrictPolygons[i].Water.ContainsPoint(river.worldCoordinates[j].ToVector2WithoutY()))
                    {
                        return waterDistrictPolygons[i];
                    }
                }
            }
            return null;
        }
    }
}
