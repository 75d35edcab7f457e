/*
 * Builds a playable city map from data tiles, either around the lat/lon fields on Start or over
 * the bounding box of district bounds in GenerateFromCityBounds. GenerateMap creates the tile
 * grid, may start a water loader that runs alongside, waits for the main tile data, then hands off
 * to LoadCityDefinition. That step runs UpdateCityData (coordinates, geometry, city area, roads
 * and traffic), waits for water, builds the water navmesh, passes the data to GameManager, waits
 * for the grid's graphics tiles and raises MapLoaded. The coroutines share posMapper, the grid
 * spans and the waterSet flag, and stop early when the static END_THREADS flag is set. They yield
 * only once about 1/15 s has passed since the last yield.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.pathfinding;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.builder;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.traffic;
using EPPZ.Geometry.AddOns;
using MessagePack;
using Pathfinding;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace com.drarezo.worldmaker
{
    public class CityTileMap : MonoBehaviour
    {
        /// <summary>
        /// Static tile zoom level shared by every instance and used for tile lookups, request
        /// strings, the grid and the position mapper.
        /// </summary>
        public static int ZOOM = 14;
        public float lat;
        public float lon;
        public int gridSpanW;
        public int gridSpanH;
        /// <summary>
        /// Set in GenerateFromCityBounds to MercatorProjection.resolution(ZOOM) squared times the
        /// number of tiles in the grid.
        /// </summary>
        public int gridArea;
        public TileStyle style;
        public TileMode mode;
        public TrafficDisplayMode trafficDisplayMode;
        /// <summary>
        /// Created in UpdateCityData with its origin at the top-left tile. Later read by
        /// UpdateWaterNavMesh and ShowOffroads, so it is only valid after that step.
        /// </summary>
        public WebMercatorMapper posMapper;

        /// <summary>
        /// Assigned only in GenerateFromCityBounds and later passed to the coordinate conversion
        /// and the city area factory in UpdateCityData.
        /// </summary>
        private DistrictsData districtBounds;

        public RoadGraph roadGraph;
        public WorldMakerMaterials worldMaterials;
        public WorldMakerMaterials waterMaterials;
        public CityGeometryBuilder.Options geometryOptions = new CityGeometryBuilder.Options();
        public CityArea cityArea;
        public DataLoader.DataFormat tileFormat;
        public GeoTile topLeftTileDebug;
        private GeoTiling geoTiling = new GeoTiling();
        private GameObject tileGrid;
        public Transform buildingParent;
        public Transform buildingSpecjalParent;

        private TrafficDisplay trafficDisplay;
        private SimpleTrafficGenerator trafficGenerator;
        /// <summary>
        /// Assigned in UpdateTileGrid. LoadCityDefinition polls its GridComplete flag and hands its
        /// tiles to the fire grid.
        /// </summary>
        public TileGrid grid;
        public bool generateAtStart = true;
        private WaterArea waterArea;
        /// <summary>
        /// Set by Init, and true only when both the caller asks for water and the water DLC flag is
        /// on.
        /// </summary>
        private bool spawnWater;
        /// <summary>
        /// Completion flag that LoadCityDefinition waits on. It is set at once when no water is
        /// spawned, or later by the SetWaterPolygon callback.
        /// </summary>
        private bool waterSet;
        /// <summary>
        /// Raised once, at the very end of LoadCityDefinition, after the fire grid has its water
        /// array.
        /// </summary>
        public event LoadedDataDelegate MapLoaded;
        public delegate void LoadedDataDelegate(CityTileMap cityTileMap, CityData cityData, CityArea cityArea, GeoTile tile);

        /// <summary>
        /// Passed to the data load strategy and read after the load completes: the merged city
        /// data, the per-tile list and the load and merge timings that are sent to analytics.
        /// </summary>
        public class LoadedData<T>
        {
            public T merged;
            public List<T> list;
            public string analyticsLabel;
            public long loadMs;
            public long mergeMs;
        }

        private void Awake()
        {
            // Paired with the unsubscribe in OnDestroy so a destroyed map no longer receives layer
            // changes.
            ViewData.LayerVisibilityChanged += HandleLayerChange;
        }

        private void OnDestroy()
        {
            ViewData.LayerVisibilityChanged -= HandleLayerChange;
            // Makes any running map coroutine stop at its next END_THREADS check.
            END_THREADS = true;
        }

        /// <summary>
        /// Static cancellation flag checked after most yields in the loading coroutines.
        /// GenerateMap clears it, and setting it from any instance stops loading for all of them.
        /// </summary>
        public static bool END_THREADS { get; set; }

        /// <summary>
        /// Runs only when generateAtStart is still true, so calling Init first (which clears it)
        /// leaves generation to the caller.
        /// </summary>
        void Start()
        {
            if (!this.generateAtStart)
                return;
            Init();
            var tile = geoTiling.tileForLatLon(this.lat, this.lon, ZOOM);
            StartCoroutine(GenerateMap(tile, GameManager.instance.levelData.spawnedPois));
        }


        /// <summary>
        /// Shows the object and turns off generation on Start, so a caller can Init and then drive
        /// GenerateFromCityBounds itself.
        /// </summary>
        public void Init(bool spawnWater = true)
        {
            gameObject.SetActive(true);
            this.spawnWater = spawnWater && DLCInfo.WATER;
            this.generateAtStart = false;
        }

        /// <summary>
        /// Turns the district bounds into an inclusive range of zoom-14 tiles and starts
        /// GenerateMap from its top-left tile.
        /// </summary>
        public void GenerateFromCityBounds(DistrictsData districtsData, SpawnedPois spawnedPois)
        {
            Debug.Log("!!!!!!!!!!!!!!GenerateFromCityBounds!!!!!!!!!!!!!!!!");
            
            ShowMemoryLogs();
            if(districtsData!=null) Debug.Log("Loading districtsData.name=" + districtsData.name);
            if (districtsData.areas != null)
            {
                if(districtsData.areas.Length > 0) Debug.Log("Loading districtsData.areas[0].Name=" + districtsData.areas[0].Name);
            }
            
            Debug.Log("GenerateFromCityBounds");
            int districtsDataAreasLength = 0;
            if (districtsData != null && districtsData.areas != null)
            {
                districtsDataAreasLength = districtsData.areas.Length;
            }
            Debug.Log("districtsDataAreasLength =" + districtsDataAreasLength);
            // Holds [minLon, minLat, maxLon, maxLat], as built by GetBbox.
            var bbox = this.GetBbox(districtsData.areas);
            // The top-left tile comes from the maximum latitude and minimum longitude, and the end
            // tile from the minimum latitude and maximum longitude. This makes ty grow from start
            // to end.
            GeoTile startTile = geoTiling.tileForLatLon(bbox[3], bbox[0], ZOOM);
            GeoTile endTile = geoTiling.tileForLatLon(bbox[1], bbox[2], ZOOM);
            // The +1 counts both end tiles. For example, startTile (100, 200) and endTile (102,
            // 201) give gridSpanW 3 and gridSpanH 2.
            gridSpanW = (int) (endTile.tx - startTile.tx + 1L);
            gridSpanH = (int) (endTile.ty - startTile.ty + 1L);
            var averageLat = (bbox[3] + bbox[1]) / 2.0f;
            var resolution = MercatorProjection.resolution(ZOOM);
            gridArea = Mathf.RoundToInt(resolution * resolution * gridSpanH * gridSpanW);
            this.districtBounds = districtsData;
            StartCoroutine(GenerateMap(startTile, spawnedPois));
        }

        /// <summary>
        /// Flattens every x and every y of every bound in every area, takes their minimum and
        /// maximum in meters and converts them to degrees. An empty set of coordinates makes LINQ
        /// Min throw InvalidOperationException.
        /// </summary>
        public float[] GetBbox(DistrictBounds[] areas)
        {
            var x = areas.SelectMany(a => a.bounds.SelectMany(b => b.x));
            var minX = x.Min();
            var maxX = x.Max();
            var minLon = MercatorProjection.metersToLon(minX);
            var maxLon = MercatorProjection.metersToLon(maxX);
            var y = areas.SelectMany(a => a.bounds.SelectMany(b => b.y));
            var minY = y.Min();
            var maxY = y.Max();
            var minLat = MercatorProjection.metersToLat(minY);
            var maxLat = MercatorProjection.metersToLat(maxY);
            return new[] {minLon, minLat, maxLon, maxLat};
        }

        /// <summary>
        /// Main loading coroutine. Its steps run in order and each later step relies on state set
        /// by the earlier ones, for example grid in SpawnGrid and waterSet from the water branch.
        /// </summary>
        public IEnumerator GenerateMap(GeoTile topLeftTile, SpawnedPois spawnedPois)
        {
            var timeLastFrame = Time.realtimeSinceStartup;
            // Frame budget in seconds: the code yields a frame only once more than about 66.7 ms
            // have passed since the last yield.
            var timeCheck = 0.06666667f;//FPS30 = 0.033333335f  FPS15 = 0.06666667f
            // Clears any earlier cancellation so a new load can run after a previous map was
            // destroyed.
            END_THREADS = false;
            var loadedData = new LoadedData<CityData>();
            topLeftTileDebug = topLeftTile;
            LoadingProgress.SetProgress(LocalizationEditor.LEManager.Get("text.descriptions.starting_map_generation"), 20);
            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect2) { GC.Collect(); }

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){   yield return null;  timeLastFrame = Time.realtimeSinceStartup;}
            if (END_THREADS) yield break;


            // The grid must exist before LoadCityDefinition, which waits on grid.GridComplete.
            SpawnGrid(topLeftTile);

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect2) { GC.Collect(); }


            // The water loader is started but not awaited. It finishes on its own through
            // SetWaterPolygon, which LoadCityDefinition waits for by polling waterSet.
            if (spawnWater)
            {
                var serialized = MessagePack.MessagePackSerializer.Serialize(new WaterData());
                var waterLoader = new DataLoaderAsync(this, topLeftTile, DataLoader.DataFormat.MSGPACK,
                    new WaterLoadStrategy(SetWaterPolygon, !spawnedPois.waters.IsNullOrEmpty()));
                StartCoroutine(waterLoader.Load());
            }
            else
            {
                this.waterSet = true;
            }

            // The main tile load is awaited. Afterwards loadedData must hold merged data and a
            // non-null list, because both are read below.
            var dataLoader = new DataLoaderAsync(this, topLeftTile, tileFormat,
                new DataLoadStrategy(tileFormat, loadedData));
            yield return dataLoader.Load();
            if (END_THREADS) yield break;

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect2) { GC.Collect(); }


            GameStateManager.instance.GaV4.LogTiming("Worldmaker", loadedData.loadMs * 1000, "tilesLoading", loadedData.analyticsLabel);
            GameStateManager.instance.GaV4.LogTiming(
                "Worldmaker",
                loadedData.mergeMs * 1000,
                "merge",
                string.Empty + loadedData.list.Count);
            // Everything else, from geometry to MapLoaded, happens inside this awaited call.
            yield return LoadCityDefinition(topLeftTile, loadedData.merged, loadedData.list, spawnedPois);

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect2) { GC.Collect(); }
        }

        /// <summary>
        /// Creates the child object that holds the TileGrid, placed slightly forward on z, and
        /// configures it through UpdateTileGrid.
        /// </summary>
        private void SpawnGrid(GeoTile topLeftTile)
        {
            tileGrid = new GameObject("tileGrid");
            tileGrid.transform.SetParent(this.transform, false);
            tileGrid.AddComponent<TileGrid>();
            tileGrid.transform.Translate(new Vector3(0, 0, 0.0015f));
            UpdateTileGrid(topLeftTile);
        }

        /// <summary>
        /// Builds the web service path for one tile. Tile (8800, 5400) gives
        /// "CityDataTile?tx=8800&amp;ty=5400&amp;zoom=14&amp;" followed by the configured filters.
        /// </summary>
        public static string RequestForTile(GeoTile tile)
        {
            return string.Format("CityDataTile?tx={0}&ty={1}&zoom={2}&{3}", tile.tx, tile.ty, CityTileMap.ZOOM,
                                 Config.instance.devConfig.webService.dataTileFilters);
        }
        /// <summary>
        /// Path of a tile kept as a local bytes file; the same tile gives
        /// "data/8800-5400-14.bytes".
        /// </summary>
        public static string RequestForCachedTile(GeoTile tile)
        {
            return string.Format("data/{0}-{1}-{2}.bytes", tile.tx, tile.ty, CityTileMap.ZOOM);
        }

        /// <summary>
        /// Runs after the tile data is loaded: builds the city, waits for water and for
        /// GameManager, adds the water navmesh, waits for the graphics tiles and then raises
        /// MapLoaded.
        /// </summary>
        IEnumerator LoadCityDefinition(GeoTile tile, CityData cityData, List<CityData> cityDataList, SpawnedPois spawnedPois)
        {
            Debug.Log("LoadCityDefinition1");
            // A map with too few roads (fewer than minRoadsCount, or none) is rejected before any
            // processing, and the game returns to the main menu.
            if (cityData.highways == null || cityData.highways.Length < Config.instance.devConfig.cityGeometry.minRoadsCount)
            {
                Debug.LogWarning("Not enough roads in the chosen map. Going back to menu");
                GameStateManager.instance.SetState(new MainMenuState());
                yield break;
            }

            Debug.Log("Parsing data");
            var cityArea = new CoroutineResponse<CityArea>();
            Debug.Log("LoadCityDefinition2");
            // Fills the cityArea response and, through UpdateRoutingData, sets roadGraph.
            yield return UpdateCityData(tile, cityData, cityDataList, cityArea, spawnedPois);
            if (END_THREADS) yield break;

            Debug.Log("LoadCityDefinition3");
            // Needed because the water loader runs alongside; when water is not spawned, waterSet
            // is already true and this loop is skipped.
            while (!waterSet)
                yield return null;

            while (GameManager.instance == null)
                yield return null;

            // Must be assigned before UpdateWaterNavMesh, which adds water districts to
            // this.cityArea.
            this.cityArea = cityArea.responseObject;
            yield return UpdateWaterNavMesh();
            Debug.Log("LoadCityDefinition3a");
            yield return GameManager.instance.SetCityData(this, cityData, cityArea.responseObject, tile);
            if (END_THREADS) yield break;

            Debug.Log("LoadCityDefinition4");

            // The progress value moves just above 99 by the share of tiles still pending. With 10
            // total and 4 current, the label shows [6/10] and the value is 99.6. The try/catch
            // keeps a progress error from ending the wait.
            while (!grid.GridComplete)
            {
                try
                {
                    LoadingProgress.SetProgress(LocalizationEditor.LEManager.Get("text.descriptions.downloading_data_tile") + " [" + (grid.TotalGraphicsTiles - grid.CurrentGraphicTiles) + "/" + grid.TotalGraphicsTiles + "]", (99 + ((grid.TotalGraphicsTiles - grid.CurrentGraphicTiles) / (grid.TotalGraphicsTiles * 1f))));
                }
                catch (Exception e)
                {
                    Debug.LogError("error setting progress: " + e.Message);
                }
                yield return null;
            }

            Debug.Log("LoadCityDefinition5");

            // Runs only once every graphics tile is done, so the fire grid receives the complete
            // set of tiles.
            yield return GameManager.instance.GridsParent.FireGrid.SetWaterArray(grid.allTiles);
            if (END_THREADS) yield break;

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect2) { GC.Collect(); }


            Debug.Log("LoadCityDefinition6");

            if (MapLoaded != null)
                MapLoaded(this, cityData, cityArea.responseObject, tile);
            Debug.Log("LoadCityDefinition7");
        }

        /// <summary>
        /// Callback given to WaterLoadStrategy. Storing the area before raising the flag means
        /// LoadCityDefinition sees the area once waterSet is true.
        /// </summary>
        public void SetWaterPolygon(WaterArea waterArea)
        {
            this.waterArea = waterArea;
            this.waterSet = true;
        }

        /// <summary>
        /// Skips all work when there is no valid water area. Otherwise it adds water districts to
        /// the city area, checks validity again, and then builds and scans a navmesh graph from the
        /// XZ mesh of the total water polygon.
        /// </summary>
        public IEnumerator UpdateWaterNavMesh()
        {
            Debug.Log("UpdateWaterNavMesh1");

            LoadingProgress.SetProgress(LocalizationEditor.LEManager.Get("text.descriptions.processing_water_mesh"), 91);
            if (waterArea == null || !waterArea.IsValid) yield break;
            Debug.Log("UpdateWaterNavMesh2");

            yield return this.cityArea.AddWaterDistricts(this.waterArea, this.posMapper);
            Debug.Log("UpdateWaterNavMesh3");
            if (!waterArea.IsValid) yield break;
            Debug.Log("UpdateWaterNavMesh4");

            // Adds a new NavMeshGraph to the active pathfinder before the navmesh graph is fetched
            // and given a source mesh.
            AstarPath.active.data.AddGraph(typeof(NavMeshGraph));
            var graph = AstarPath.active.data.navmesh;
            Debug.Log("UpdateWaterNavMesh5");

            var meshResponswaterPolygon = new UnityEngineAddOns.MeshRespons();
            yield return UnityEngineAddOns.MeshXZ(waterArea.GetTotalPolygon(), meshResponswaterPolygon, "waterPolygon");
            Debug.Log("UpdateWaterNavMesh6");
            var mesh = meshResponswaterPolygon.mesh;
            graph.sourceMesh = mesh;
            Debug.Log("UpdateWaterNavMesh7");

            // Yields one frame for each progress step of the async scan.
            foreach (var progress in AstarPath.active.ScanAsync(graph))
            {
                yield return null;
            }
            Debug.Log("UpdateWaterNavMesh8");

        }

        /// <summary>
        /// Copies the map's tile settings, the grid spans and the web service flags from config
        /// into the TileGrid, then rebuilds it. tileGrid must already exist.
        /// </summary>
        void UpdateTileGrid(GeoTile tile)
        {
            grid = tileGrid.GetComponent<TileGrid>();
            grid.tileStyle = this.style;
            grid.tileMode = this.mode;
            grid.startTx = tile.tx;
            grid.startTy = tile.ty;
            grid.zoom = CityTileMap.ZOOM;
            grid.quadSize = Config.instance.devConfig.cityGeometry.quadSize;
            // gridSpanW and gridSpanH are computed by GenerateFromCityBounds; when loading starts
            // from Start they keep their serialized values.
            grid.w = gridSpanW;
            grid.h = gridSpanH;
            grid.skipCache = Config.instance.devConfig.webService.skipCache;
            grid.skipBuiltin = Config.instance.devConfig.webService.skipBuiltin;
            grid.UpdateGrid();
        }

        /// <summary>
        /// Logs the managed heap, Mono and engine memory figures, plus the graphics quality level
        /// when the config chain is present, to help diagnose loading failures.
        /// </summary>
        public static void ShowMemoryLogs()
        {
            long usedMem = GC.GetTotalMemory(false);
            Debug.Log("GetTotalMemory=" + usedMem);
            long monoUsedSizeLong = Profiler.GetMonoUsedSizeLong();//The amount of memory that is being used currently.
            Debug.Log("GetMonoUsedSizeLong=" + monoUsedSizeLong);
            long monoHeapSizeLong = Profiler.GetMonoHeapSizeLong();//The size of the Mono heap memory that has been reserved in bytes.
            Debug.Log("GetMonoHeapSizeLong=" + monoHeapSizeLong);
            long totalAllocatedMemoryLong = Profiler.GetTotalAllocatedMemoryLong();//The total amount of memory that the Profiler has detected as being allocated, including both Unity and Mono allocations.
            Debug.Log("GetTotalAllocatedMemoryLong=" + totalAllocatedMemoryLong);
            long totalReservedMemoryLong = Profiler.GetTotalReservedMemoryLong();//The total amount of memory that the engine has reserved. This includes allocated memory, and pools that have been reserved for engine use. It does not contain free swap space caused by memory fragmentation.
            Debug.Log("GetTotalReservedMemoryLong=" + totalReservedMemoryLong);
            long totalUnusedReservedMemoryLong = Profiler.GetTotalUnusedReservedMemoryLong();//Size of reserved but unused memory taken by the engine.
            Debug.Log("GetTotalUnusedReservedMemoryLong=" + totalUnusedReservedMemoryLong);

            // Each link is checked so this can run before the config is fully loaded.
            if (Config.instance != null && Config.instance.playerConfig != null && Config.instance.playerConfig.options != null && Config.instance.playerConfig.options.graphics != null)
            {
                Debug.Log("Config.instance.playerConfig.options.graphics.qualityLevel=" + Config.instance.playerConfig.options.graphics.qualityLevel);
            }
        }

        /// <summary>
        /// Converts the loaded data into world coordinates and runs the builders. It ends with
        /// cityArea filled and roadGraph set, and returns to the menu if the rebuilt road graph is
        /// too small.
        /// </summary>
        IEnumerator UpdateCityData(GeoTile tile, CityData cityData, List<CityData> cityDataList,
            CoroutineResponse<CityArea> cityArea, SpawnedPois spawnedPois)
        {
            var timeLastFrame = Time.realtimeSinceStartup;
            var timeCheck = 0.06666667f;//FPS30 = 0.033333335f  FPS15 = 0.06666667f
            var quadSize = Config.instance.devConfig.cityGeometry.quadSize;

            var coordCreator = new WorldCoordinatesCreator();
            var builder = new CityGeometryBuilder(this);

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){   yield return null;  timeLastFrame = Time.realtimeSinceStartup;}
            if (END_THREADS) yield break;

            // The mapper's origin is the top-left tile's mercator position, with my negated and
            // passed first. Every later toUnitySpace call is relative to this tile.
            posMapper = new WebMercatorMapper(-tile.my, tile.mx, CityTileMap.ZOOM, quadSize);

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){   yield return null;  timeLastFrame = Time.realtimeSinceStartup;}
            if (END_THREADS) yield break;

            LoadingProgress.SetProgress(LocalizationEditor.LEManager.Get("text.descriptions.creating_shapes"), 60);
            // The meters scale depends on the top-left tile's latitude, so one factor is used for
            // the whole grid.
            var metersScaler = MercatorProjection.MetersScaler(tile.lat);
            // Each of the three conversions (city data, district bounds, spawned POIs) has its own
            // try, so a failure is logged with memory figures and the next conversion still runs.
            try
            {
                coordCreator.createWorldCoordinates(cityData, posMapper, metersScaler);
            }
            catch (Exception error)
            {
                Debug.LogError("UpdateCityData catch1");
                int shape_Y_LengthLast = WorldCoordinatesCreator.shape_Y_LengthLast;
                Debug.LogError("shape_Y_LengthLast=" + shape_Y_LengthLast);
                Debug.LogException(error);
                ShowMemoryLogs();
            }

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){   yield return null;  timeLastFrame = Time.realtimeSinceStartup;}
            if (END_THREADS) yield break;

            try
            {
                coordCreator.createWorldCoordinates(districtBounds, posMapper);
            }
            catch (Exception error)
            {
                Debug.LogError("UpdateCityData catch2");
                int shape_Y_LengthLast = WorldCoordinatesCreator.shape_Y_LengthLast;
                Debug.LogError("shape_Y_LengthLast=" + shape_Y_LengthLast);
                Debug.LogException(error);
                ShowMemoryLogs();
            }

            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){    yield return null;   timeLastFrame = Time.realtimeSinceStartup;}
            if (END_THREADS) yield break;

            try
            {
                coordCreator.createWorldCoordinates(spawnedPois, posMapper);
            }
            catch (Exception error)
            {
                Debug.LogError("UpdateCityData catch3");
                int shape_Y_LengthLast = WorldCoordinatesCreator.shape_Y_LengthLast;
                Debug.LogError("shape_Y_LengthLast=" + shape_Y_LengthLast);
                Debug.LogException(error);
                ShowMemoryLogs();
            }

            // The tile just past the bottom-right corner. Tile (100, 200) with spans 3 and 2 gives
            // (103, 202).
            var endTilePlus1 = new GeoTiling().tileForXY(tile.tx + this.gridSpanW, tile.ty + this.gridSpanH, CityTileMap.ZOOM);

            yield return builder.CreateShapes(cityData, posMapper, worldMaterials, geometryOptions, tile, endTilePlus1, metersScaler);
            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){   yield return null;  timeLastFrame = Time.realtimeSinceStartup;}
            if (END_THREADS) yield break;

            // Read only after CreateShapes has finished, because the builder fills them during
            // that call.
            var trafficScalers1 = builder.TrafficScalers1;
            var trafficScalers2 = builder.TrafficScalers2;

            LoadingProgress.SetProgress(LocalizationEditor.LEManager.Get("text.descriptions.processing_areas"), 75);
            Debug.Log("cityAreaFactory.CreateCityArea Start");
            var cityAreaFactory = new CityAreaFactory();
            yield return cityAreaFactory.CreateCityArea(transform, districtBounds, gridSpanW, gridSpanH, worldMaterials, cityDataList, cityArea, spawnedPois);
            if(Time.realtimeSinceStartup - timeLastFrame > timeCheck){ yield return null;timeLastFrame = Time.realtimeSinceStartup;}
            if (END_THREADS) yield break;
            Debug.Log("cityAreaFactory.CreateCityArea End");

            LoadingProgress.SetProgress(LocalizationEditor.LEManager.Get("text.descriptions.calculating_roads"), 90);
            var eta = new Stopwatch();
            eta.Start();
            // Replaces the raw highways with the road graph produced by the city area factory; the
            // road count check is then repeated on that result.
            cityData.highways = cityAreaFactory.RoadGraph;
            eta.Stop();

            if (cityData.highways == null || cityData.highways.Length < Config.instance.devConfig.cityGeometry.minRoadsCount)
            {
                Debug.LogWarning("Not enough roads in the chosen map. Going back to menu");
                GameStateManager.instance.SetState(new MainMenuState());
                yield break;
            }

            yield return UpdateRoutingData(cityData, posMapper, trafficScalers1, trafficScalers2);
            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){       yield return null;     timeLastFrame = Time.realtimeSinceStartup;  }
            if (END_THREADS) yield break;

            // Uses roadGraph, which UpdateRoutingData assigns on its last line, so the order of
            // these two calls matters.
            yield return cityArea.responseObject.AddNavConnectionsToPois(roadGraph.GetNavConnections());
            if(Time.realtimeSinceStartup - timeLastFrame > timeCheck){ yield return null;timeLastFrame = Time.realtimeSinceStartup;}
        }

        /// <summary>
        /// Adds a RoadGraph built from the highways to the pathfinder and scans it. It waits for
        /// nav nodes, sets up the traffic display and optional offroad lines, and only then
        /// publishes the graph in roadGraph.
        /// </summary>
        private IEnumerator UpdateRoutingData(CityData cityData, IPosMapper posMapper,  Dictionary<long, TrafficScaler> trafficScalers1, Dictionary<long, TrafficScaler> trafficScalers2)
        {
            var timeLastFrame = Time.realtimeSinceStartup;
            var timeCheck = 0.06666667f;//FPS30 = 0.033333335f  FPS15 = 0.06666667f
            Debug.Log("UpdateRoutingData part1");

            var pathfinder = AstarPath.active;
            var wayGraph = (RoadGraph)pathfinder.data.AddGraph(typeof(RoadGraph));
            wayGraph.routes = cityData.highways;
            Debug.Log("UpdateRoutingData part2");
            // Unlike the water scan, this loop yields only when the frame budget is used up, so
            // several scan steps can run in one frame.
            foreach (var progress in AstarPath.active.ScanAsync(wayGraph)) {
                if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){  yield return null;   timeLastFrame = Time.realtimeSinceStartup;  }
            }

            Debug.Log("UpdateRoutingData part3");
            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect) { GC.Collect(); }
            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){yield return null; timeLastFrame = Time.realtimeSinceStartup;}

            wayGraph.SetOffroadsTag();
            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect) { GC.Collect(); }
            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck){yield return null; timeLastFrame = Time.realtimeSinceStartup;}


            Debug.Log("UpdateRoutingData part4");

            // Reads the pathfinder's first graph as a RoadGraph; the cast throws if that graph is
            // of another type.
            var graph = (RoadGraph)AstarPath.active.graphs[0];
            Debug.Log("UpdateRoutingData part5");

            // Polls every 0.1 s and does not continue until the graph has at least one nav node.
            while (graph.GetNavNodes().Length == 0)
                yield return new WaitForSeconds(0.1f);


            Debug.Log("UpdateRoutingData part6");
            trafficDisplay = new TrafficDisplay();
            yield return trafficDisplay.Init(graph.GetNavConnections(), trafficScalers1, trafficScalers2);
            // In LIT_JAMS mode the display is initialised but not drawn here.
            if (Config.instance.devConfig.trafficConfig.DisplayMode != WayCongestionDisplayMode.LIT_JAMS)
            {
                trafficDisplay.UpdateDisplay(trafficDisplayMode);
            }
            Debug.Log("UpdateRoutingData part7");

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect) { GC.Collect(); }


            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck) { yield return null; timeLastFrame = Time.realtimeSinceStartup; }
            ShowOffroads(cityData);
            if (Time.realtimeSinceStartup - timeLastFrame > timeCheck) { yield return null; timeLastFrame = Time.realtimeSinceStartup; }

            if (Config.instance.devConfig.optimizationConfig.loadingWithManyGCCollect) { GC.Collect(); }


            // Assigned last, so roadGraph stays at its previous value until routing has finished.
            this.roadGraph = wayGraph;
        }

        /// <summary>
        /// When enabled in config, draws a white line for each route with roadClass 0 or below.
        /// Only the segment from its first to its second point is drawn, and routes with fewer than
        /// two y values are skipped.
        /// </summary>
        private void ShowOffroads(CityData cityData)
        {
            if (!Config.instance.devConfig.cityGeometry.showOffroad)
                return;
            foreach (var route in cityData.highways)
            {
                if (route.roadClass > 0)
                    continue;
                if(route.y==null || route.x==null || route.y.Length<2)
                    continue;
                // toUnitySpace takes y before x, so the first argument is y.
                var from = this.posMapper.toUnitySpace(route.y[0], route.x[0]);
                var to = this.posMapper.toUnitySpace(route.y[1], route.x[1]);
                var lineToAdd = Vectrosity.VectorLine.SetLine3D(Color.white, new[] {from, to});
                lineToAdd.lineWidth = 1f;
                if (Config.instance.devConfig.optimizationConfig.giveNameForGameObjectInCity)
                {
                    lineToAdd.name = "offroad_" + route.id;
                }
                else
                {
                    lineToAdd.name = string.Empty;
                }
                lineToAdd.Draw3D();
                // The lines are parented under PathLineHolder rather than under the map.
                lineToAdd.rectTransform.SetParent(PathLineHolder.instance.transform);
            }
        }

        /// <summary>
        /// Random.Range with int arguments excludes the maximum, so one of the four grid corners is
        /// picked. The grid extends toward negative z, so quad 100 with spans 3 and 2 gives (300,
        /// 0, -200) for case 3.
        /// </summary>
        public Vector3 RandomCorner()
        {
            var quad = Config.instance.devConfig.cityGeometry.quadSize;
            switch (Random.Range(0, 4))
            {
                default:
                case 0: return new Vector3(0, 0, 0);
                case 1: return new Vector3(quad*gridSpanW, 0, 0);
                case 2: return new Vector3(0, 0, -quad*gridSpanH);
                case 3: return new Vector3(quad*gridSpanW, 0, -quad*gridSpanH);
            }
        }

        /// <summary>
        /// Handles only the merged scenes and buildings layers and ignores every other layer.
        /// Merged scenes updates the config flag and re-runs the zoom handler at the camera's
        /// current height so the change takes effect at once.
        /// </summary>
        private void HandleLayerChange(MapLayer layer, bool isEnabled)
        {
            switch (layer)
            {
                case MapLayer.MERGED_SCENES:
                    Config.instance.devConfig.cityGeometry.sceneMergeEnabled = isEnabled;
                    GameManager.instance.CityArea.OnCameraZoomChanged(CameraManager.instance.GameCamera.transform.position.y);
                    break;
                case MapLayer.BUILDINGS:
                {
                    if (this.buildingParent == null)
                    {
                        Debug.LogWarning("Building root not initalized");
                        break;
                    }
                    this.buildingParent.gameObject.SetActive(isEnabled);
                    break;
                }
                default:
                    return;
            }
        }

        /// <summary>
        /// trafficDisplay is created in UpdateRoutingData, so this and the overload below work only
        /// after routing has finished.
        /// </summary>
        public void UpdateTrafficDisplayForRoads(IEnumerable<NavConnection> connections)
        {
            this.trafficDisplay.UpdateDisplay(connections, trafficDisplayMode);
        }
        /// <summary>
        /// Same as above for jam-node connections, also passing whether the update is for a flood.
        /// </summary>
        public void UpdateTrafficDisplayForRoads(Assets.Scripts.General.NiceDictionary<NavConnection, JamNode> connections, bool isFlood)
        {
            this.trafficDisplay.UpdateDisplay(connections, trafficDisplayMode, isFlood);
        }
    }
}
