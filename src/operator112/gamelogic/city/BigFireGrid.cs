/*
 * Runs a cell-based simulation of a large fire over the city map and ties the burning area to
 * incident scenes. Init loads fuel and ignition energy from minigrid data into [x, y] arrays,
 * builds the animation and debug grids, and must run before the other members, since it creates
 * the arrays they index. CustomUpdate, in duty mode, calls UpdateFire about once per game second.
 * UpdateFire moves energy from strong burning cells to neighbours, weighted by wind, and burns
 * fuel. Cells catch fire inside TransferEnergy, which can also start evacuation or burning-car
 * incidents. The UpdateFireMarkers coroutine then groups burning cells by scene, moves each scene
 * to its cluster's centroid, and ends, merges or splits scenes.
 */
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.math;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.visual;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.weather;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Profiling;

namespace com.drarezo.operator112.gamelogic.city
{
    /// <summary>
    /// Registers as an updatable of category LARGE_AREA_SIMULATION; CustomUpdate is the per-frame
    /// entry point and the other public members are queries and edits called by units, scenes and
    /// UI.
    /// </summary>
    public class BigFireGrid : IUpdatable
    {
        private bool wasDebugGridSpawned;
        private MapGridGenerator fireValuesGrid; //debug grid shown when state != HIDE
        /// <summary>
        /// Cells are spawned on demand by SpawnFireBurnCell for each cell that catches fire and its
        /// adjacent cells, and UpdateShader writes three material layers into them.
        /// </summary>
        private MapGridGenerator fireBurnGrid; //grid for burning animation
        /// <summary>
        /// Shown as soon as Init builds it; its cells are spawned and updated by
        /// UpdateExtinguishGridLocally when extinguish counters change.
        /// </summary>
        private MapGridGenerator animatedGrid; //extinguish animations grid

        /// <summary>
        /// The weather arrays are indexed by time, which UpdateWeatherTime sets, to read wind
        /// speed, wind direction and precipitation for each step.
        /// </summary>
        private WeatherForecast weather;
        private int time;

        /// <summary>
        /// Current fire energy of each cell. TransferEnergy and emission raise it, and UpdateFire
        /// sets it to 0 once it drops below EXTINCTION_THRESHOLD. Width and Height are read from
        /// its dimensions.
        /// </summary>
        private double[,] fire;
        /// <summary>
        /// Remaining fuel per cell; emission consumes it at ENERGY_PER_FUEL_UNIT energy per unit,
        /// clamped at 0.
        /// </summary>
        private double[,] fuel;
        /// <summary>
        /// Energy a cell still has to absorb before it ignites; incoming energy is subtracted from
        /// it, and a negative value marks a cell that has ignited, which FireColor and
        /// EvaluateBurningOut rely on.
        /// </summary>
        private double[,] initEnergy;
        /// <summary>
        /// Counter of extinguishing actions on each cell, raised and lowered in pairs by
        /// StartExtinguishingCell and StopExtinguishingCell; any positive value turns on the
        /// extinguish animation.
        /// </summary>
        private int[,] extinguish;
        //cells that cannot store fire
        private bool[,] fireSafe;
        //cells that can accept evacuation spawn
        private bool[,] evacSpawnable;
        /// <summary>
        /// Set once SpawnIncidentInCell has spawned an incident for a cell, so later spawn attempts
        /// for that cell stop early.
        /// </summary>
        private bool[,] somethingSpawned;
        /// <summary>
        /// Set before the burning-car spawn roll, so each fuel-less cell gets at most one roll
        /// until ResetGrid clears it.
        /// </summary>
        private bool[,] burningSpawned;
        /// <summary>
        /// True where a road nav node falls in the same plane bucket as the cell centre;
        /// TransferEnergy only passes energy into such cells.
        /// </summary>
        private bool[,] hasRoad;
        /// <summary>
        /// Allocated only by SetWaterArray; IsInWater, GetClosestWaterCellInRange and IsWaterAround
        /// index it and need that coroutine to have run.
        /// </summary>
        private bool[,] isWater;

        /// <summary>
        /// Maximum breadth-first distance, in cells, that GetPotentialAmountOfGridsThatCanBeBurn
        /// explores from a scene's first tile.
        /// </summary>
        private int AMOUNT_OF_GRID_TO_CHECK_POTENTIAL;

        /// <summary>
        /// Cells currently treated as burning; UpdateFire iterates it, and entries are added by
        /// SpawnFireBurnCell and removed when a cell's fire drops below the extinction threshold.
        /// </summary>
        private List<Vector2Int> burningTiles = new List<Vector2Int>();
        /// <summary>
        /// Tiles already counted toward some scene's burnedGridsCount, so a tile is only counted
        /// once even when clusters are rebuilt.
        /// </summary>
        private List<Vector2Int> usedBurningTiles = new List<Vector2Int>();

        /// <summary>
        /// Untouched copies of the loaded values that ResetGrid copies back into fuel and
        /// initEnergy.
        /// </summary>
        private double[,] initialFuel;
        private double[,] initialInitEnergy;
        /// <summary>
        /// Grid extent in cells, map tile span times cellsPerTile, passed to GridFunctions to bound
        /// neighbour and range queries; for example 20 tiles at 4 cells each give 80.
        /// </summary>
        private int gridSpanW;
        private int gridSpanH;
        private int cellsPerTile;
        /// <summary>
        /// World size of one cell, quadSize divided by cellsPerTile; for example a quad size of 10
        /// with 4 cells per tile gives 2.5.
        /// </summary>
        public float CellSize { get; private set; }
        public List<Vector2Int> BurningTiles { get { return burningTiles; } }
        /// <summary>
        /// CheckTilesToEvacuate looks this many cells away along each axis from a cell that
        /// receives energy.
        /// </summary>
        private const int DISTANCE_TO_EVACUATE = 2;
        public const string BIG_FIRE_INCIDENT_ID = "rep_bigfire";
        /// <summary>
        /// Chance from config compared against Random.value in SpawnIncidentInCell; 0.25 means a
        /// roll succeeds a quarter of the time.
        /// </summary>
        private float SPAWNCHANCE;

        /// <summary>
        /// Maps every cell to the road point nodes inside it, filled once by
        /// InitializeRoadNodesForTiles and used to toggle walkability while a cell burns.
        /// </summary>
        private Dictionary<Vector2Int, IEnumerable<PointNode>> roadNodesForTiles = new Dictionary<Vector2Int, IEnumerable<PointNode>>();
        /// <summary>
        /// fire is only allocated when Init receives minigrid data, so these throw if Init returned
        /// early.
        /// </summary>
        public int Width => fire.GetLength(0);
        public int Height => fire.GetLength(1);

        /// <summary>
        /// Supplies the curves for rain decay, fuel decay and the shader values of burning,
        /// burning-out and burned-out cells.
        /// </summary>
        private BigFireCurvesConfig fireCurves;

        /// <summary>
        /// Current debug view, cycled by ToggleState and used by ColorizeGrid after each simulation
        /// step.
        /// </summary>
        public FireGridViewState State { get; private set; }
        private CityTileMap map;
        public int CellsPerTile => cellsPerTile;
        public static int ZOOM = 18;

        /// <summary>
        /// Alpha shared by the debug colours that FireColor returns.
        /// </summary>
        private static float ALPHA = 0.5f;
        private static Color BURNED_COLOR = new Color(0, 0, 0, ALPHA);
        private static Color SAFE_COLOR = new Color(0, 0, 1, ALPHA);
        private static Color EVAC_COLOR = new Color(0.5f, 0, 1, ALPHA);
        private static Color ERROR_COLOR = new Color(1, 1, 0, ALPHA);
        private static Color NOT_BURNING_COLOR = new Color(0, 1, 0, 0.1f);
        /// <summary>
        /// Game seconds between simulation steps; CustomUpdate counts timeToUpdate down from it.
        /// </summary>
        private static double UPDATE_INTERVAL = 1;
        /// <summary>
        /// These tuning values are defaults that Init replaces with config values;
        /// EXTINCTION_THRESHOLD is static, so Init changes it for every instance.
        /// </summary>
        public float BURNED_OUT_THRESHOLD = 0.5f;
        public static float EXTINCTION_THRESHOLD = 0.01f;
        private double TRANSMISSION_PER_SEC = 0.2f;
        private double ENERGY_PER_FUEL_UNIT = 8;
        private double PROPAGATION_THRESHOLD = 5;
        private double ENERGY_EMISSION_FACTOR = 1;
        private double SLOWDOWN_CAP = 1;
        /// <summary>
        /// When true, the simulation wraps its steps in Profiler samples named after each stage.
        /// </summary>
        public static bool debuginProfiling = false;
        double timeToUpdate = UPDATE_INTERVAL;
        public static event Action StartBurning;
        public static event Action EvacuationIncidentSpawned;
        /// <summary>
        /// Each active fire scene with its world position, which UpdateFireMarkers moves to the
        /// energy-weighted centroid of the scene's cluster.
        /// </summary>
        private Dictionary<Scene, Vector3> bigFireScenes = new Dictionary<Scene, Vector3>();
        /// <summary>
        /// Burning tiles assigned to each scene, rebuilt by every UpdateFireMarkers run and read by
        /// GetNearestCellForScene.
        /// </summary>
        private Dictionary<Scene, List<Vector2Int>> clusters = new Dictionary<Scene, List<Vector2Int>>();
        /// <summary>
        /// Distance between two flame fronts to be treated as one scene
        /// </summary>
        private float SCENE_MERGE_DISTANCE = 1;
        /// <summary>
        /// Distance between two flame fronts to be treated as two scenes
        /// </summary>
        private float SCENE_SPLIT_DISTANCE = 2.5f;
        /// <summary>
        /// AddFire does nothing while this is false unless its caller forces the burn.
        /// </summary>
        public bool BigFireUnlocked;
        /// <summary>
        /// Keeps UpdateFire from starting a second UpdateFireMarkers while one is still yielding
        /// across frames.
        /// </summary>
        bool fireMarkerUpdateInProgress;

        public Incident lastFireIncident { get; private set; }
        public Incident lastEvacuationIncident { get; private set; }

        /// <summary>
        /// Response object that AddFire reuses while an incident is being created, and sets back to
        /// null at the end of the frame after the fire starts.
        /// </summary>
        public CoroutineResponse<Incident> bigFireIncidentLastCreat;

        /// <summary>
        /// Set by SetWaterArray when any processed tile holds a water cell.
        /// </summary>
        public bool HasWaterCell { get; private set; }

        public double[,] CopyInitEnergy()
        {
            return initEnergy.CopyArray();
        }

        /// <summary>
        /// While true, UpdateFire skips both energy transfer and fuel burning, but cells below the
        /// extinction threshold are still put out.
        /// </summary>
        public bool FireSpreadingStopped { get; set; }

        /// <summary>
        /// Reads the tuning values from config first, so they apply even when data is null; then
        /// builds the grids, loads the arrays, and derives fire safety, roads, road nodes and
        /// evacuation cells in that order, since each step reads the results of the earlier ones.
        /// </summary>
        public void Init(Transform parent, CityTileMap map, BigFireCurvesConfig fireCurves, MinigridData data, WeatherForecast weather)
        {
            EXTINCTION_THRESHOLD = Config.instance.devConfig.bigFire.extinctionThreshold;
            BURNED_OUT_THRESHOLD = Config.instance.devConfig.bigFire.burnedOutThreshold;
            TRANSMISSION_PER_SEC = Config.instance.devConfig.bigFire.transmissionPerSec;
            ENERGY_EMISSION_FACTOR = Config.instance.devConfig.bigFire.energyEmissionFactor;
            ENERGY_PER_FUEL_UNIT = Config.instance.devConfig.bigFire.energyPerFuelUnit;
            PROPAGATION_THRESHOLD = Config.instance.devConfig.bigFire.propagationThreshold;
            SPAWNCHANCE = Config.instance.devConfig.bigFire.spawnChance;
            SLOWDOWN_CAP = Config.instance.devConfig.bigFire.slowdownCap;
            AMOUNT_OF_GRID_TO_CHECK_POTENTIAL = Config.instance.devConfig.bigFire.amountOfGridToCheckPotential;
            SCENE_SPLIT_DISTANCE = Config.instance.devConfig.bigFire.sceneSplitDistance;
            SCENE_MERGE_DISTANCE = Config.instance.devConfig.bigFire.sceneMergeDistance;
            this.fireCurves = fireCurves;
            // Without data no arrays are allocated; UpdateFire then returns at once, but members
            // that index the arrays directly would throw.
            if (data == null)
            {
                Debug.LogError("158 data == null");
                Debug.LogWarning("No minigrid data to initialize fires");
                return;
            }
            //debug grid
            if (Config.instance.devConfig.bigFire.spawnDebugGrid)
            {
                // The debug value grid only exists when spawnDebugGrid is set, and
                // ShowGridForViewState and ColorizeGrid check the same flag before using it.
                fireValuesGrid = new MapGridGenerator.Builder()
                    .SetCellsPerTile(data.resolution)
                    .SetPrefabName("MapGridValueCell")
                    .Build();
                fireValuesGrid.Init(parent, map, true, true, "fireDebug");
            }

            //burn grid
            fireBurnGrid = new MapGridGenerator.Builder()
                .SetCellsPerTile(data.resolution)
                .SetPrefabName("MapGridBurnCell")
                .Build();
            fireBurnGrid.Init(parent, map, false, true, "fireAnimation");

            //extinguish grid
            animatedGrid = new MapGridGenerator.Builder()
                .SetCellsPerTile(data.resolution)
                .SetPrefabName("MapGridAnimatedCell")
                .Build();
            animatedGrid.Init(parent, map, false, false, "fireExtinguishing");
            animatedGrid.ShowGrid();

            // The jagged source holds rows, so its inner length becomes the x size and its row
            // count the y size; 3 rows of 5 values give a [5, 3] grid, the same shape as the
            // transposed fuel array.
            this.fire = new double[data.fireFuel[0].Length, data.fireFuel.Length];
            this.extinguish = new int[data.fireFuel[0].Length, data.fireFuel.Length];
            this.fuel = data.fireFuel.ToMultidimensionalTransposedArray();
            this.initEnergy = data.fireInitEnergy.ToMultidimensionalTransposedArray();
            fireSafe = new bool[fuel.GetLength(0), fuel.GetLength(1)];
            evacSpawnable = new bool[fuel.GetLength(0), fuel.GetLength(1)];
            somethingSpawned = new bool[fuel.GetLength(0), fuel.GetLength(1)];
            burningSpawned = new bool[fuel.GetLength(0), fuel.GetLength(1)];
            hasRoad = new bool[fuel.GetLength(0), fuel.GetLength(1)];
            // A cell is fire-safe when it has no fuel and a non-negative initEnergy; the loops
            // stop one short of each bound, so the last column and row keep the default false.
            for (int x = 0; x < fuel.GetLength(0) - 1; x++)
            {
                for (int y = 0; y < fuel.GetLength(1) - 1; y++)
                {
                    if (fuel[x, y] <= 0 && initEnergy[x, y] >= 0)
                        fireSafe[x, y] = true;
                    else
                        fireSafe[x, y] = false;
                }
            }
            // Loaded again rather than shared with fuel and initEnergy, so that ResetGrid has the
            // original values after the simulation has changed those arrays.
            initialFuel = data.fireFuel.ToMultidimensionalTransposedArray();
            initialInitEnergy = data.fireInitEnergy.ToMultidimensionalTransposedArray();
            this.weather = weather;
            this.map = map;
            this.cellsPerTile = data.resolution;
            gridSpanW = map.gridSpanW * cellsPerTile;
            gridSpanH = map.gridSpanH * cellsPerTile;
            CellSize = (float)Config.instance.devConfig.cityGeometry.quadSize / cellsPerTile;
            // Needs CellSize, which is set just above, and must finish before
            // InitializeRoadNodesForTiles and before any energy transfer.
            FillHasRoadArray(map.roadGraph, CellSize);
            // Uses the first A* graph as the road graph to find the point nodes inside each cell.
            InitializeRoadNodesForTiles(data.fireFuel[0].Length, data.fireFuel.Length, (RoadGraph)AstarPath.active.graphs[0]);
            // Runs last because it reads fireSafe, which the loop above fills.
            ReinitEvacCells();
        }

        /// <summary>
        /// Buckets every road nav node by its plane index at cell resolution, then marks each cell
        /// whose centre falls in an occupied bucket.
        /// </summary>
        private void FillHasRoadArray(RoadGraph roadGraph, float resolution)
        {
            float start = Time.realtimeSinceStartup;
            HashSet<int> result = new HashSet<int>();
            foreach (var node in roadGraph.GetNavNodes())
            {
                int newId = Math2d.GetPlaneIndex(node.position, resolution);
                if (!result.Contains(newId))
                    result.Add(newId);
            }
            for (int x = 0; x < hasRoad.GetLength(0); x++)
            {
                for (int y = 0; y < hasRoad.GetLength(1); y++)
                {
                    var center = FireGridCellCenter(new Vector2(x, y));
                    int planeIndex = Math2d.GetPlaneIndex(center, resolution);
                    if (result.Contains(planeIndex))
                        hasRoad[x, y] = true;
                    else
                        hasRoad[x, y] = false;
                }
            }
        }

        /// <summary>
        /// Divides by CellSize and truncates toward zero, negating y; for example (5, -7.5) with
        /// CellSize 2.5 gives (2, 3).
        /// </summary>
        public Vector2Int VectorToGridIndex(Vector2 position)
        {
            return new Vector2Int((int)(position.x / CellSize), (int)((-position.y / CellSize)));
        }

        /// <summary>
        /// Out-of-bounds cells count as dry; isWater must be allocated by SetWaterArray first.
        /// </summary>
        public bool IsInWater(Vector2Int vector2)
        {
            return isWater.InBounds(vector2.x, vector2.y) ? isWater[vector2.x, vector2.y] : false;
        }

        public bool HasRoad(Vector2Int vector2)
        {
            // Coordinates are taken as absolute values first, so (-3, 2) reads cell (3, 2).
            vector2 = new Vector2Int(Mathf.Abs(vector2.x), Mathf.Abs(vector2.y));
            return hasRoad.InBounds(vector2.x, vector2.y) ? hasRoad[vector2.x, vector2.y] : false;
        }

        /// <summary>
        /// Coroutine that copies each in-map tile's water mask into the global grid and yields
        /// after any tile that pushes real time past 30 ms since the last yield, spreading the work
        /// over frames.
        /// </summary>
        public IEnumerator SetWaterArray(List<CityTileMaterial> cityTileMaterials)
        {
            float start = Time.realtimeSinceStartup;
            float total = Time.realtimeSinceStartup;
            isWater = new bool[fuel.GetLength(0), fuel.GetLength(1)];
            foreach (var tileMaterial in cityTileMaterials)
            {
                // Tiles outside the map span have no place in the grid and are skipped.
                if (tileMaterial.Ix < 0 || tileMaterial.Iy < 0 || tileMaterial.Ix >= map.gridSpanW || tileMaterial.Iy >= map.gridSpanH)
                    continue;
                bool[,] waterArray = tileMaterial.GetWaterArray(cellsPerTile);
                int ix = (int)tileMaterial.Ix;
                int iy = (int)tileMaterial.Iy;
                for (int x = 0; x < waterArray.GetLength(0); x++)
                {
                    for (int y = 0; y < waterArray.GetLength(1); y++)
                    {
                        // Offsets the tile by its index and flips y within the tile; with a 4-cell
                        // tile at (2, 1), local (1, 0) writes isWater[9, 4] from waterArray[1, 3].
                        isWater[ix * cellsPerTile + x, iy * cellsPerTile + y] = waterArray[x, waterArray.GetLength(1) - 1 - y];

                        if (waterArray[x, y])
                            HasWaterCell = true;
                    }
                }
                if (Time.realtimeSinceStartup - start > 0.03f)
                {
                    yield return null;
                    start = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>
        /// Marks the cell of each building point of interest as an evacuation spawn cell, but only
        /// when the cell is in the grid and fire-safe; it only sets flags, so ResetGrid clears them
        /// first.
        /// </summary>
        private void ReinitEvacCells()
        {
            List<IObjectOnMap> buildings = GameManager.instance.CityArea.GetPoisOfType(PoiType.BUILDING);
            Debug.LogFormat("Fire grid processes {0} buildings", buildings == null ? "(null)" : "" + buildings.Count);
            foreach (var building in buildings)
            {
                if (building == null)
                {
                    continue;
                }
                Vector3 point = building.GetPoint();
                Vector2Int position = FireGridCell(point);
                if (evacSpawnable.InBounds(position.x, position.y) && fireSafe[position.x, position.y])
                    evacSpawnable[position.x, position.y] = true;
            }
        }

        public void UpdateWeatherForecast(WeatherForecast weather)
        {
            this.weather = weather;
        }
        public void UpdateWeatherTime(int time)
        {
            this.time = time;
        }

        /// <summary>
        /// Restores fuel and initEnergy to their loaded values, clears extinguish counters and
        /// spawn flags, and rebuilds evacuation cells; fire values, burningTiles and scenes are not
        /// touched here.
        /// </summary>
        public void ResetGrid()
        {
            for (int x = 0; x < initialFuel.GetLength(0); x++)
            {
                for (int y = 0; y < initialFuel.GetLength(1); y++)
                {
                    fuel[x, y] = initialFuel[x, y];
                }
            }

            for (int x = 0; x < initialInitEnergy.GetLength(0); x++)
            {
                for (int y = 0; y < initialInitEnergy.GetLength(1); y++)
                {
                    initEnergy[x, y] = initialInitEnergy[x, y];
                }
            }
            for (int x = 0; x < extinguish.GetLength(0); x++)
            {
                for (int y = 0; y < extinguish.GetLength(1); y++)
                {
                    extinguish[x, y] = 0;
                }
            }
            for (int x = 0; x < evacSpawnable.GetLength(0); x++)
            {
                for (int y = 0; y < evacSpawnable.GetLength(1); y++)
                {
                    // Clears evacuation cells before ReinitEvacCells adds the building
                    // cells.
                    evacSpawnable[x, y] = false;
                }
            }
            for (int x = 0; x < somethingSpawned.GetLength(0); x++)
            {
                for (int y = 0; y < somethingSpawned.GetLength(1); y++)
                {
                    somethingSpawned[x, y] = false;
                }
            }
            for (int x = 0; x < burningSpawned.GetLength(0); x++)
            {
                for (int y = 0; y < burningSpawned.GetLength(1); y++)
                {
                    burningSpawned[x, y] = false;
                }
            }
            ReinitEvacCells();
        }

        /// <summary>
        /// Maps wind speed to a value between -1 and 1 with atan; 5 m/s gives atan(1) times 2 over
        /// pi, which is 0.5.
        /// </summary>
        static double ForceToTransmission(double windMs)
        {
            return System.Math.Atan(windMs * 0.2f) * 2 / System.Math.PI;
        }

        /// <summary>
        /// Returns four neighbour weights, each 1 plus the wind share along that axis, in the order
        /// index 0 to 3 that UpdateFire sends to x+1, x-1, y+1 and y-1.
        /// </summary>
        public static double[] GetTransmissionTable(WeatherForecast weather, int time)
        {
            float windMs = weather.windSpeed[time];
            //wind direction relative to from north, transformed from degrees to radians
            float rad = weather.windDir[time] * Mathf.PI / 180;
            // sinOfDirection holds the cosine and cosOfDirection the sine of the angle; the table
            // uses them as such. For 90 degrees and 5 m/s the weights come out as 1.5, 0.5, 1 and
            // 1.
            float sinOfDirection = (float)(System.Math.Cos(rad));
            float cosOfDirection = (float)(System.Math.Sin(rad));
            double[] data = new[] {
                System.Math.Max(0, 1 + ForceToTransmission (cosOfDirection * windMs)), //N
                System.Math.Max(0, 1 + ForceToTransmission (-cosOfDirection * windMs)), //S
                System.Math.Max(0, 1 + ForceToTransmission (-sinOfDirection * windMs)), //W
                System.Math.Max(0, 1 + ForceToTransmission (sinOfDirection * windMs)) //E
            };
            return data;
        }

        public void UpdateFire(double dt)
        {
            if (fire == null)
                return;
            if (debuginProfiling)
                Profiler.BeginSample("updateFire");
            // The weights are divided by their sum, so the four shares add up to the transferred
            // energy; with 1.5, 0.5, 1 and 1 the sum is 4.
            double[] transmissionTable = GetTransmissionTable(weather, time);
            double totalTransmission = transmissionTable.Sum();
            var propagation = 0.0;
            // Rain factor clamped to 0..1 that scales transferred energy; a factor of 0 stops
            // spreading but not burning.
            float rain = Mathf.Clamp01(fireCurves.EvaluateDecayRain(weather.precipitation[time]));
            if (debuginProfiling)
                Profiler.BeginSample("update.m1");
            // Computed once before the loop, so cells removed during the loop do not change it;
            // with 10 burning cells and a cap of 1 it is 10.
            float slowdown = Mathf.Pow(burningTiles.Count, (float)SLOWDOWN_CAP);
            for (var i = 0; i < burningTiles.Count; ++i)
            {
                var x = burningTiles[i].x;
                var y = burningTiles[i].y;
                var energy = fire[x, y];
                // Cells below the threshold are zeroed and removed; the index steps back because
                // removal shifts the next cell into position i.
                if (energy < EXTINCTION_THRESHOLD)
                {
                    if (debuginProfiling)
                        Profiler.BeginSample("turnOffFire");
                    fire[x, y] = 0;
                    RemoveBurningTile(burningTiles[i]);
                    --i;
                    if (debuginProfiling)
                        Profiler.EndSample();
                }
                else
                {
                    // Only cells with at least PROPAGATION_THRESHOLD energy spread; weaker cells
                    // only keep burning their fuel.
                    if (energy >= PROPAGATION_THRESHOLD)
                    {
                        if (debuginProfiling)
                            Profiler.BeginSample("transferEnergy");
                        if (!FireSpreadingStopped)
                        {
                            // Fraction of the cell's energy sent out this step; with 0.2
                            // transmission and slowdown 10 it is 0.08, so 20 energy with rain 1
                            // and dt 1 sends 1.6.
                            var energyFactorToKeep = (1 - TRANSMISSION_PER_SEC) / slowdown;
                            var transferEnergy = rain * energy * dt * energyFactorToKeep;
                            propagation += transferEnergy;
                            fire[x, y] -= transferEnergy;

                            // With weights 1.5, 0.5, 1 and 1, the 1.6 sent splits into 0.6, 0.2,
                            // 0.4 and 0.4.
                            TransferEnergy(x + 1, y, transferEnergy * transmissionTable[0] / totalTransmission);
                            TransferEnergy(x - 1, y, transferEnergy * transmissionTable[1] / totalTransmission);
                            TransferEnergy(x, y + 1, transferEnergy * transmissionTable[2] / totalTransmission);
                            TransferEnergy(x, y - 1, transferEnergy * transmissionTable[3] / totalTransmission);
                        }
                        if (debuginProfiling)
                            Profiler.EndSample();
                    }
                    if (!FireSpreadingStopped)
                    {
                        if (debuginProfiling)
                            Profiler.BeginSample("updateBurningCell");
                        // The decay factor comes from the fuel before this step and multiplies the
                        // fire energy per second, while emission, the square root of energy times
                        // fuel, feeds it; energy 20 and fuel 5 emit 10 and cut fuel by 10/8 to
                        // 3.75.
                        var fuelConsumption = fireCurves.EvaluateDecayFuel((float)fuel[x, y]);
                        var emission = System.Math.Sqrt(System.Math.Max(energy, 0) * fuel[x, y]) * ENERGY_EMISSION_FACTOR * dt;
                        fuel[x, y] = System.Math.Max(fuel[x, y] - emission / ENERGY_PER_FUEL_UNIT, 0);
                        fire[x, y] = fire[x, y] * System.Math.Pow(fuelConsumption, dt) + emission;
                        if (debuginProfiling)
                            Profiler.EndSample();
                    }
                }
            }
            if (debuginProfiling)
                Profiler.EndSample();
            if (debuginProfiling)
                Profiler.BeginSample("fireMarketUpdate");
            // The marker update runs as a coroutine that may span several frames, so a new one
            // starts only after the previous one finishes.
            if (!fireMarkerUpdateInProgress)
                CoroutineRunner.instance.StartCoroutine(UpdateFireMarkers());
            if (debuginProfiling)
                Profiler.EndSample();
            if (debuginProfiling)
                Profiler.EndSample();
        }

        /// <summary>
        /// Assigns burning tiles to their nearest scene, moves scenes to their clusters' centroids,
        /// ends scenes with no burning energy, merges scenes that came too close, and spawns split
        /// scenes for far cells; it yields while scenes end and spawn.
        /// </summary>
        private IEnumerator UpdateFireMarkers()
        {
            // Returns before setting the in-progress flag, so with no scenes each UpdateFire call
            // just checks again.
            if (bigFireScenes.Count == 0) yield break;
            fireMarkerUpdateInProgress = true;
            clusters = new Dictionary<Scene, List<Vector2Int>>();
            foreach (Scene scene in bigFireScenes.Keys)
            {
                clusters[scene] = new List<Vector2Int>();
            }
            //clusters creation
            foreach (Vector2Int tile in burningTiles)
            {
                Scene sceneToUpdate = null;
                float distance = -1;
                foreach (KeyValuePair<Scene, Vector3> scene in bigFireScenes)
                {
                    float newDistance = Vector3.Distance(FireGridCellCenter(new Vector2(tile.x, tile.y)), scene.Value);
                    if (newDistance < distance || distance == -1)
                    {
                        sceneToUpdate = scene.Key;
                        distance = newDistance;
                    }
                }
                if (clusters.ContainsKey(sceneToUpdate))
                {
                    // The first time any scene sees a tile, it counts toward that scene's burned
                    // total, and the scene's burnable potential is measured once, from that first
                    // tile.
                    if (!usedBurningTiles.Contains(tile))
                    {
                        usedBurningTiles.Add(tile);
                        sceneToUpdate.burnedGridsCount++;
                        if (sceneToUpdate.amountOfGridsThatCanBeBurn == 0)
                        {
                            sceneToUpdate.amountOfGridsThatCanBeBurn += GetPotentialAmountOfGridsThatCanBeBurn(new PotentialTileToFire(tile.x, tile.y, 0));
                        }
                    }
                    clusters[sceneToUpdate].Add(tile);
                }
            }
            List<Scene> scenesToRemove = new List<Scene>();
            List<SceneToAddSpec> scenesToAdd = new List<SceneToAddSpec>();
            // Each cluster's centroid is weighted by fire energy; tiles (2, 3) at 10 and (4, 3) at
            // 30 give (3.5, 3).
            foreach (KeyValuePair<Scene, List<Vector2Int>> cluster in clusters)
            {
                Scene scene = cluster.Key;
                double baricenterX = 0;
                double baricenterY = 0;
                double weightSum = 0;
                foreach (Vector2Int tile in cluster.Value)
                {
                    double weight = fire[tile.x, tile.y];
                    baricenterX += tile.x * weight;
                    baricenterY += tile.y * weight;
                    weightSum += weight;
                }
                // A cluster with no energy, including one with no tiles, means that scene's fire
                // is out, so the scene is ended below.
                if (weightSum == 0)
                {
                    scenesToRemove.Add(scene);
                    continue;
                }
                double meanX = baricenterX / weightSum;
                double meanY = baricenterY / weightSum;
                bigFireScenes[scene] = FireGridCellCenter(new Vector2((float)meanX, (float)meanY));
                Vector3 positionToSplit = Vector3.zero;
                // Picks the last cell farther than SCENE_SPLIT_DISTANCE from the centroid as the
                // place for a new scene of the same incident; Vector3.zero stands for no such
                // cell, and at most one split is added per scene per run.
                foreach (Vector2Int cell in cluster.Value)
                {
                    Vector3 cellCenter = FireGridCellCenter(cell);
                    float distanceToBaricenter = Vector3.Distance(cellCenter, bigFireScenes[scene]);
                    if (distanceToBaricenter > SCENE_SPLIT_DISTANCE)
                    {
                        positionToSplit = cellCenter;
                    }
                }
                if (positionToSplit != Vector3.zero)
                {
                    scenesToAdd.Add(new SceneToAddSpec
                    {
                        position = positionToSplit,
                        owingIncident = scene.incident
                    });
                }
            }
            // When the removed scene is the incident's only scene, the incident is marked solved
            // and its pending scenes are dropped before the scene ends.
            foreach (Scene scene in scenesToRemove)
            {
                bigFireScenes.Remove(scene);
                if (scene.incident.scenes.Count == 1)
                {
                    scene.IncidentScene.solveType = IncidentScene.SolveType.SOLVED;
                    scene.incident.scenesToSpawn.Clear();
                }
                yield return scene.SceneEnd(IncidentScene.SolveType.SOLVED);
            }
            // Pushes each centroid to the scene's tag so its marker moves there.
            foreach (KeyValuePair<Scene, Vector3> bigFire in bigFireScenes)
            {
                bigFire.Key.tag.desiredPosition = bigFire.Value;
            }
            //Merge big fires
            if (bigFireScenes.Count > 1)
            {
                List<List<Scene>> scenesToMerge = new List<List<Scene>>();
                List<Scene> bigFireKeys = bigFireScenes.Keys.ToList();
                for (int i = 0; i < bigFireKeys.Count; i++)
                {
                    for (int j = i + 1; j < bigFireKeys.Count; j++)
                    {
                        if (Vector3.Distance(bigFireScenes[bigFireKeys[i]], bigFireScenes[bigFireKeys[j]]) < SCENE_MERGE_DISTANCE)
                        {
                            scenesToMerge.Add(new List<Scene> { bigFireKeys[i], bigFireKeys[j] });
                        }
                    }
                }
                for (int i = 0; i < scenesToMerge.Count; i++)
                {
                    for (int j = 0; j < scenesToMerge[i].Count; j++)
                    {
                        // Runs k from the end so removing a joined group does not skip the groups
                        // after it.
                        for (int k = scenesToMerge.Count - 1; k > i; k--)
                        {
                            if (scenesToMerge[k].Contains(scenesToMerge[i][j]))
                            {
                                scenesToMerge[i] = scenesToMerge[i].Union(scenesToMerge[k]).ToList();
                                scenesToMerge.Remove(scenesToMerge[k]);
                            }
                        }
                    }
                }
                foreach (List<Scene> scenes in scenesToMerge)
                {
                    if (scenes.Count == 0)
                    {
                        Debug.LogError("Fire scenes requested merge for no scenes");
                        continue;
                    }
                    if (scenes.Count == 1)
                    {
                        Debug.LogErrorFormat("Fire scenes requested merge for single scene at {0}", scenes[0].transform.position);
                        continue;
                    }
                    // The merged scene belongs to the first scene's incident and sits at the mean
                    // x and z of the group, with y set to 0.
                    Incident newOwner = scenes[0].incident;
                    int count = 0;
                    float xSum = 0;
                    float zSum = 0;
                    for (int i = scenes.Count - 1; i >= 0; i--)
                    {
                        xSum += bigFireScenes[scenes[i]].x;
                        zSum += bigFireScenes[scenes[i]].z;
                        count++;
                    }
                    Vector3 position = new Vector3(xSum / count, 0, zSum / count);

                    CoroutineResponse<Scene> resultScene = new CoroutineResponse<Scene>();
                    // If no scene is created the group is left as it was and may be merged again
                    // in a later run.
                    yield return CreateBigFireScene(newOwner, position, resultScene);
                    if (resultScene.responseObject == null)
                        continue;
                    bigFireScenes.Add(resultScene.responseObject, position);
                    // The new scene takes the sum of burned counts and the largest potential, and
                    // every old scene is ended as merged, marking its incident merged when it was
                    // the only scene.
                    for (int i = scenes.Count - 1; i >= 0; i--)
                    {
                        resultScene.responseObject.burnedGridsCount += scenes[i].burnedGridsCount;
                        resultScene.responseObject.amountOfGridsThatCanBeBurn = Mathf.Max(resultScene.responseObject.amountOfGridsThatCanBeBurn, scenes[i].amountOfGridsThatCanBeBurn);
                        bigFireScenes.Remove(scenes[i]);
                        if (scenes[i].incident.scenes.Count == 1)
                        {
                            scenes[i].IncidentScene.solveType = IncidentScene.SolveType.MERGED;
                            scenes[i].incident.scenesToSpawn.Clear();
                        }
                        yield return scenes[i].SceneEnd(IncidentScene.SolveType.MERGED);
                    }
                }
            }
            //Add new big fires (split / merge)
            foreach (SceneToAddSpec newScene in scenesToAdd)
            {
                CoroutineResponse<Scene> resultScene = new CoroutineResponse<Scene>();
                yield return CreateBigFireScene(newScene.owingIncident, newScene.position, resultScene);
                if (resultScene.responseObject != null)
                    bigFireScenes.Add(resultScene.responseObject, newScene.position);
            }
            fireMarkerUpdateInProgress = false;
        }

        /// <summary>
        /// Breadth-first search from the given tile over in-bounds, non-fire-safe 4-neighbours up
        /// to AMOUNT_OF_GRID_TO_CHECK_POTENTIAL steps away, counting every visited cell including
        /// the start; with a limit of 1 and four burnable neighbours the result is 5.
        /// </summary>
        private int GetPotentialAmountOfGridsThatCanBeBurn(PotentialTileToFire burningTile)
        {
            Color color = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
            bool[,] visitedGrids = new bool[fuel.GetLength(0), fuel.GetLength(1)];
            int amountOfPotentialGridsToBurn = 0;

            Queue<PotentialTileToFire> grids = new Queue<PotentialTileToFire>();
            visitedGrids[burningTile.x, burningTile.y] = true;

            grids.Enqueue(burningTile);
            while (grids.Count != 0)
            {
                amountOfPotentialGridsToBurn++;
                burningTile = grids.Dequeue();

                var neighboursTiles = GetNeighboursOfGridThatCanBeBurn(burningTile);
                foreach (PotentialTileToFire neighbour in neighboursTiles)
                {
                    // Marking a cell as visited when it is queued, rather than when it is taken
                    // out, keeps each cell from being counted twice.
                    if (visitedGrids[neighbour.x, neighbour.y] == false && neighbour.distanceFromStart <= AMOUNT_OF_GRID_TO_CHECK_POTENTIAL)
                    {
                        visitedGrids[neighbour.x, neighbour.y] = true;
                        // When the debug tile grid exists, each explored cell is painted in this
                        // search's single random colour.
                        if (GameManager.instance.GridsParent.FireTileDebugGrid != null)
                            GameManager.instance.GridsParent.FireTileDebugGrid.ColorizeGrid(neighbour.x, neighbour.y, color);
                        grids.Enqueue(neighbour);
                    }
                }
            }

            return amountOfPotentialGridsToBurn;
        }

        /// <summary>
        /// Builds the four axis neighbours one step further from the start and drops any that are
        /// outside the grid or fire-safe.
        /// </summary>
        private List<PotentialTileToFire> GetNeighboursOfGridThatCanBeBurn(PotentialTileToFire grid)
        {
            List<PotentialTileToFire> neighbours = new List<PotentialTileToFire>();

            //add all neighbours
            neighbours.Add(new PotentialTileToFire(grid.x - 1, grid.y, grid.distanceFromStart + 1));
            neighbours.Add(new PotentialTileToFire(grid.x + 1, grid.y, grid.distanceFromStart + 1));
            neighbours.Add(new PotentialTileToFire(grid.x, grid.y - 1, grid.distanceFromStart + 1));
            neighbours.Add(new PotentialTileToFire(grid.x, grid.y + 1, grid.distanceFromStart + 1));

            //delete tiles that cannot be burn
            for (int i = neighbours.Count - 1; i >= 0; i--)
            {
                if (fireSafe.InBounds(neighbours[i].x, neighbours[i].y))
                {
                    if (fireSafe[neighbours[i].x, neighbours[i].y])
                        neighbours.RemoveAt(i);
                }
                else
                {
                    neighbours.RemoveAt(i);
                }
            }
            return neighbours;
        }

        /// <summary>
        /// Cell coordinates plus the breadth-first depth used to stop the search.
        /// </summary>
        struct PotentialTileToFire
        {
            public PotentialTileToFire(int x, int y, int distanceFromStart)
            {
                this.x = x;
                this.y = y;
                this.distanceFromStart = distanceFromStart;
            }

            public int x;
            public int y;
            public int distanceFromStart;
        }

        /// <summary>
        /// Generates an incident instance from the big fire id, then spawns it, with the spawned
        /// incident written into the given response.
        /// </summary>
        private IEnumerator CreateBigFireIncident(CoroutineResponse<Incident> resultIncident)
        {
            CoroutineResponse<IncidentInstance> resultInstance = new CoroutineResponse<IncidentInstance>();
            yield return GameManager.instance.IncidentsGenerator.NewIncidentByID(BIG_FIRE_INCIDENT_ID, resultInstance);
            yield return GameManager.instance.IncidentSpawner.SpawnIncident(resultInstance.responseObject, resultIncident);
        }

        /// <summary>
        /// Spawns a bigfire scene for the incident at the position; a null scene is logged as a
        /// warning and left without an interaction, otherwise the scene gets an interaction bound
        /// to this grid.
        /// </summary>
        private IEnumerator CreateBigFireScene(Incident owingIncident, Vector3 position, CoroutineResponse<Scene> sceneResult)
        {
            yield return owingIncident.SpawnSceneById("bigfire", sceneResult, false, position);
            if (sceneResult.responseObject == null)
            {
                Debug.LogWarning("Bigfire will not start outside duty");
                yield break;
            }
            sceneResult.responseObject.SceneInteraction = new BigfireSceneInteration(this);
        }

        ///<summary>
        ///Transfer enrgy between cells only if the cell has fuel.
        ///</summary>
        private void TransferEnergy(int ix, int iy, double transferEnergy)
        {
            if (debuginProfiling)
                Profiler.BeginSample("transferEnergy");
            if (initEnergy.InBounds(ix, iy) && hasRoad.InBounds(ix, iy) && hasRoad[ix, iy])
            {
                if (fuel[ix, iy] > 0)
                {
                    // Every transfer into a fuelled road cell also triggers the evacuation check
                    // around it.
                    initEnergy[ix, iy] -= transferEnergy;
                    if (debuginProfiling)
                        Profiler.BeginSample("checkTilesToEvacuate");
                    CheckTilesToEvacuate(ix, iy);
                    if (debuginProfiling)
                        Profiler.EndSample();
                    // The overflow becomes fire, so initEnergy 3 hit by 5 ends at -2 and adds 2
                    // fire. An already burning cell sits at -0.0001, so later transfers add that
                    // much plus the full amount to its fire.
                    if (initEnergy[ix, iy] < 0)
                    {
                        fire[ix, iy] += -initEnergy[ix, iy];
                        initEnergy[ix, iy] = -0.0001f;       // sign is an important information, can't be 0
                        Vector2Int position = new Vector2Int(ix, iy);
                        // The Contains check keeps a cell that is already burning from being added
                        // to the list a second time.
                        if (!burningTiles.Contains(position))
                        {
                            if (debuginProfiling)
                                Profiler.BeginSample("spawnBurnCell");
                            SpawnFireBurnCell(position);
                            if (debuginProfiling)
                                Profiler.EndSample();
                        }
                    }
                }
                else if (fuel[ix, iy] <= 0 && initEnergy[ix, iy] >= 0 && !burningSpawned[ix, iy])
                {
                    burningSpawned[ix, iy] = true;
                    CoroutineRunner.instance.StartCoroutine(SpawnIncidentInCell("rep_burningcar", ix, iy, SPAWNCHANCE));
                }
            }
            if (debuginProfiling)
                Profiler.EndSample();
        }

        /// <summary>
        /// Records the burning tile and spawns burn animation cells for it and its adjacent cells.
        /// </summary>
        private void SpawnFireBurnCell(Vector2Int pos)
        {
            if (debuginProfiling)
                Profiler.BeginSample("spawnGrid.Book");
            AddBurningTile(pos);

            if (debuginProfiling)
                Profiler.EndSample();
            if (debuginProfiling)
                Profiler.BeginSample("spawnGrid.Spawn");
            fireBurnGrid.GetOrSpawnCell(pos.x, pos.y);
            if (debuginProfiling)
                Profiler.EndSample();
            if (debuginProfiling)
                Profiler.BeginSample("spawnGrid.spawnAdjacent");
            foreach (Vector2Int cell in GridFunctions.GetAdjacentCells(pos, gridSpanW, gridSpanH))
            {
                fireBurnGrid.GetOrSpawnCell(cell.x, cell.y);
            }
            if (debuginProfiling)
                Profiler.EndSample();
        }

        private void AddBurningTile(Vector2Int pos)
        {
            if (debuginProfiling)
                Profiler.BeginSample("burningTiles.Add");
            burningTiles.Add(pos);
            if (debuginProfiling)
                Profiler.EndSample();
            // With affectRoadGraph enabled, road nodes in a burning cell become unwalkable until
            // RemoveBurningTile restores them.
            if (Config.instance.devConfig.bigFire.affectRoadGraph)
                ToggleRoadsForTile(pos, false);
        }

        /// <summary>
        /// Sets walkability on every road point node mapped to the cell; cells without an entry are
        /// left alone.
        /// </summary>
        public void ToggleRoadsForTile(Vector2Int pos, bool walkable)
        {
            if (roadNodesForTiles.ContainsKey(pos))
                foreach (var point in roadNodesForTiles[pos])
                {
                    if (point != null)
                        point.Walkable = walkable;
                }
        }

        /// <summary>
        /// Returns null when the cell has no road point nodes.
        /// </summary>
        public PointNode GetFirstPointNode(Vector2Int pos)
        {
            if (roadNodesForTiles.ContainsKey(pos) && roadNodesForTiles[pos] != null && roadNodesForTiles[pos].Count() > 0)
                return roadNodesForTiles[pos].First();
            return null;
        }

        private void RemoveBurningTile(Vector2Int pos)
        {
            burningTiles.Remove(pos);
            if (Config.instance.devConfig.bigFire.affectRoadGraph)
                ToggleRoadsForTile(pos, true);
        }

        /// <summary>
        /// Called once from Init with the x and y sizes, so every cell gets an entry;
        /// Dictionary.Add throws if a cell is added twice.
        /// </summary>
        void InitializeRoadNodesForTiles(int length, int width, RoadGraph graph)
        {
            Debug.Log("InitializeRoadNodesForTiles");
            for (int x = 0; x < length; x++)
            {
                for (int y = 0; y < width; y++)
                {
                    Vector3 cellCenter = GridFunctions.GetCellCenter(x, y, CellSize);
                    var pointNodes = graph.GetPointNodesForCubeTile(cellCenter, CellSize);
                    roadNodesForTiles.Add(new Vector2Int(x, y), pointNodes);
                }
            }
        }

        /// <summary>
        /// Looks at the four cells exactly DISTANCE_TO_EVACUATE steps away along the axes; each
        /// spawnable one gets an evacuation spawn attempt and loses its flag, so it gets only one
        /// attempt even when the roll fails.
        /// </summary>
        private void CheckTilesToEvacuate(int ix, int iy)
        {
            List<int[]> cellsToTransferEnergy = new List<int[]>
            {
                new int[] { ix + DISTANCE_TO_EVACUATE, iy},
                new int[] { ix - DISTANCE_TO_EVACUATE, iy },
                new int[] { ix, iy + DISTANCE_TO_EVACUATE},
                new int[] { ix, iy - DISTANCE_TO_EVACUATE }
            };
            foreach (var cell in cellsToTransferEnergy)
            {
                var cx = cell[0];
                var cy = cell[1];
                if (evacSpawnable.InBounds(cx, cy) && evacSpawnable[cx, cy] == true)
                {
                    CoroutineRunner.instance.StartCoroutine(SpawnIncidentInCell(Config.instance.devConfig.bigFire.evacuationIncidentId, cx, cy, SPAWNCHANCE));
                    evacSpawnable[cx, cy] = false;
                }
            }
        }

        /// <summary>
        /// Rolls the spawn chance first, then skips cells that already spawned something; the spawn
        /// point is the path nearest the cell centre and must pass CanSpawnAt.
        /// </summary>
        private IEnumerator SpawnIncidentInCell(string incidentId, int x, int y, float spawnChance)
        {
            if (spawnChance > UnityEngine.Random.value)
            {
                if (somethingSpawned.InBounds(x, y) && somethingSpawned[x, y] == true)
                {
                    yield break;
                }
                Vector3 position = IncidentLocation.GetNearestPath(FireGridCellCenter(new Vector2(x, y)));
                if (IncidentLocation.CanSpawnAt(position))
                {
                    CoroutineResponse<IncidentInstance> resultInstance = new CoroutineResponse<IncidentInstance>();
                    CoroutineResponse<Incident> spawnedIncident = new CoroutineResponse<Incident>();
                    yield return GameManager.instance.IncidentsGenerator.NewIncidentByID(incidentId, resultInstance);
                    yield return GameManager.instance.IncidentSpawner.SpawnIncident(resultInstance.responseObject, spawnedIncident, position);
                    // The cell is marked once the spawn has run, whether or not an incident came
                    // back.
                    if (somethingSpawned.InBounds(x, y))
                        somethingSpawned[x, y] = true;
                    // Only a non-null evacuation incident, matched by id ignoring case, is stored
                    // and announced through EvacuationIncidentSpawned.
                    if (incidentId.Equals(Config.instance.devConfig.bigFire.evacuationIncidentId, StringComparison.OrdinalIgnoreCase) && spawnedIncident.responseObject != null)
                    {
                        lastEvacuationIncident = spawnedIncident.responseObject;
                        EvacuationIncidentSpawned?.Invoke();
                    }
                }
                yield break;
            }
        }

        public void ToggleState()
        {
            State = ToggleNextGridViewState(State);
            ShowGridForViewState(State);
        }

        /// <summary>
        /// Cycles HIDE, FUEL, INIT_ENERGY, FIRE, EXTINGUISH and back to HIDE; an unknown state logs
        /// a warning and returns HIDE.
        /// </summary>
        public FireGridViewState ToggleNextGridViewState(FireGridViewState currentState)
        {
            switch (currentState)
            {
                case FireGridViewState.HIDE:
                    return FireGridViewState.FUEL;
                case FireGridViewState.FUEL:
                    return FireGridViewState.INIT_ENERGY;
                case FireGridViewState.INIT_ENERGY:
                    return FireGridViewState.FIRE;
                case FireGridViewState.FIRE:
                    return FireGridViewState.EXTINGUISH;
                case FireGridViewState.EXTINGUISH:
                    return FireGridViewState.HIDE;
                default:
                    Debug.LogWarning("No next state for fire grid state " + currentState);
                    return FireGridViewState.HIDE;
            }
        }

        public void ShowGridForViewState(FireGridViewState state)
        {
            if (wasDebugGridSpawned)
            {
                wasDebugGridSpawned = true;
                fireValuesGrid.SpawnAllCells();
            }
            // Shows the debug grid for any state but HIDE, then colours it for that state.
            if (Config.instance.devConfig.bigFire.spawnDebugGrid)
            {
                if (state == FireGridViewState.HIDE)
                    fireValuesGrid.HideGrid();
                else
                    fireValuesGrid.ShowGrid();
            }

            ColorizeGrid(state);
        }

        /// <summary>
        /// Checks in order: ignited with no fire is drawn black; ignited with fire uses the heatmap
        /// at 0.5 plus fire/200, so 40 gives 0.7; evacuation cells are yellow if fire-safe, else
        /// purple; fire-safe cells are blue; a negative extinguish counter is yellow; anything else
        /// is faint green.
        /// </summary>
        Color FireColor(int x, int y)
        {
            double iniEnergy = initEnergy[x, y];
            var fireVal = fire[x, y];
            if (iniEnergy < 0 && fireVal <= 0)        // burned out
            {
                return BURNED_COLOR;
            }
            else if (iniEnergy <= 0 && fireVal > 0)  // finished the blowtorch
            {
                return Heatmap.fractionToColor(0.5f + (float)fireVal / 200f, ALPHA);
            }
            else if (evacSpawnable[x, y])
            {
                if (fireSafe[x, y])
                {
                    return ERROR_COLOR;
                }
                else
                {
                    return EVAC_COLOR;
                }
            }
            else
            {
                if (fireSafe[x, y])
                {
                    return SAFE_COLOR;
                }
                else
                {
                    if (extinguish[x, y] < 0)
                        return ERROR_COLOR;
                    return NOT_BURNING_COLOR;
                }
            }
        }

        /// <summary>
        /// HIDE has no case, so nothing is recoloured; fuel and initEnergy are scaled by 100 and
        /// extinguish by 5 for the heatmap.
        /// </summary>
        void ColorizeGrid(FireGridViewState grid)
        {
            switch (grid)
            {
                case FireGridViewState.FIRE:
                    if (Config.instance.devConfig.bigFire.spawnDebugGrid)
                        fireValuesGrid.Colorize(FireColor);
                    if (Config.instance.devConfig.fireParameters.debugFireValues)
                        fireValuesGrid.UpdateValues((int x, int y) => (float?)fire[x, y]);
                    break;

                case FireGridViewState.FUEL:
                    if (Config.instance.devConfig.bigFire.spawnDebugGrid)
                        fireValuesGrid.Colorize((x, y) => Heatmap.fractionToColor((float)fuel[x, y] / 100));
                    if (Config.instance.devConfig.fireParameters.debugFireValues)
                        fireValuesGrid.UpdateValues((int x, int y) => (float?)fuel[x, y]);
                    break;

                case FireGridViewState.INIT_ENERGY:
                    if (Config.instance.devConfig.bigFire.spawnDebugGrid)
                        fireValuesGrid.Colorize((x, y) => Heatmap.fractionToColor((float)initEnergy[x, y] / 100));
                    if (Config.instance.devConfig.fireParameters.debugFireValues)
                        fireValuesGrid.UpdateValues((int x, int y) => (float?)initEnergy[x, y]);
                    break;
                case FireGridViewState.EXTINGUISH:
                    if (Config.instance.devConfig.bigFire.spawnDebugGrid)
                        fireValuesGrid.Colorize((x, y) => Heatmap.fractionToColor((float)extinguish[x, y] / 5));
                    if (Config.instance.devConfig.fireParameters.debugFireValues)
                        fireValuesGrid.UpdateValues((int x, int y) => (float?)extinguish[x, y]);
                    break;
            }
        }

        /// <summary>
        /// Supplies the burned-out curve for the third shader layer written by UpdateShader.
        /// </summary>
        private float IsBurnedout(int x, int y)
        {
            if (debuginProfiling)
                Profiler.EndSample();
            var result = EvaluateBurningOut(x, y, fireCurves.EvaluateBurnedout);
            if (debuginProfiling)
                Profiler.EndSample();
            return result;
        }

        /// <summary>
        /// Supplies the burning-out curve for the second shader layer written by UpdateShader.
        /// </summary>
        private float IsBurningOut(int x, int y)
        {
            if (debuginProfiling)
                Profiler.EndSample();
            var result = EvaluateBurningOut(x, y, fireCurves.EvaluateBurningOut);
            if (debuginProfiling)
                Profiler.EndSample();
            return result;
        }

        /// <summary>
        /// Returns the curve of the cell's fire only for in-bounds, non-fire-safe cells that have
        /// ignited and have fuel at or below BURNED_OUT_THRESHOLD; with a threshold of 0.5, fuel
        /// 0.3 qualifies. Every other cell gets 0.
        /// </summary>
        private float EvaluateBurningOut(int x, int y, Func<float, float> evaluateFunc)
        {
            if (fuel.InBounds(x, y) && initEnergy.InBounds(x, y) && fire.InBounds(x, y))
            {
                if (fireSafe[x, y])
                    return 0;
                var ie = initEnergy[x, y];
                var fu = fuel[x, y];
                if (ie <= 0 && fu <= BURNED_OUT_THRESHOLD)
                {
                    var fi = (float)fire[x, y];
                    return evaluateFunc.Invoke(fi);
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs only in duty mode, and the timer only counts down while something burns, so the
        /// first step after ignition comes a full interval later.
        /// </summary>
        public void CustomUpdate()
        {
            if (GameManager.instance.GameMode != GameMode.DUTY)
                return;
            if (burningTiles.Count > 0)
            {
                timeToUpdate -= TimeController.GameTimeDelta;
                if (timeToUpdate < 0)
                {
                    // The remaining time is negative, so the step length includes the overshoot;
                    // -0.2 gives dt 1.2, and the timer restarts at a full interval.
                    UpdateFire(UPDATE_INTERVAL - timeToUpdate);
                    timeToUpdate = UPDATE_INTERVAL;
                    ColorizeGrid(State);
                    UpdateShader();

                    // Iterates from the end so indices stay valid if a unit leaves unitList during
                    // the loop.
                    for (int i = GameManager.instance.unitList.Count - 1; i >= 0; i--)
                    {
                        var u = GameManager.instance.unitList[i];

                        Vector2Int unitCell = FireGridCell(u.transform.position);
                        // A unit standing on a burning cell takes damage, and an idle unit that
                        // can extinguish and has fire in one of the four adjacent cells is given
                        // an extinguish task.
                        if (GetFire(unitCell) > 0)
                        {
                            u.TakeBurningDamage(this);
                        }
                        if (u.CanExtinguish() && GetMaxAdjacentFire(unitCell) > 0 && u.IsExecutingTask == false)
                        {
                            u.EnqueueExtinguishFireTask(GameManager.instance.GridsParent.FireGrid, u.transform.position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only updates while the fire map layer is visible, writing fire, burning-out and
        /// burned-out values into the first, second and third layers.
        /// </summary>
        public void UpdateShader()
        {
            if (ViewData.layerVisibility[MapLayer.FIRE])
            {
                fireBurnGrid.SetMaterialTransform((x, y, mt) =>
                {
                    ShaderUtils.SetMaterialPropsInTiledShader(fire, fireCurves.EvaluateFire, x, y, mt.targetValues);
                });
                fireBurnGrid.SetMaterialTransform((x, y, mt) =>
                {
                    ShaderUtils.SetMaterialPropsInTiledShader(IsBurningOut, x, y, mt.targetValues);
                }, 1);
                fireBurnGrid.SetMaterialTransform((x, y, mt) =>
                {
                    ShaderUtils.SetMaterialPropsInTiledShader(IsBurnedout, x, y, mt.targetValues);
                }, 2);
            }
        }

        public UpdateCategory GetUpdateCategory()
        {
            return UpdateCategory.LARGE_AREA_SIMULATION;
        }

        /// <summary>
        /// Sets the cell's initEnergy to 0 and its fire to the given value, starts the burn
        /// animation, then creates the incident and its first scene at the cell centre.
        /// StartBurning is raised even when no scene was created.
        /// </summary>
        internal IEnumerator AddFire(int px, int py, float fireValue = 10f, bool forceBurn = false)
        {
            if (!BigFireUnlocked && !forceBurn)
                yield break;
            if (!fire.InBounds(px, py))
            {
                Debug.LogWarningFormat("Index {0},{1} is not in fire grid", px, py);
                yield break;
            }
            initEnergy[px, py] = 0;
            fire[px, py] = fireValue;
            Vector2Int v2i = new Vector2Int(px, py);
            SpawnFireBurnCell(v2i);
            Vector3 cellCenter = FireGridCellCenter(new Vector2(px, py));

            // Reuses the shared response while an earlier creation is still pending, and clears it
            // one frame end after the fire starts.
            if (bigFireIncidentLastCreat == null)
                bigFireIncidentLastCreat = new CoroutineResponse<Incident>();
            var resultIncident = bigFireIncidentLastCreat;
            yield return CreateBigFireIncident(resultIncident);
            var bigFireIncident = resultIncident.responseObject;
            lastFireIncident = bigFireIncident;
            CoroutineResponse<Scene> resultScene = new CoroutineResponse<Scene>();
            yield return CreateBigFireScene(bigFireIncident, cellCenter, resultScene);

            if (resultScene.responseObject != null)
                bigFireScenes.Add(resultScene.responseObject, cellCenter);
            StartBurning?.Invoke();
            yield return new WaitForEndOfFrame();
            bigFireIncidentLastCreat = null;
        }

        public Vector2Int FireGridCell(Vector3 position)
        {
            return GridFunctions.GetCell(position, CellSize);
        }

        public Vector3 FireGridCellCenter(Vector2 cellCoordinates)
        {
            return GridFunctions.GetCellCenter(cellCoordinates, CellSize);
        }

        public IEnumerable<Vector2Int> FireGridCellsInRange(Vector2Int cellCoordinates, int range)
        {
            return GridFunctions.GetCellsInRange(cellCoordinates, range, gridSpanW, gridSpanH);
        }

        private float GetValue(Vector2Int cellCoordinates, double[,] collection)
        {
            return GetValue(cellCoordinates.x, cellCoordinates.y, collection);
        }

        /// <summary>
        /// Cells outside the grid read as 0, so edge cells see no fire beyond the border.
        /// </summary>
        private float GetValue(int x, int y, double[,] collection)
        {
            if (x >= collection.GetLength(0) || y >= collection.GetLength(1) || x < 0 || y < 0)
            {
                return 0;
            }
            return (float)collection[x, y];
        }

        /// <summary>
        /// No bounds check here: out-of-range coordinates throw IndexOutOfRangeException.
        /// </summary>
        private void IncreaseValue(Vector2Int cellCoordinates, double[,] collection, double value)
        {
            collection[cellCoordinates.x, cellCoordinates.y] += value;
        }

        private void DecreaseValue(Vector2Int cellCoordinates, double[,] collection, double value)
        {
            collection[cellCoordinates.x, cellCoordinates.y] -= value;
        }


        public float GetFire(Vector2Int cellCoordinates)
        {
            return GetValue(cellCoordinates, fire);
        }

        /// <summary>
        /// Only the four axis neighbours count, not the cell itself or its diagonals.
        /// </summary>
        public float GetMaxAdjacentFire(Vector2Int cellCoordinates)
        {
            int x = cellCoordinates.x;
            int y = cellCoordinates.y;
            return Math.Max(Math.Max(GetValue(x + 1, y, fire), GetValue(x - 1, y, fire)), Math.Max(GetValue(x, y + 1, fire), GetValue(x, y - 1, fire)));
        }

        public float GetFuel(Vector2Int cellCoordinates)
        {
            return GetValue(cellCoordinates, fuel);
        }

        public float GetInitEnergy(Vector2Int cellCoordinates)
        {
            return GetValue(cellCoordinates, initEnergy);
        }

        public void IncreaseInitEnergy(Vector2Int cellCoordinates, double value)
        {
            IncreaseValue(cellCoordinates, initEnergy, value);
        }

        public void DecreaseFire(Vector2Int cellCoordinates, double value)
        {
            DecreaseValue(cellCoordinates, fire, value);
        }


        /// <summary>
        /// A counter rather than a flag, so two extinguishers on one cell keep the animation on
        /// until both stop.
        /// </summary>
        public void StartExtinguishingCell(Vector2Int cellCoordinates)
        {
            extinguish[cellCoordinates.x, cellCoordinates.y] += 1; //increment it
            UpdateExtinguishGridLocally(cellCoordinates.x, cellCoordinates.y);
        }

        public void StopExtinguishingCell(Vector2Int cellCoordinates)
        {
            extinguish[cellCoordinates.x, cellCoordinates.y] -= 1; //decrement it
            UpdateExtinguishGridLocally(cellCoordinates.x, cellCoordinates.y);
        }

        public void AddFuel(Vector2Int cellCoordinates, double value)
        {
            IncreaseValue(cellCoordinates, fuel, value);
        }

        /// <summary>
        /// Refreshes the 3x3 block around the cell; each cell's main material and first child, the
        /// smoke, get 1 where the counter is positive and 0 otherwise, and cells that return null
        /// are skipped.
        /// </summary>
        public void UpdateExtinguishGridLocally(int x, int y)
        {
            for (int currX = x - 1; currX <= x + 1; currX++)
            {
                for (int currY = y - 1; currY <= y + 1; currY++)
                {
                    GridCell gridCell = animatedGrid.GetOrSpawnCell(currX, currY);
                    if (gridCell == null)
                        continue;
                    MpbTransform extinguish = (MpbTransform)gridCell;
                    ShaderUtils.SetMaterialPropsInTiledShader(this.extinguish, (i => i <= 0 ? 0 : 1), currX, currY, extinguish.targetValues);
                    MpbTransform smoke = extinguish.Childs[0];
                    ShaderUtils.SetMaterialPropsInTiledShader(this.extinguish, (i => i <= 0 ? 0 : 1), currX, currY, smoke.targetValues);
                }
            }
        }

        public static void VerifyHandlers()
        {
            VerifyEventHandlers.VerifyUnhooked(StartBurning, "StartBurning");
        }

        /// <summary>
        /// Searches rings at distance 1 up to maxRange around the start cell and returns the first
        /// cell with no fire that is not ignored, or null; the start cell itself is not tested, and
        /// ignore may be null.
        /// </summary>
        public Vector2Int? FindSafeCell(Vector3 startingPosition, int maxRange, List<Vector2Int> ignore = null)
        {
            Vector2Int start = GridFunctions.GetCell(startingPosition, CellSize);
            for (int range = 1; range <= maxRange; range++)
            {
                IEnumerable<Vector2Int> firstRing = GridFunctions.GetCellsOnDistance(start, range, gridSpanW, gridSpanH);
                ListShuffle.Shuffle(firstRing.ToList());
                foreach (Vector2Int v in firstRing)
                {
                    if (!ignore.IsNullOrEmpty() && ignore.Contains(v))
                        continue;
                    if (GetFire(v) <= 0)
                        return v;
                }
            }
            return null;
        }

        public void ShowGrid()
        {
            if (fireBurnGrid != null)
                fireBurnGrid.ShowGrid();
            else
                Debug.LogError("1407 fireBurnGrid == null");
        }

        public void HideGrid()
        {
            if (fireBurnGrid != null)
                fireBurnGrid.HideGrid();
            else
                Debug.LogError("1415 fireBurnGrid == null");
        }

        /// <summary>
        /// Drops banned cells, falling back to every burning cell when none remain, and takes the
        /// cell with the largest negated distance, which is the closest; when burningTiles is
        /// empty, FirstOrDefault gives cell (0, 0).
        /// </summary>
        public Vector3 GetNearestBurningCell(Vector3 v, List<Vector2Int> bannedPositions)
        {
            var filteredBurningTiles = burningTiles.Where(c => !bannedPositions.Contains(c));
            Vector2Int result = filteredBurningTiles == null || filteredBurningTiles.Count() == 0 ?
                burningTiles.AnyMaxBy(id => -(FireGridCellCenter(id) - v).magnitude).FirstOrDefault() :
                filteredBurningTiles.AnyMaxBy(id => -(FireGridCellCenter(id) - v).magnitude).FirstOrDefault();
            return FireGridCellCenter(result);
        }

        /// <summary>
        /// Uses the scene's cluster from the last marker update when it has tiles; otherwise
        /// searches all burning cells around the scene's transform, and position is not used.
        /// </summary>
        public Vector3 GetNearestBurningCellFromScene(Scene scene, Vector3 position, List<Vector2Int> bannedPositions)
        {
            Vector2Int cell = FireGridCell(position);
            if (clusters.ContainsKey(scene) && !clusters[scene].IsNullOrEmpty())
                return GetNearestCellForScene(scene, cell, bannedPositions);
            else
                return GetNearestBurningCell(scene.transform.position, bannedPositions);
        }

        /// <summary>
        /// Returns the cluster cell closest in squared grid distance, or the scene's own position
        /// when every cell is banned.
        /// </summary>
        public Vector3 GetNearestCellForScene(Scene scene, Vector2Int position, List<Vector2Int> bannedPositions)
        {
            var filteredBurningTiles = clusters[scene].Where(c => !bannedPositions.Contains(c));
            if (filteredBurningTiles == null || filteredBurningTiles.Count() == 0)
                return scene.transform.position;

            return FireGridCellCenter(filteredBurningTiles.AnyMinBy(cell => (position - cell).sqrMagnitude).FirstOrDefault());
        }

        /// <summary>
        /// Returns the first scene of that incident in dictionary order, or null.
        /// </summary>
        public Scene GetSceneForIncident(Incident incident)
        {
            foreach (KeyValuePair<Scene, Vector3> s in bigFireScenes)
            {
                if (s.Key.incident == incident)
                    return s.Key;
            }
            return null;
        }

        /// <summary>
        /// Compares transform positions, not the stored centroids, and returns null when there are
        /// no scenes.
        /// </summary>
        public Scene GetNearestBurningScene(Vector3 position)
        {
            Scene scene = null;
            float distance = float.MaxValue;
            foreach (KeyValuePair<Scene, Vector3> s in bigFireScenes)
            {
                float newDistance = Vector3.SqrMagnitude(s.Key.transform.position - position);
                if (newDistance < distance)
                {
                    distance = newDistance;
                    scene = s.Key;
                }
            }
            return scene;
        }

        /// <summary>
        /// Converts the distance to a cell range by rounding, so 10 with CellSize 2.5 gives 4. It
        /// checks the start cell, then cells by distance, yielding after every 101 dry cells, and
        /// leaves the result unset when no water is found.
        /// </summary>
        public IEnumerator GetClosestWaterCellInRange(Vector3 position, float maxDistance, CoroutineResponse<Vector3?> result)
        {
            int range = Mathf.RoundToInt(maxDistance / CellSize);
            Vector2Int startingCell = FireGridCell(position);
            int counter = 0;
            if (isWater[startingCell.x, startingCell.y])
            {
                result.responseObject = FireGridCellCenter(new Vector2(startingCell.x, startingCell.y));
                yield break;
            }
            foreach (Vector2Int cell in GridFunctions.GetCellsInRangeSorted(startingCell, range, gridSpanW, gridSpanH))
            {
                if (isWater[cell.x, cell.y])
                {
                    result.responseObject = FireGridCellCenter(new Vector2(cell.x, cell.y));
                    break;
                }
                counter++;
                if (counter > 100)
                {
                    yield return null;
                    counter = 0;
                }
            }
        }

        /// <summary>
        /// True when the cell at the position or any adjacent cell is water.
        /// </summary>
        public bool IsWaterAround(Vector3 position)
        {
            Vector2Int cell = FireGridCell(position);
            if (isWater[cell.x, cell.y])
                return true;
            foreach (Vector2Int neighbour in GridFunctions.GetAdjacentCells(cell, gridSpanW, gridSpanH))
            {
                if (isWater[neighbour.x, neighbour.y])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Positions outside the grid count as not fire-safe.
        /// </summary>
        public bool IsFireSafe(Vector3 position)
        {
            Vector2Int cell = FireGridCell(position);
            if (fireSafe.InBounds(cell.x, cell.y) && fireSafe[cell.x, cell.y] == true)
                return true;
            return false;
        }
    }
}
