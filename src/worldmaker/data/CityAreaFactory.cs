/*
 * Builds the playable city area from district outlines and per-tile map data, driven as a Unity
 * coroutine by CreateCityArea. It first creates one DistrictFactory per district, then moves each
 * tile's buildings, POIs and roads into the districts on a background thread, which also builds
 * the road graph, a plane-index lookup of connected roads, border-road POIs and spawn points. Back
 * on the main thread it spawns POIs, wires unit stations into the road graph, initializes
 * districts and previews, applies incident overrides and places the daughter's school. The fields
 * districts, RoadGraph, mapIndexes and spawnPoints carry state between these stages, so the steps
 * must run in this order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.math;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.workshop.mods;
using com.drarezo.worldmaker.builder;
using EPPZ.Geometry;
using EPPZ.Geometry.Model;
using UnityEngine;
using Random = System.Random;

namespace com.drarezo.worldmaker.data
{
    public class CityAreaFactory
    {
        /// <summary>
        /// Number of border-road probe points per quad edge; CreateBorderRoads samples the map edge
        /// every quadSize / BORDER_ROADS_PER_QUAD units.
        /// </summary>
        public const float BORDER_ROADS_PER_QUAD = 4;
        /// <summary>
        /// Side length of one map tile (quad) in world units, read from config once per factory;
        /// all tile and border geometry is scaled by it.
        /// </summary>
        private readonly float quadSize = Singleton<Config>.instance.devConfig.cityGeometry.quadSize;
        /// <summary>
        /// Final road list: set by SetRoadGraph on the worker thread, then extended with station
        /// connector routes by AddRoadConnectionsToStations.
        /// </summary>
        public OsmRoute[] RoadGraph { get; private set; }
                
        private CityArea cityArea;
        private List<CountryIncidents> countryIncidents;
        private CityClimate climate;
        private List<DistrictFactory<District>> districts;
        private SpawnPoints spawnPoints;
        /// <summary>
        /// Map size in tiles along x (w) and z (h); world x runs from 0 to w*quadSize and z from 0
        /// down to -h*quadSize.
        /// </summary>
        private int w;
        private int h;
        /// <summary>
        /// Passed to every DistrictFactory constructor.
        /// </summary>
        public bool TestMode = false;
        /// <summary>
        /// Set by the worker thread when AssignPoisToDistrictsThread fails; AssignPoisToDistricts
        /// rethrows it on the main thread.
        /// </summary>
        public Exception otherThreadException;
        /// <summary>
        /// Plane index to connected routes in that cell, built by RemoveUnconnectedPois; used to
        /// find nearby roads for border POIs and stations.
        /// </summary>
        private Dictionary<int, List<OsmRoute>> mapIndexes;
        /// <summary>
        /// True when no real district data exists (null or fake); then every tile is assigned
        /// wholesale to districts[0] without geometry tests.
        /// </summary>
        private bool defaultArea = false;
        private SpawnedPois spawnedPois;
        /// <summary>
        /// Seeded from config so the daughter's school pick is repeatable between runs with the
        /// same seed.
        /// </summary>
        private Random randomSeed;
        
        /// <summary>
        /// Coroutine entry point; the caller gets the result through response.responseObject, which
        /// is only set if every stage finishes without CityTileMap.END_THREADS aborting.
        /// </summary>
        public IEnumerator CreateCityArea(Transform parent, DistrictsData districtsData, int w, int h, WorldMakerMaterials worldMakerTextures, List<CityData> cityDataList, CoroutineResponse<CityArea> response, SpawnedPois spawnedPois, bool previews=true)
        {
            float start = Time.realtimeSinceStartup;
            this.w = w;
            this.h = h;
            this.spawnedPois = spawnedPois;
            randomSeed = new Random(Singleton<Config>.instance.devConfig.cityGeometry.daughterPoiSeed);
            GameObject cityAreaGO = new GameObject("cityArea");
            cityAreaGO.transform.parent = parent;
            cityArea = cityAreaGO.AddComponent<CityArea>(); 
            // Creates all districts; must finish before AssignPoisToDistricts because the worker
            // thread reads the districts list and their SelectionArea.
            yield return Init(districtsData, w, h, worldMakerTextures);
            if (CityTileMap.END_THREADS)
                yield break;
            yield return AssignPoisToDistricts(cityDataList);
            if (CityTileMap.END_THREADS)
                yield break;
            // Uses spawnPoints, RoadGraph and mapIndexes, all produced by the worker thread, so it
            // can only run after AssignPoisToDistricts.
            SpawnPois();

            InitDistricts();
            if (previews)
                InitPreviews();

            OverrideCountryIncidents(districtsData);
            cityArea.Init(countryIncidents, climate, districts.Select(d => d.District).ToList(), spawnPoints, mapIndexes);

            // Collected after cityArea.Init so District objects hold their final existingPois; the
            // daughter school is placed in one of these.
            District[] districtsWithPoiSchool = cityArea.Districts.Where(d => d.existingPois.Contains(PoiType.SCHOOL)).ToArray();
            LevelData levelData = LevelDataHelper.GetLevelData();
            AddFacilitiesSpawnedPois();
            if (levelData != null)
            {
                // The chosen index is stored in the campaign data, so later loads of the same
                // campaign reuse the same school district. At least one district must contain a
                // school, otherwise indexing the empty array throws.
                if (levelData.campaignData.daughterSchoolDistrict == null)
                    levelData.campaignData.daughterSchoolDistrict = randomSeed.Next(districtsWithPoiSchool.Length);

                districtsWithPoiSchool[levelData.campaignData.daughterSchoolDistrict.Value].AddDaughterSchoolPoi();
            }
            else
            {
                districtsWithPoiSchool[randomSeed.Next(districtsWithPoiSchool.Length)].AddDaughterSchoolPoi();
            }

            cityArea.OrderStationsByDistance();
            response.responseObject = cityArea;
        }

        /// <summary>
        /// Renders each district's preview texture with one temporary camera, then deactivates and
        /// destroys it.
        /// </summary>
        private void InitPreviews()
        {
            GameObject cameraGameObject = new GameObject("cam-for-district-previews");
            Camera cam = cameraGameObject.AddComponent<Camera>();
            // Clears the bit for the "Tag" layer in the culling mask so objects on that layer are
            // left out of previews.
            cam.cullingMask &= ~(1 << LayerMask.NameToLayer("Tag"));
            foreach (DistrictFactory<District> district in districts)
            {
                district.InitPreviewTexture(cam);
            }
            cameraGameObject.SetActive(false);
            UnityEngine.Object.Destroy(cameraGameObject);
        }

        /// <summary>
        /// Builds the district list from districtsData, or a single default district when it is
        /// null.
        /// </summary>
        private IEnumerator Init(DistrictsData districtsData, int w, int h, WorldMakerMaterials worldMakerTextures)
        {
            long msStart = (long)(Time.realtimeSinceStartup * 1000);
            districts = new List<DistrictFactory<District>>();
            this.w = w;
            this.h = h;
            int month = Singleton<Config>.instance.devConfig.game.month;
            countryIncidents = new List<CountryIncidents>();
            if (districtsData == null)
            {
                defaultArea = true;
                // Default district covering the whole tile grid plus one quad of margin on every
                // side. For example, with w = 2 the x range is -quadSize to 3*quadSize.
                DistrictBounds district = new DistrictBounds
                {
                    Name="default",
                    bounds = new OsmPolygon[]
                    {
                        new OsmPolygon
                        {
                            worldCoordinates = new Vector3[]
                            {
                                new Vector3(-quadSize, 0, quadSize),
                                new Vector3(quadSize*w + quadSize, 0, quadSize),
                                new Vector3(quadSize*w + quadSize, 0, -quadSize*h - quadSize),
                                new Vector3(-quadSize, 0, -quadSize*h - quadSize),
                            }
                        }
                    }
                };
                // Climate and country incidents stay unset here, so for a null districtsData the
                // climate field keeps whatever it held before.
                yield return SpawnDistrict(district, worldMakerTextures);
            }
            else
            {
                if (districtsData.fake)
                {
                    defaultArea = true;
                }
                climate = districtsData.climate;
                if (districtsData.countryIncidents != null)
                {
                    countryIncidents = districtsData.countryIncidents.ToList();
                }
                float timer = Time.realtimeSinceStartup;
                foreach (DistrictBounds district in districtsData.areas)
                {
                    yield return SpawnDistrict(district, worldMakerTextures);
                    // Frame budget: after districts have taken longer than generationFrameTime
                    // seconds, yield one frame so the game keeps rendering.
                    if (Time.realtimeSinceStartup - timer > Singleton<Config>.instance.devConfig.cityGeometry.generationFrameTime)
                    {
                        yield return null;
                        timer = Time.realtimeSinceStartup;
                    }
                }
            }
            long msElapsed = (long)(Time.realtimeSinceStartup * 1000) - msStart;
            UnityEngine.Debug.Log(string.Format("Creating playable area took {0} ms", msElapsed));
        }

        /// <summary>
        /// Wraps a DistrictFactory around the outline, registers it, then runs its Init coroutine
        /// to completion.
        /// </summary>
        private IEnumerator SpawnDistrict(DistrictBounds districtBounds, WorldMakerMaterials worldMakerTextures)
        {
            DistrictFactory<District> area = new DistrictFactory<District>(districtBounds, worldMakerTextures, cityArea.transform, TestMode);
            districts.Add(area);
            yield return area.Init(districtBounds, worldMakerTextures);
        }

        /// <summary>
        /// Spawns district POIs, then spawn-point POIs, then adds station connectors to the road
        /// graph, which need the station POIs to exist.
        /// </summary>
        private void SpawnPois()
        {
            districts.ForEach(p => p.SpawnPois());
            spawnPoints.SpawnPois(cityArea.transform);
            AddRoadConnectionsToStations();
        }

        private void InitDistricts()
        {
            districts.ForEach(d => d.InitDistrict());
        }

        /// <summary>
        /// Runs the heavy assignment on a worker thread and polls every 0.1 s so the main thread
        /// keeps rendering meanwhile.
        /// </summary>
        private IEnumerator AssignPoisToDistricts(List<CityData> cityDataList)
        {
            Thread thread = new Thread(AssignPoisToDistrictsThread);
            thread.Start(cityDataList);

            WaitForSeconds wait = new WaitForSeconds(0.1f);
            while (thread.IsAlive)
            {
                yield return wait;
            }

            if (otherThreadException != null)
            {                
                UnityEngine.Debug.LogException(otherThreadException);
                // A StackOverflowException is replaced with a new exception rather than rethrown
                // as is.
                if (otherThreadException is StackOverflowException)
                    throw new System.Exception("My Stack overflow AssignPoisToDistricts");
                else
                    throw otherThreadException;
            }
        }

        /// <summary>
        /// Worker-thread body. It must not touch Unity objects that require the main thread, and
        /// any exception is stored in otherThreadException instead of escaping the thread.
        /// </summary>
        private void AssignPoisToDistrictsThread(System.Object obj)
        {
            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                List<CityData> cityDataList = (List<CityData>)obj;

                // With a null list nothing is assigned, and RoadGraph, mapIndexes and spawnPoints
                // stay unset.
                if (cityDataList == null)
                    return;

                int count = 0;
                foreach (CityData cityData in cityDataList)
                {
                    count++;
                    // Checked per tile so a shutdown request stops the loop early; the remaining
                    // stages are then skipped.
                    if (CityTileMap.END_THREADS)
                        return;
                    RemoveDuplicates(cityData);


                    if (defaultArea)
                    {
                        MoveWholeCityDataToDistrict(cityData, districts[0]);
                        continue;
                    }

                    if (cityData.intersectingAreas == null)
                    {
                        continue;
                    }

                    // Builds the tile's square in x/z plane coordinates, with z stored in
                    // Vector2.y and negated. For example, localX = 2 and localY = 1 gives x from
                    // 2q to 3q and y from -q to -2q, where q is quadSize.
                    Vector2 topLeft = new Vector2(cityData.localX * quadSize, -cityData.localY * quadSize);
                    Vector2 topRight = new Vector2((cityData.localX+1) * quadSize, -cityData.localY * quadSize);
                    Vector2 bottomLeft = new Vector2(cityData.localX * quadSize, (-cityData.localY-1) * quadSize);
                    Vector2 bottomRight = new Vector2((cityData.localX + 1) * quadSize, (-cityData.localY - 1) * quadSize);
                    Polygon tileArea = Polygon.PolygonWithPoints(topLeft, topRight, bottomRight, bottomLeft);

                    IEnumerable<DistrictFactory<District>> districtsWithCityData = districts.Where(a => cityData.intersectingAreas.Contains(a.DistrictBounds.id));
                    // A tile touching one district is moved whole when that district's area fully
                    // contains the tile; otherwise each shape is tested by position. A tile
                    // touching several districts is split shape by shape, and shapes in no
                    // district stay in cityData.
                    if (districtsWithCityData.Count() == 1)
                    {
                        if (Geometry.IsPolygonContainsPolygon(districtsWithCityData.First().SelectionArea, tileArea))
                            MoveWholeCityDataToDistrict(cityData, districtsWithCityData.First());
                        else
                            MoveCityDataToDistrict(cityData, districtsWithCityData.First());
                    }
                    else
                    {
                        foreach (DistrictFactory<District> area in districtsWithCityData)
                        {
                            MoveCityDataToDistrict(cityData, area);
                        }
                    }
                    
                }
                
                stopwatch.Stop();
                long timeElapsed = stopwatch.ElapsedMilliseconds;
                UnityEngine.Debug.Log(string.Format("CityData to Areas migration took {0} ms", timeElapsed));

                // The shapes left over after assignment, plus the highways, feed the road graph,
                // border roads and spawn points below.
                CityData remainingData = MergeRemnainingPois(cityDataList);

                FloodFillGroup floodFillGroup = SetRoadGraph(remainingData);

                CreateBorderRoads(remainingData);
                // Runs after SetRoadGraph, which may have removed districts without highways, so
                // only road-bearing districts get POIs set.
                districts.ForEach(p => p.SetPois(quadSize));
                AddSpawnedPois();

                AdditionalPOISpawner poiSpawner = new AdditionalPOISpawner(floodFillGroup, spawnedPois);
                poiSpawner.SpawnIfNeeded();

                // Built last so it sees remainingData after unconnected POIs are removed and
                // border-road POIs are appended.
                spawnPoints = new SpawnPoints(remainingData, quadSize);
                spawnPoints.Init(0);
            }
            catch (System.Exception e)
            {
                otherThreadException = e;
            }
        }
        
        /// <summary>
        /// Adds each pre-spawned POI to the district whose id matches; POIs with no matching
        /// district are skipped.
        /// </summary>
        private void AddSpawnedPois()
        {
            for (int i = 0; i < spawnedPois.pois.Count; i++)
            {
                PoiToSpawn poi = spawnedPois.pois[i];
                var filteredDistricts = districts.Where(d => d.DistrictBounds.id == poi.districtId);
                if (filteredDistricts.Count() > 0)
                {
                    filteredDistricts.First().GetAreaPOI().AddPoi(poi.poi, poi.poiType, true);
                }
            }
        }

        /// <summary>
        /// Places facility POIs. Their world coordinates are cleared and recomputed with the game's
        /// position mapper before the POI is added to the matching district.
        /// </summary>
        private void AddFacilitiesSpawnedPois()
        {
            WorldCoordinatesCreator worldCoordinatesCreator = new WorldCoordinatesCreator();
            for (int i = 0; i < spawnedPois.facilitiesPois.Count; i++)
            {
                PoiToSpawn poi = spawnedPois.facilitiesPois[i];
                DistrictFactory<District> districtMap = districts.FirstOrDefault(d => d.DistrictBounds.id == poi.districtId);
                if (districtMap != null)
                {
                    poi.poi.worldCoordinates = null;
                    worldCoordinatesCreator.createWorldCoordinates(poi.poi, 0, MonoBehaviourSingleton<GameManager>.instance.cityGameObject.posMapper);
                    districtMap.GetAreaPOI().AddCustomPoi(poi.poi.GetPoint(), poi.poiType, districtMap.District);
                }
            }
        }

        /// <summary>
        /// Moves only the shapes whose point lies inside the district's selection area; the POI and
        /// highway arrays are replaced with what remains.
        /// </summary>
        private void MoveCityDataToDistrict(CityData cityData, DistrictFactory<District> district)
        {
            MoveArrayRows(cityData.buildings, district.Buildings, district, cityData);
            cityData.poi = MoveArrayRows(cityData.poi, district.Pois, district, cityData);
            cityData.highways = MoveArrayRows(cityData.highways, district.Highways, district, cityData);
        }

        /// <summary>
        /// Returns the input array minus the shapes that were moved to listTo. A null input returns
        /// null.
        /// </summary>
        private T[] MoveArrayRows<T>(T[] arrayFrom, List<T> listTo, DistrictFactory<District> district, CityData cityData) where T:OsmShape
        {
            if (arrayFrom == null)
                return arrayFrom;
            List<T> newArrayFrom = arrayFrom.ToList();
            int moved = 0;
            for (int i = 0; i < newArrayFrom.Count; i++)
            {
                T row = newArrayFrom[i];
                Vector2 rowPos = row.GetPoint().ToVector2WithoutY();
                // The bounding-box test is a quick reject before the full point-in-polygon test.
                if ( district.SelectionArea.bounds.Contains(rowPos) && district.SelectionArea.ContainsPoint(rowPos))
                {
                    moved++;
                    listTo.Add(newArrayFrom[i]);
                    newArrayFrom.RemoveAt(i);
                    // Steps back because RemoveAt shifts the next element into index i.
                    i--;
                }
            }
            return newArrayFrom.ToArray();
        }

        private void MoveWholeCityDataToDistrict(CityData cityData, DistrictFactory<District> district)
        {
            MoveWholeArray(cityData.buildings, district.Buildings);
            MoveWholeArray(cityData.poi, district.Pois);
            MoveWholeArray(cityData.highways, district.Highways);
        }

        /// <summary>
        /// Copies all shapes to the district and then nulls every slot in the source array without
        /// shrinking it. MergeRemnainingPois later filters out these nulls.
        /// </summary>
        private void MoveWholeArray<T>(T[] arrayFrom, List<T> listTo) where T: OsmShape
        {
            listTo.AddNullableRange(arrayFrom);
            if (arrayFrom != null)
                Array.Clear(arrayFrom, 0, arrayFrom.Length);
        }

        /// <summary>
        /// Despite the name, this drops shapes whose worldCoordinates are null from all three
        /// arrays. It counts the entries first and then fills a new array of exactly that size.
        /// </summary>
        private void RemoveDuplicates(CityData cityData)
        {
            if (cityData.buildings != null)
            {
                int count = 0;
                foreach (OsmBuilding item in cityData.buildings)
                {
                    if (item.worldCoordinates != null)
                        count++;
                }

                OsmBuilding[] tempBuildings = new OsmBuilding[count];
                count = 0;
                foreach (OsmBuilding item in cityData.buildings)
                {
                    if (item.worldCoordinates != null)
                    {
                        tempBuildings[count] = item;
                        count++;
                    }
                }
                cityData.buildings = tempBuildings;
            }
            else
            {
                cityData.buildings = null;
            }

            if (cityData.poi != null)
            {
                int count = 0;
                foreach (OsmPOI item in cityData.poi)
                {
                    if (item.worldCoordinates != null)
                        count++;
                }

                OsmPOI[] tempPois = new OsmPOI[count];
                count = 0;
                foreach (OsmPOI item in cityData.poi)
                {
                    if (item.worldCoordinates != null)
                    {
                        tempPois[count] = item;
                        count++;
                    }
                }
                cityData.poi = tempPois;
            }
            else
            {
                cityData.poi = null;
            }

            if (cityData.highways != null)
            {
                int count = 0;
                foreach (OsmRoute item in cityData.highways)
                {
                    if (item.worldCoordinates != null)
                        count++;
                }

                OsmRoute[] tempHighways = new OsmRoute[count];
                count = 0;
                foreach (OsmRoute item in cityData.highways)
                {
                    if (item.worldCoordinates != null)
                    {
                        tempHighways[count] = item;
                        count++;
                    }
                }
                cityData.highways = tempHighways;
            }
            else
            {
                cityData.highways = null;
            }
        }
        
        /// <summary>
        /// Drops districts without highways, then reduces each district to its largest connected
        /// road subgraph. The pool also takes the cut-off remainder and the leftover highways with
        /// roadClass &gt; 0. If no district has highways, districts[0] throws, and the error
        /// surfaces through otherThreadException.
        /// </summary>
        private FloodFillGroup SetRoadGraph(CityData remainingData)
        {
            // A HashSet, so a route present in both a district and the leftovers enters the graph
            // once.
            HashSet<OsmRoute> finalRoadPool = new HashSet<OsmRoute>();
            List<District> potentialRouters = new List<District>();
            for (int i = districts.Count - 1; i >= 0; i--)
            {
                if (districts[i].Highways.Count == 0)
                {
                    districts.RemoveAt(i);
                }
            }
            foreach (DistrictFactory<District> district in districts)
            {
                List<OsmRoute> remainder = district.SetMaxConnectedSubgraph();
                finalRoadPool.UnionWith(district.Highways);
                finalRoadPool.UnionWith(remainder);
            }
            if (!remainingData.highways.IsNullOrEmpty())
            {
                remainingData.highways = remainingData.highways.Where(h => h.roadClass > 0).ToArray();
                finalRoadPool.UnionWith(remainingData.highways);
            }
            FloodFillGroup floodFillGroup = new FloodFillGroup(finalRoadPool.ToList(), districts[0]);
            floodFillGroup.Init(districts);
            RoadGraph = floodFillGroup.GetAllRoads();
            // Must follow the flood fill; it builds mapIndexes, which border roads and station
            // connections depend on.
            RemoveUnconnectedPois(remainingData, floodFillGroup);
            return floodFillGroup;
        }

        /// <summary>
        /// Picks the route nearest to position, measuring from either end of each route. routes[0]
        /// is the starting candidate and is measured with GetPoint, even if its roadClass is
        /// negative; later routes with a negative class are skipped.
        /// </summary>
        private OsmRoute GetClosestRoute(List<OsmRoute> routes, Vector3 position)
        {
            OsmRoute closestRoute = routes[0];
            float distance = Vector3.Distance(closestRoute.GetPoint(), position);

            for (int i = 1; i < routes.Count; i++)
            {
                if (routes[i].roadClass < 0) continue;

                float routeDistance = Mathf.Min(Vector3.Distance(routes[i].worldCoordinates.First(), position), Vector3.Distance(routes[i].worldCoordinates.Last(), position));
                if (routeDistance < distance)
                {
                    distance = routeDistance;
                    closestRoute = routes[i];
                }
            }

            return closestRoute;
        }

        /// <summary>
        /// For every unit station in a cell that has roads, adds a one-point connector route. It
        /// links to the closest route's node at the end nearer the station, so pathfinding can
        /// reach stations. Stations in cells without roads get no connector.
        /// </summary>
        private void AddRoadConnectionsToStations()
        {
            List<OsmRoute> newRoadGraph = RoadGraph.ToList();
            HashSet<long> allSourceIds = new HashSet<long>(RoadGraph.Select(r => r.source));
            int newSourceId = 1;

            List<IObjectOnMap> pois = new List<IObjectOnMap>();
            
            districts.ForEach(d => pois.AddRange(d.GetUnitsStations()));
            
            foreach (IObjectOnMap poi in pois)
            {
                int index = Math2d.GetPlaneIndex(poi.GetPoint());
                if (mapIndexes.ContainsKey(index))
                {
                    List<OsmRoute> nearbyRoutes = mapIndexes[index];
                    OsmRoute closestRoute = GetClosestRoute(nearbyRoutes, poi.GetPoint());
                    // Finds the lowest positive source id not used by any route, so each connector
                    // has a unique node id.
                    while (allSourceIds.Contains(newSourceId))
                        newSourceId++;

                    allSourceIds.Add(newSourceId);
                    Vector3 point = poi.GetPoint();
                    newRoadGraph.Add(new OsmRoute
                    {
                        target = (Vector3.Distance(point, closestRoute.worldCoordinates.First())  < Vector3.Distance(point, closestRoute.worldCoordinates.Last())) ? closestRoute.target : closestRoute.source,
                        source = newSourceId,
                        cost = 0.0001f,
                        roadClass = -1,
                        worldCoordinates = new Vector3[]
                        {
                            point
                        },
                        districtId = closestRoute.districtId
                    });
                }
            }

            RoadGraph = newRoadGraph.ToArray();
        }
        
        /// <summary>
        /// Indexes every route of each flood fill's largest connected graph by plane cell, both
        /// globally into mapIndexes and per flood fill. Each flood fill's districts then drop POIs
        /// outside their own road cells, and leftover POIs and highways are kept only in cells with
        /// a connected road.
        /// </summary>
        private void RemoveUnconnectedPois(CityData remainingData, FloodFillGroup floodFillGroup)
        {
            mapIndexes = new Dictionary<int, List<OsmRoute>>();
            foreach (FloodFillGroup.FloodFill floodFill in floodFillGroup.FloodFills)
            {
                Dictionary<int, List<OsmRoute>> floodFillIndexes = new Dictionary<int, List<OsmRoute>>();
                foreach (OsmRoute route in floodFill.MaxConnectedGraph)
                {
                    int index = Math2d.GetPlaneIndex(route.GetPoint());
                    if (mapIndexes.ContainsKey(index))
                    {
                        mapIndexes[index].Add(route);
                    }
                    else
                    {
                        mapIndexes.Add(index, new List<OsmRoute> { route });
                    }

                    if (floodFillIndexes.ContainsKey(index))
                    {
                        floodFillIndexes[index].Add(route);
                    }
                    else
                    {
                        floodFillIndexes.Add(index, new List<OsmRoute> { route });
                    }
                }

                floodFill.Districts.ForEach(d => d.RemoveUnconnectedPois(floodFillIndexes));
            }
            remainingData.poi = remainingData.poi.Where(p => mapIndexes.ContainsKey(Math2d.GetPlaneIndex(p.GetPoint()))).ToArray();
            remainingData.highways = remainingData.highways.Where(p => mapIndexes.ContainsKey(Math2d.GetPlaneIndex(p.GetPoint()))).ToArray();
        }

        /// <summary>
        /// Adds a border_road POI at the first road of pos's cell when that cell has any route with
        /// roadClass &gt;= 0. The id packs x and z, so (25, 0, -50) gives 25 + 50,000,000 =
        /// 50000025.
        /// </summary>
        private void CreateBorderRoadPoi(Vector3 pos, List<OsmPOI> borderPois)
        {
            int index = Math2d.GetPlaneIndex(pos);
            if (mapIndexes.ContainsKey(index))
            {
                OsmRoute route = mapIndexes[index].Where(r => r.roadClass >= 0).FirstOrDefault();
                if (route != null)
                {
                    borderPois.Add(new OsmPOI()
                    {
                        type = "border_road",
                        isBuilding = false,
                        id = (long)(pos.x - 1000000 * pos.z),
                        worldCoordinates = new Vector3[]
                        {
                            mapIndexes[index][0].worldCoordinates[0]
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Probes the map rectangle's edges at gridSize spacing and turns probes that land in road
        /// cells into border POIs. For example, if quadSize were 100 with w = 3, gridSize is 25 and
        /// x takes 13 values from 0 to 300 along the top and bottom edges.
        /// </summary>
        private void CreateBorderRoads(CityData remainingData)
        {
            List<OsmPOI> borderPois = new List<OsmPOI>();
            float totalWidth = w * quadSize;
            float totalHeight = h * quadSize;

            float gridSize = quadSize / BORDER_ROADS_PER_QUAD;
            Vector3 pos = new Vector3();

            for (float x = 0; x <= totalWidth; x += gridSize)
            {
                pos.x = x;
                pos.z = 0;
                CreateBorderRoadPoi(pos, borderPois);
                pos.z = -totalHeight;
                CreateBorderRoadPoi(pos, borderPois);
            }

            // Side edges exclude the corners, which the top/bottom loop already covers.
            for (float z = -4; z > -totalHeight; z -= gridSize)
            {
                pos.x = 0;
                pos.z = z;
                CreateBorderRoadPoi(pos, borderPois);
                pos.x = totalWidth;
                CreateBorderRoadPoi(pos, borderPois);
            }

            // Appends to the existing leftover POIs; duplicate probes in the same cell each add
            // their own POI.
            remainingData.poi = remainingData.poi.ToList().Concat(borderPois).ToArray();
        }
        
        /// <summary>
        /// Collects every tile's leftover POIs and highways into one CityData. Nulls left by
        /// MoveWholeArray are removed, and shared references are de-duplicated with Distinct.
        /// </summary>
        private CityData MergeRemnainingPois(List<CityData> cityDataList)
        {
            List<OsmPOI> remainingPois = new List<OsmPOI>();
            List<OsmRoute> remainingHighways = new List<OsmRoute>();
            Polygon cityArea = Polygon.PolygonWithPoints(new Vector2(0, 0), new Vector2(quadSize * w, 0), new Vector2(quadSize * w, -quadSize * h), new Vector2(0, -quadSize * h));
            for (int i = 0; i < cityDataList.Count; i++)
            {
                remainingPois.AddNullableRange(cityDataList[i].poi);
                remainingHighways.AddNullableRange(cityDataList[i].highways);
            }
            CityData remainingData = new CityData();
            remainingData.highways = remainingHighways.Where(r=>r != null).Distinct().ToArray();
            remainingData.poi = remainingPois.Where(p => p != null).Distinct().ToArray();
            return remainingData;
        }

        /// <summary>
        /// Replaces incident lists for countries that have a popularity override. If no country
        /// incidents came with the data, it adds one entry for the first area's ISO code when an
        /// override exists for that code.
        /// </summary>
        private void OverrideCountryIncidents(DistrictsData districtsData)
        {
            Dictionary<string, IncidentPopularityOverride[]> countryPopularities = IncidentsOverrides.countryPopularities;

            foreach (CountryIncidents country in countryIncidents)
            {
                if (countryPopularities.ContainsKey(country.isoCode))
                {
                    country.incidents = countryPopularities[country.isoCode];
                }
            }

            if (countryPopularities.Count > 0 && countryIncidents.Count == 0 && districtsData != null && !districtsData.areas.IsNullOrEmpty() && countryPopularities.ContainsKey(districtsData.areas[0].isoCode))
            {
                countryIncidents.Add(new CountryIncidents() { isoCode = districtsData.areas[0].isoCode, incidents = countryPopularities[districtsData.areas[0].isoCode] });
            }
        }
    }
}
