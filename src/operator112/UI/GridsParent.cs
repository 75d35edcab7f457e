/*
 * Builds and owns the map's overlay grids under one "grids" object parented to the city: the area
 * fire grid, a tile debug grid, the search grids, a parent for hords and an optional flood grid.
 * Awake creates the fire grid and hooks it to weather, layer-visibility and feature-unlock events,
 * and CreateGridsParent then fills in and initialises the rest. OnDestroy takes the fire and
 * search grids out of the update system and drops every event subscription made in Awake. The
 * flood grid is assigned from outside and released through ResetFloodGrid.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.updates;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using com.drarezo.worldmaker.data.weather;

namespace com.drarezo.operator112.UI
{
    public class GridsParent : MonoBehaviour
    {
        public BigFireGrid FireGrid { get; private set; }
        public MapGridGenerator TileDebugGrid { get; private set; }
        public SearchGrids SearchGrids { get; private set; }
        public GameObject HordsParent { get; private set; }

        /// <summary>
        /// Can hold a grid that is not yet set up, so callers check HasFloodGrid rather than
        /// testing for null alone.
        /// </summary>
        public FloodGrid FloodGrid { get; set; }
        public bool      HasFloodGrid => FloodGrid != null && FloodGrid.isSet;
        
        
        public MapGridGenerator          FireTileDebugGrid;

        /// <summary>
        /// The new object is unnamed and parented to the grids object, so it moves and is destroyed
        /// along with it.
        /// </summary>
        public static void CreateHordParent(GridsParent gridsParent)
        {
            gridsParent.HordsParent        = new GameObject();
            gridsParent.HordsParent.transform.parent = gridsParent.transform;
        }

        /// <summary>
        /// Relies on AddComponent running Awake at once on the new active object, which is what
        /// makes FireGrid non-null before its first use below.
        /// </summary>
        public static GridsParent CreateGridsParent(CityTileMap cityGameObject, CityData cityData,
                                             BigFireCurvesConfig bigFireCurvesConfig, WeatherForecast weather)
        {
            // Milliseconds since startup, used only for the timing log at the end.
            long startTick = (long)(Time.realtimeSinceStartup * 1000);

            GridsParent gridsParent = new GameObject("grids").AddComponent<GridsParent>();
            gridsParent.TileDebugGrid  = new MapGridGenerator.Builder().SetCellsPerTile(1).Build();

            var levelData = LevelDataHelper.GetLevelData();
            // With no level data, BigFireUnlocked keeps whatever value the fire grid starts with.
            if (levelData != null)
                gridsParent.FireGrid.BigFireUnlocked = levelData.progressData.areaFireUnlocked;

            UpdateSystem.AddUpdateable(gridsParent.FireGrid);
            gridsParent.SearchGrids   = new SearchGrids();
            // Parenting is done before SearchGrids.Init and FireGrid.Init, which both receive this
            // transform.
            gridsParent.transform.parent        = cityGameObject.transform;
            gridsParent.transform.localRotation = Quaternion.identity;
            gridsParent.SearchGrids.Init(cityGameObject, gridsParent.transform);

            CreateHordParent(gridsParent);
            Debug.Log("GridsParent1");
            
            gridsParent.FireGrid.Init(gridsParent.transform, cityGameObject, bigFireCurvesConfig,
                                      cityData.minigridData, weather);

            Debug.Log("GridsParent2");
            gridsParent.TileDebugGrid.Init(gridsParent.transform, cityGameObject, true, true, "tileDebug");
            
            Debug.Log("GridsParent3");
            gridsParent.TileDebugGrid.EnableSprites();
            
            Debug.Log("GridsParent4");
            // The search grids join the update system only after the fire and debug grids have
            // been initialised.
            UpdateSystem.AddUpdateable(gridsParent.SearchGrids);
            
            Debug.Log("GridsParent5");
            // Elapsed wall-clock time, e.g. 1.250 s and 1.480 s since startup give 1250 and 1480,
            // so 230 ms.
            long doneTick = (long)(Time.realtimeSinceStartup * 1000) - startTick;
            Debug.LogFormat("Init grid parent {0} ms", doneTick);
            return gridsParent;
        }

        void Awake()
        {
            ViewData.LayerVisibilityChanged += LayerChanged;
            FireGrid                        = new BigFireGrid();
            
            LevelDataHelper.WeatherForecastChanged += FireGrid.UpdateWeatherForecast;
            LevelDataHelper.WeatherTimeChanged     += FireGrid.UpdateWeatherTime;
            ProgressData.UnlockedFeatures          += UnlockedFeatures;
        }

        void OnDestroy()
        {
            // The fire grid and the search grids are removed from the update system here.
            UpdateSystem.RemoveUpdateable(FireGrid);
            UpdateSystem.RemoveUpdateable(SearchGrids);
            ViewData.LayerVisibilityChanged    -= LayerChanged;
            // Unsubscribing needs the same FireGrid instance that Awake subscribed, so FireGrid
            // must not be replaced between Awake and OnDestroy.
            LevelDataHelper.WeatherForecastChanged -= FireGrid.UpdateWeatherForecast;
            LevelDataHelper.WeatherTimeChanged     -= FireGrid.UpdateWeatherTime;
            ProgressData.UnlockedFeatures          -= UnlockedFeatures;
        }

        void UnlockedFeatures(ProgressData progressData)
        {
            // Keeps the fire grid in step with unlocks that happen after the value read at
            // creation.
            FireGrid.BigFireUnlocked =  progressData.areaFireUnlocked;
        }

        void LayerChanged(MapLayer layer, bool isEnabled)
        {
            // Only the fire layer is handled; changes to other layers are ignored here.
            if (layer == MapLayer.FIRE)
            {
                if (isEnabled)
                {
                    FireGrid.ShowGrid();
                }
                else
                {
                    FireGrid.HideGrid();
                }
            }
        }

        public void ResetFireGrid()
        {
            FireGrid.ResetGrid();
        }

        public int CountIncidentsInFloodingArea()
        {
            // Scenes standing on a flooded cell; none while no flood grid is set.
            int count = 0;
            if (HasFloodGrid)
            {
                foreach (Scene scene in managers.GameManager.instance.sceneList)
                {
                    // Null entries in the scene list are skipped, and each scene is tested at its
                    // transform position.
                    if (scene != null && FloodGrid.IsFloodCell(scene.transform.position))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public void ResetFloodGrid(bool dutyEnded)
        {
            // Calling this again after a reset does nothing, since the field is then null;
            // dutyEnded is passed straight to Deinit.
            if (FloodGrid != null)
            {
                FloodGrid.Deinit(dutyEnded);
                FloodGrid = null;
            }
        }
    }
}
