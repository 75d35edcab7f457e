/*
 * Converts the geographic x/y arrays of city shapes into Unity-space points through an IPosMapper
 * and stores each shape's path length in meters. The CityData entry point visits buildings,
 * construction areas, highways, points of interest, traffic summary points and models in that
 * order. It picks a mapper per group: a height-scaling wrapper for buildings, a BridgePosMapper
 * for bridges and the given mapper for the rest. The polygon, district and spawned-POI overloads
 * all end in the OsmShape overload, which does the conversion.
 */
using System;
using com.drarezo.utilities;
using com.drarezo.utilities.geo;
using com.drarezo.worldmaker.data;
using UnityEngine;
namespace com.drarezo.worldmaker.builder
{
    //Geo coordinates - to - unity coordinates - 
    public class WorldCoordinatesCreator
    {


        /// <summary>
        /// Overwritten by every OsmShape conversion with that shape's coordinate count, including 0
        /// when y is missing.
        /// </summary>
        public static int shape_Y_LengthLast = 0;

        public void createWorldCoordinates(CityData cityData, IPosMapper posMapper, float metersScaler = 1)
        {
            Debug.Log("WorldCoordinatesCreator.cs  createWorldCoordinates Start1");
            Int64 mt1 = (Int64)(Time.realtimeSinceStartup * 1000);
            if (cityData.buildings != null)
            {
                // A config scale below 1 is raised to 1 and then multiplied by metersScaler; a
                // config value of 0.5 with metersScaler 2 gives a Y scale of 2.
                float heightScale = Mathf.Max(1, Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.cityGeometry.scaleBuildingsHeight) * metersScaler;
                IPosMapper heightMapper = new ScaleMapper(new Vector3(1, heightScale, 1), posMapper);
                foreach (OsmBuilding build in cityData.buildings)
                {
                    // Buildings without a positive height are converted at altitude 20.
                    float defaultHeight = 20;
                    if (build.height > 0)
                    {
                        defaultHeight = build.height;
                    }
                    // A failing building is logged with its id and the city's local coordinates,
                    // and the loop moves on to the next building.
                    try
                    {
                        createWorldCoordinates(build, defaultHeight, heightMapper);
                    }
                    catch (Exception e)//recent crash one issue which kills the city
                    {
                        Debug.LogError("WorldCoordinatesCreator.cs  createWorldCoordinates fail");
                        if (build != null)
                        {
                            Debug.LogError("createWorldCoordinates fail build.id = " + build.id);
                        }
                        if (cityData != null)
                        {
                            Debug.LogError("createWorldCoordinates fail cityData.localX = " + cityData.localX + "cityData.localY =" + cityData.localY);
                        }
                        Debug.LogException(e);
                    }
                }
            }
            Debug.Log("WorldCoordinatesCreator.cs  createWorldCoordinates Start2");
            if (cityData.constructionAreas != null)
            {
                foreach (OsmPolygon construction in cityData.constructionAreas)
                {
                    // Construction areas use the unscaled mapper at altitude 20; unlike buildings,
                    // an exception here ends the whole call.
                    createWorldCoordinates(construction, 20, posMapper);
                }
            }
            Debug.Log("WorldCoordinatesCreator.cs  createWorldCoordinates Start3");
            if (cityData.highways != null)
            {
                foreach (OsmRoute h in cityData.highways)
                {
                    IPosMapper mapper = posMapper;
                    if (h.isBridge)
                    {
                        // Ramp values are 0 when the flag is set and 10 otherwise, and are passed
                        // with the route to a BridgePosMapper that wraps the base mapper.
                        int rampUp = h.rampUp ? 0 : 10;
                        int rampDown = h.rampDown ? 0 : 10;
                        mapper = new BridgePosMapper(h, posMapper, rampUp, rampDown);
                    }
                    createWorldCoordinates(h, 0, mapper);
                }
            }
            Debug.Log("WorldCoordinatesCreator.cs  createWorldCoordinates Start4");
            if (cityData.poi != null)
            {
                foreach (OsmShape shape in cityData.poi)
                {
                    createWorldCoordinates(shape, 0, posMapper);
                }
            }
            Debug.Log("WorldCoordinatesCreator.cs  createWorldCoordinates Start5");
            if (cityData.trafficSummaryPoints != null)
            {
                foreach (OsmShape shape in cityData.trafficSummaryPoints)
                {
                    createWorldCoordinates(shape, 0, posMapper);
                }
            }
            Debug.Log("WorldCoordinatesCreator.cs  createWorldCoordinates Start6");

            if (cityData.models != null)
            {
                foreach (OsmShape shape in cityData.models)
                {
                    createWorldCoordinates(shape, 0, posMapper);
                }
            }

            // Elapsed milliseconds are multiplied by 1000 before LogTiming; the nested checks skip
            // reporting when the manager or its GaV4 is absent.
            Int64 mt2 = (Int64)(Time.realtimeSinceStartup * 1000) - mt1;
            if (MonoBehaviourSingleton<com.drarezo.operator112.managers_.GameStateManager>.instance != null)
             if (MonoBehaviourSingleton<com.drarezo.operator112.managers_.GameStateManager>.instance.GaV4 != null)
                   MonoBehaviourSingleton<com.drarezo.operator112.managers_.GameStateManager>.instance.GaV4.LogTiming("Worldmaker", mt2 * 1000, "remapCoordinates", string.Empty);
        }

        public void createWorldCoordinates(com.drarezo.operator112.webservices.DistrictsData bounds, IPosMapper posMapper)
        {
            if (bounds != null)
            {
                // Each area goes to the DistrictBounds overload, which converts every one of its
                // polygons, holes included, at altitude 0.
                foreach (com.drarezo.operator112.webservices.DistrictBounds area in bounds.areas)
                {
                    createWorldCoordinates(area, posMapper);
                }
            }
        }

        public void createWorldCoordinates(com.drarezo.operator112.webservices.DistrictBounds boundsData, IPosMapper posMapper)
        {
            if (boundsData != null)
            {
                foreach (OsmPolygon area in boundsData.bounds)
                {
                    createWorldCoordinates(area, 0, posMapper);
                }
            }
        }

        public void createWorldCoordinates(com.drarezo.operator112.gamelogic.SpawnedPois pois, IPosMapper posMapper)
        {
            if (pois != null)
            {
                foreach (com.drarezo.operator112.gamelogic.PoiToSpawn poi in pois.pois)
                {
                    // The center is reset first, then the POI is converted at altitude 0 with the
                    // given mapper.
                    poi.poi.ResetCenter();
                    createWorldCoordinates(poi.poi, 0, posMapper);
                }
            }
        }

        public void createWorldCoordinates(OsmPolygon poly, float alt, IPosMapper posMapper)
        {
            // The cast selects the OsmShape overload so the outer ring is converted without
            // re-entering this method; holes reuse the same altitude and mapper.
            createWorldCoordinates((OsmShape)poly, alt, posMapper);
            if (poly.holes != null)
            {
                foreach (OsmShape hole in poly.holes)
                {
                    createWorldCoordinates(hole, alt, posMapper);
                }
            }
        }

        public void createWorldCoordinates(OsmShape shape, float alt, IPosMapper posMapper)
        {
            int coordinatesCount = 0;
            // A null y is logged and leaves the count at 0, giving an empty worldCoordinates array
            // and lengthM 0.
            if (shape != null && shape.y != null)
            {
                coordinatesCount = shape.y.Length;
            }
            else
            {
                Debug.LogError("Fail 2 createWorldCoordinates shape != null && shape.y != null");
                if (shape != null)
                {
                    Debug.LogError("Fail 2 createWorldCoordinates shape.y != null shape.id=" + shape.id);
                }
            }
           
            shape_Y_LengthLast = coordinatesCount;
            shape.worldCoordinates = new Vector3[coordinatesCount];
            for (int i = 0; i < coordinatesCount; i++)
            {
                // y is passed before x; x is read at the same indices, so it needs at least as
                // many entries as y.
                shape.worldCoordinates[i] = posMapper.toUnitySpace(shape.y[i], shape.x[i], alt);
            }

            // Length is the sum of 3D segment distances in Unity units, so heights added by a
            // mapper count; points (0,0,0), (3,0,4), (3,0,10) give 5 + 6 = 11 units before scaling
            // by METERS_PER_UNIT.
            float distance = 0;
            for (int i = 0; i < shape.worldCoordinates.Length - 1; i++)
            {
                distance += (shape.worldCoordinates[i] - shape.worldCoordinates[i + 1]).magnitude;
            }
            shape.lengthM = distance * MetricUnits.METERS_PER_UNIT;
        }
    }
}
