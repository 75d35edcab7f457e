/*
 * Keeps a lazily filled 2D array of search cells over the city map and lets each unit drive the
 * cell it stands on. Init sizes the arrays, then builds two index sets: cells holding a road
 * navigation node and cells holding a water point. GetCellsForIncident spawns the cells around a
 * marker that pass the road or water filter and registers them as active. CustomUpdate runs unit
 * searching loops on spawned cells, resolves facility-queued cells and refreshes every active
 * cell's visuals. Grid x follows world x; grid y follows negative world z.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using com.drarezo.operator112.units;

namespace com.drarezo.operator112.UI
{
    using System.Linq;
    using utilities.extensions;
    using utilities.math;

    public class SearchGrids : IUpdatable
    {
        private MapGridGenerator gridGenerator;
        /// <summary>
        /// Indexed [x][y], gridWidth by gridHeight; a slot stays null until GetSearchCollider
        /// spawns its cell.
        /// </summary>
        private SearchGrid[][] searchColliders;
        /// <summary>
        /// Parallel flags marking which searchColliders slots hold a spawned cell, checked before a
        /// slot is used because unspawned slots are null.
        /// </summary>
        private bool[][] searchCollidersExists;
        private int gridWidth;
        private int gridHeight;
        public float GridSize;
        
        /// <summary>
        /// Every cell spawned so far, each added once; nothing in this class removes entries.
        /// </summary>
        private List<SearchGrid> activeSearchCollider = new List<SearchGrid>();
        /// <summary>
        /// Resolved once per CustomUpdate each; as a set, a cell added twice is still resolved once
        /// per frame.
        /// </summary>
        public HashSet<SearchGrid> gridsToSolveByFacility = new HashSet<SearchGrid>();

        public SearchGrids()
        {
            gridGenerator = new MapGridGenerator.Builder()
                                                .SetPrefabName("MapGridSearchCell")
                                                .SetGridSpacing(Singleton<Config>.instance
                                                                                 .devConfig.incidents
                                                                                 .searchSpaceBetweanSearch)
                                                .Build();
        }

        /// <summary>
        /// Maps plane index to the first road navigation node found in that cell; later nodes with
        /// the same index are skipped.
        /// </summary>
        public Dictionary<int, Vector3> PositionByIndex { get; private set; }
        /// <summary>
        /// Only cells that contain at least one marker or polygon point are listed, not every cell
        /// a polygon covers.
        /// </summary>
        public HashSet<int> WaterIndexes { get; private set; }

        /// <summary>
        /// Must run before the other methods: it fills GridSize, which both Calculate calls depend
        /// on, so they come last. The child found below is looked up by the same name passed to
        /// gridGenerator.Init.
        /// </summary>
        public void Init(CityTileMap cityGameObject, Transform gridsParent)
        {
            Debug.Log("InitSearchGrid1");
            gridWidth = cityGameObject.gridSpanW * gridGenerator.CellsPerTile;
            gridHeight = cityGameObject.gridSpanH * gridGenerator.CellsPerTile;

            gridGenerator.Init(gridsParent, cityGameObject, spawnCells: false, hideGrid: false, "searchGrid");
            GridSize = gridGenerator.CellSize;
            Debug.Log("InitSearchGrid2");
            var searchGridParent = gridsParent.Find("searchGrid").gameObject;
            searchGridParent.AddComponent<SearchGridParent>();
            
            Debug.Log("InitSearchGrid3");
            searchColliders = new SearchGrid [gridWidth] [];
            for (int i = 0; i < gridWidth; i++)
            {
                searchColliders[i] = new SearchGrid [gridHeight];
            }
            
            Debug.Log("InitSearchGrid4");
            searchCollidersExists = new bool [gridWidth] [];
            for (int i = 0; i < gridWidth; i++)
            {
                searchCollidersExists[i] = new bool [gridHeight];
            }

            
            Debug.Log("InitSearchGrid5");
            CalculateRoadsPlaneIndexes(cityGameObject.roadGraph);

            Debug.Log("InitSearchGrid6");
            CalculateWaterPlaneIndexes(cityGameObject.cityArea.WaterDistricts);
            Debug.Log("InitSearchGrid6.5");
        }

        public void CalculateRoadsPlaneIndexes(RoadGraph roadGraph)
        {
            PositionByIndex = new Dictionary<int, Vector3>();
            var searchCellSize = GridSize;
            foreach (var navNode in roadGraph.GetNavNodes())
            {
                var index = Math2d.GetPlaneIndex(navNode.position, searchCellSize);
                if (PositionByIndex.ContainsKey(index) == false)
                {
                    PositionByIndex.Add(index, navNode.position);
                }
            }

            Debug.LogFormat("Build search grid road index with {0} tiles", PositionByIndex.Count);
        }

        public void CalculateWaterPlaneIndexes(List<WaterDistrict> waterDistricts)
        {
            WaterIndexes = new HashSet<int>();
            foreach (var waterDist in waterDistricts)
            {
                foreach (var markerPoint in waterDist.WaterPolygons.PoiMarkers)
                {
                    WaterIndexes.Add(Math2d.GetPlaneIndex(markerPoint.GetPoint(), GridSize));
                }

                foreach (var point in waterDist.WaterPolygons.Water.GetAllPoints())
                {
                    WaterIndexes.Add(Math2d.GetPlaneIndex(point.ToVector3WithoutY(), GridSize));
                }

            }
        }

        public GameObject GetMapGrid()
        {
            return gridGenerator.GetMapGrid();
        }

        public SearchGrid[][] GetSearchColliders()
        {
            return searchColliders;
        }

        public void ToggleMapGrid()
        {
            gridGenerator.ToggleMapGrid();
        }
        
        /// <summary>
        /// A lazy iterator: nothing runs and no cell spawns until it is enumerated, and each
        /// enumeration spawns any cell not yet created. Out-of-grid positions are dropped, and a
        /// cell is kept only if its centre lies in a water cell for water incidents or in a road
        /// cell otherwise.
        /// </summary>
        public IEnumerable<SearchGrid> GetCellsForIncident(int searchArea, Vector2 markerLocation, Scene scene)
        {
            var cellsize = GridSize;
            var searchGridIndexes  = GetSearchGridIndexes(searchArea, markerLocation);
            var returnedSearchGridsCount = 0;
            foreach (var pos in searchGridIndexes)
            {
                if (pos.x < 0 || pos.y < 0 || pos.x >= gridWidth || pos.y >= gridHeight)
                {
                    continue;
                }
                
                // The centre is turned back into a plane index with the same GridSize used to
                // build the road and water sets, so the lookups line up.
                var index = Math2d.GetPlaneIndex(GetCellCenterInWorld(pos, cellsize), cellsize);
                if (scene.IncidentScene.Location.IsOnWater)
                {
                    if (WaterIndexes.Contains(index) == false)
                    {
                        continue;
                    }
                }
                else
                {
                    if (PositionByIndex.ContainsKey(index) == false)
                    {
                        continue;
                    }
                }

                returnedSearchGridsCount++;
                yield return GetSearchCollider(pos);
            }

            //If no search grid we can return for current incident default grid under incident marker
            if (returnedSearchGridsCount == 0)
            {
                Debug.LogErrorFormat("There is no road for any search grid, creating search grid under sceneMarker: {0}", scene.IncidentInstance.Type.id);

                // Fallback so an incident always gets at least one cell, even one with no road or
                // water.
                var pos = VectorToGridIndex(markerLocation);
                yield return GetSearchCollider(pos);
            }
        }
        
        /// <summary>
        /// The exists flag makes each later call return the same instance, so Init runs and the
        /// active list grows only once per cell.
        /// </summary>
        private SearchGrid GetSearchCollider(Vector2Int pos)
        {
            if (searchCollidersExists[pos.x][pos.y] == false)
            {
                searchColliders[pos.x][pos.y] = (SearchGrid) gridGenerator.GetOrSpawnCell(pos.x, pos.y);
                searchColliders[pos.x][pos.y].Init(this);
                activeSearchCollider.Add(searchColliders[pos.x][pos.y]);
                searchCollidersExists[pos.x][pos.y] = true;
            }

            return searchColliders[pos.x][pos.y];
        }

        /// <summary>
        /// Grid y grows as world z falls, hence the negated z; e.g. pos (2,3) with cellSize 10
        /// gives (25, 0, -35).
        /// </summary>
        public Vector3 GetCellCenterInWorld(Vector2Int pos, float cellSize)
        {
            return new Vector3
            (
                (pos.x + 0.5f) * cellSize,
                0.0f,
                -(pos.y + 0.5f) * cellSize
            );
        }
        
        /// <summary>
        /// position.y holds world z; e.g. GridSize 10 and (25, -37) give (2, 3). The int cast
        /// truncates toward zero, so -0.5 also maps to index 0.
        /// </summary>
        public Vector2Int VectorToGridIndex (Vector2 position)
        {
            return new Vector2Int
            (
                 (int) (position.x / GridSize),
                 (int) (-position.y / GridSize)
            );
        }

        /// <summary>
        /// Yields a searchArea-wide square starting radius cells before the marker cell, without
        /// bounds checks. Size 5 gives radius 2 and covers marker-2..marker+2; size 4 also has
        /// radius 2 but covers marker-2..marker+1; zero or less yields nothing.
        /// </summary>
        public IEnumerable<Vector2Int> GetSearchGridIndexes(int searchArea, Vector2 markerLocation)
        {
            var searchStart = VectorToGridIndex(markerLocation);
                
            var radius = (int) (searchArea / 2.0f);
            searchStart.x -= radius;
            searchStart.y -= radius;

            for (var x = 0; x < searchArea; x++)
            {
                for (var y = 0; y < searchArea; y++)
                {
                    yield return new Vector2Int(searchStart.x + x, searchStart.y + y);
                }
            }
        }

        public void CustomUpdate()
        {
            foreach (var unit in GameManager.instance.unitList)
            {
                var isSearchGridFound = false;
                SearchGrid searchGrid = null;
                var unitTransform = unit.transform;
                var currGridPos = VectorToGridIndex( new Vector2(unitTransform.position.x, unitTransform.position.z));
                
                TryToFindSearchingGrid(currGridPos, out isSearchGridFound, out searchGrid);
                TryToStartSearchingLoop(isSearchGridFound, currGridPos, searchGrid, unit);
            }

            foreach (var searchGrid in gridsToSolveByFacility)
            {
                searchGrid.ResolveSearchGridsByFacilities();
            }
            
            ChangeStateOfActiveSearchGrids();
        }
        
        /// <summary>
        /// Only bounds are checked, so found can be true while searchGrid is still null for a
        /// never-spawned cell.
        /// </summary>
        private void TryToFindSearchingGrid(Vector2Int gridPosition, out bool found, out SearchGrid searchGrid)
        {
            if (gridPosition.x >= 0 && gridPosition.y >= 0 && gridPosition.x < gridWidth && gridPosition.y < gridHeight)
            {
                searchGrid = searchColliders [gridPosition.x] [gridPosition.y];
                found = true;
            }
            else
            {
                found = false;
                searchGrid = null;
            }
        }

        private void TryToStartSearchingLoop(bool searchGridFound, Vector2Int gridPosition, SearchGrid searchGrid, Unit unit)
        {
            // Order matters: the bounds result guards the array access, and the exists flag guards
            // reading isActiveAndEnabled on a null slot.
            if (searchGridFound == true 
                && searchCollidersExists[gridPosition.x][gridPosition.y] == true 
                && searchGrid.isActiveAndEnabled == true)
            {
                searchGrid.SearchingLoop(unit, mainScene: false);
            }
            else
            {
                // Off-grid, unspawned or inactive cell: the unit's previous grid, if any, is told
                // it left. ReferenceEquals compares the reference itself, bypassing any overloaded
                // == operator.
                if (ReferenceEquals(unit.UnitSearchGrid, null) == false)
                {
                    unit.UnitSearchGrid.LeftGrid(unit);
                }
            }
        }

        private void ChangeStateOfActiveSearchGrids()
        {
            foreach (var searchGrid in activeSearchCollider)
            {
                searchGrid.SetImageState();
                searchGrid.SetAnimatorState();
            }
        }

        public UpdateCategory GetUpdateCategory()
        {
            return UpdateCategory.MAP_UNITS;
        }
    }
}
