/*
 * Converts each water tile's OSM geometry to world coordinates and collects it. ReadWaterData
 * walks the tiles in order. Every water ring goes into one shared Polygon, sea polygons go into a
 * list, and beaches and rivers go into sets that become lists at the end. Tiles with no water
 * entries are skipped completely, including their seas, beaches, rivers and POIs, and the returned
 * polygon is null when no tile had water.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.utilities;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.math;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.builder;
using EPPZ.Geometry.Model;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    public class WaterDataReader
    {
        public WaterDataReader()
        { }

        public Polygon ReadWaterData(List<WaterData> waterDataList, WebMercatorMapper posMapper, out List<OsmPOI> beaches, out List<Polygon> seas, out List<OsmNamedPolygon> rivers)
        {
            WorldCoordinatesCreator coordCreator = new WorldCoordinatesCreator();
            Polygon polygon = null;
            HashSet<OsmPOI> beachesSet = new HashSet<OsmPOI>();
            seas = new List<Polygon>();
            HashSet<OsmNamedPolygon> riversSet = new HashSet<OsmNamedPolygon>();
            foreach (WaterData w in waterDataList)
            {
                if (w.water.IsNullOrEmpty())
                    continue;

                if (!w.poi.IsNullOrEmpty())
                {
                    foreach (OsmPOI p in w.poi)
                    {
                        // Only converts POI coordinates here; WaterArea reads them later when
                        // placing markers.
                        coordCreator.createWorldCoordinates(p, 0f, posMapper);
                    }
                }
                
                // The accumulated polygon is passed back in and returned, so rings from all tiles
                // end up in a single polygon.
                polygon = ProcessWaterPolygon(w, polygon, coordCreator, posMapper);
                ProcessSea(w, seas, coordCreator, posMapper);
                ProcessBeaches(w, beachesSet, coordCreator, posMapper);
                ProcessRivers(w, riversSet, coordCreator, posMapper);
            }
            beaches = beachesSet.ToList();
            rivers = riversSet.ToList();
            return polygon;
        }

        public Polygon ProcessWaterPolygon(WaterData waterTile, Polygon polygon, WorldCoordinatesCreator coordCreator, WebMercatorMapper posMapper)
        {
            foreach (OsmPolygon p in waterTile.water)
            {
                // Height 0 is passed and Y is dropped below, so all shapes lie in the X/Z plane.
                coordCreator.createWorldCoordinates(p, 0f, posMapper);
                // The first outer ring of the whole run becomes the base. Every later outer ring
                // and every hole, including the first ring's holes, is added as a child. Outer
                // rings and holes are therefore not told apart here, and SplitPolygon later sorts
                // them by area and containment.
                if (polygon == null)
                {
                    polygon = Polygon.PolygonWithPoints(p.worldCoordinates.ToVector2ArrayWithoutY());
                    if (p.holes != null)
                    {
                        foreach (OsmShape holePolygon in p.holes)
                        {
                            polygon.AddPolygon(Polygon.PolygonWithPoints(holePolygon.worldCoordinates.ToVector2ArrayWithoutY()));
                        }
                    }
                }
                else
                {
                    polygon.AddPolygon(Polygon.PolygonWithPoints(p.worldCoordinates.ToVector2ArrayWithoutY()));
                    if (p.holes != null)
                    {
                        foreach (OsmShape holePolygon in p.holes)
                        {
                            polygon.AddPolygon(Polygon.PolygonWithPoints(holePolygon.worldCoordinates.ToVector2ArrayWithoutY()));
                        }
                    }
                }
            }
            return polygon;
        }

        public void ProcessSea(WaterData waterTile, List<Polygon> seaPolygons, WorldCoordinatesCreator coordCreator, WebMercatorMapper posMapper)
        {
            if (!waterTile.sea.IsNullOrEmpty())
            {
                foreach (OsmPolygon p in waterTile.sea)
                {
                    coordCreator.createWorldCoordinates(p, 0f, posMapper);
                    // Unlike the water, each sea polygon stays separate, with only its own holes
                    // as children.
                    var polygon = Polygon.PolygonWithPoints(p.worldCoordinates.ToVector2ArrayWithoutY());
                    if (p.holes != null)
                    {
                        foreach (OsmShape holePolygon in p.holes)
                        {
                            polygon.AddPolygon(Polygon.PolygonWithPoints(holePolygon.worldCoordinates.ToVector2ArrayWithoutY()));
                        }
                    }
                    seaPolygons.Add(polygon);
                }
            }
        }

        public void ProcessBeaches(WaterData waterTile, HashSet<OsmPOI> beachesSet, WorldCoordinatesCreator coordCreator, WebMercatorMapper posMapper)
        {
            if (!waterTile.beaches.IsNullOrEmpty())
            {
                foreach (OsmPOI p in waterTile.beaches)
                {
                    coordCreator.createWorldCoordinates(p, 0f, posMapper);
                    // The set keeps an item that several tiles list only once, as judged by its
                    // equality.
                    beachesSet.Add(p);
                }
            }
        }

        public void ProcessRivers(WaterData waterTile, HashSet<OsmNamedPolygon> riversSet, WorldCoordinatesCreator coordCreator, WebMercatorMapper posMapper)
        {
            if (!waterTile.rivers.IsNullOrEmpty())
            {
                foreach (OsmNamedPolygon p in waterTile.rivers)
                {
                    coordCreator.createWorldCoordinates(p, 0f, posMapper);
                    // Rivers shared by several tiles are added once. HashSet order is not
                    // guaranteed, so the final river list need not follow tile order.
                    riversSet.Add(p);
                }
            }
        }
    }
}
