/*
 * Runs the search phase of a scene. AssignSearchCells takes grid cells around a marker and gives
 * each a GridResolver working on the scene's searchWork. It then hides the target in one random
 * cell and stores the spot where the found scene will appear. The work per cell can later be set
 * or changed. ResolveSearch spawns the follow-up scene at that spot, moves the involved units to
 * it, releases the cells and solves the original scene. searchGrids and gridResolvers are filled
 * in the same order, and the index-based loops rely on that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class Search
    {
        /// <summary>
        /// Index of the cell that holds the target, valid in both searchGrids and gridResolvers.
        /// </summary>
        public int CellIdxWithSearch { get; private set; }
        public bool SearchResolved => searchResolved;

        private Vector3 searchScenePosition;
        private bool searchResolved;
        public bool mainSceneIsResolving;
        public bool isSearchFinishing;
        public bool active;

        private Scene scene;
        private Scene searchScene;
        private List<SearchGrid> searchGrids = new List<SearchGrid>();
        private List<GridResolver> gridResolvers;

        public Search(Scene scene)
        {
            this.scene = scene;
        }

        public void TurnOffSearch()
        {
            // Valid only after AssignSearchCells, which creates gridResolvers.
            gridResolvers[CellIdxWithSearch].SetIfContainsTarget(false);
        }

        public void AssignSearchCells(int searchArea, Vector2 markerLocation)
        {
            gridResolvers = new List<GridResolver>();

            var time = Time.realtimeSinceStartup;
            
            // Each cell gets its own resolver, which is added to the cell and to both lists at the
            // same index.
            var searchables = GameManager.instance.GridsParent.SearchGrids.GetCellsForIncident(searchArea, markerLocation, scene);
            foreach (var searchGridResolver in searchables)
            {
                var gridR = new GridResolver(scene, scene.IncidentScene.searchWork);
                searchGridResolver.AssignGridResolver(gridR);
                searchGrids.Add(searchGridResolver);

                gridResolvers.Add(gridR);
            }

            // Needs at least one cell. With none, Range(0, 0) gives 0 and searchGrids[0] is out of
            // range.
            CellIdxWithSearch = UnityEngine.Random.Range(0, searchGrids.Count);
            var randomSearchGrid = searchGrids[CellIdxWithSearch];

            // The spawn spot is the PositionByIndex entry nearest to the chosen cell's transform
            // by squared distance; the first of the returned minima is used.
            searchScenePosition = GameManager.instance.GridsParent.SearchGrids.PositionByIndex.AnyMinBy(i =>
                (i.Value - randomSearchGrid.transform.position).sqrMagnitude).First().Value;

            ChangeWaterIncidentPosition();

            gridResolvers[CellIdxWithSearch].SetIfContainsTarget(true);
            active = true;
        }

        public void ChangeWaterIncidentPosition()
        {
            // On water the spot moves to a known deep-water POI, taking the closer of the two
            // lookups. If neither lookup gives a known point, the grid position is kept.
            if (scene.IncidentScene.Location.IsOnWater)
            {
                var foundDeepPoint = GameManager.instance.CityArea.GetClosestPoiOfTypeByDistance(PoiType.WATER_DEEP, searchScenePosition);
                var foundPoint = GameManager.instance.CityArea.GetClosestPoiOfTypeByDistance(PoiType.WATER_DEEP, searchScenePosition);

                if (foundPoint != null && !foundPoint.unknown)
                {
                    if (foundDeepPoint != null && !foundDeepPoint.unknown)
                    {
                        searchScenePosition = Vector3.SqrMagnitude(foundDeepPoint.position - searchScenePosition) < Vector3.SqrMagnitude(foundPoint.position  - searchScenePosition)
                                              ? foundDeepPoint.position
                                              : foundPoint.position;
                    }
                    else
                    {
                        searchScenePosition = foundPoint.position;
                    }
                }
                else if (foundDeepPoint != null && !foundDeepPoint.unknown)
                {
                    searchScenePosition = foundDeepPoint.position;
                }
            }
        }

        public void SetTimeForCells(float time)
        {
            // Loops over searchGrids.Count but reads gridResolvers, so the two lists have to
            // match. After ClearActiveSearch the count is 0 and nothing changes.
            for (int i = 0; i < searchGrids.Count; i++)
            {
                var gridR = gridResolvers[i];
                gridR.SetSearchWork(time);
            }
        }

        public void ChangeTimeForCells(float amount)
        {
            for (int i = 0; i < searchGrids.Count; i++)
            {
                var gridR = gridResolvers[i];
                gridR.ChangeSearchWork(amount);
            }
        }

        public void SetDefaultTimeForCells()
        {
            SetTimeForCells(Config.instance.devConfig.incidents.defaultSearchWorkAmount);
        }

        public void MarkActiveSearchCells()
        {
            // Records this scene and its incident as the GameManager's active search.
            GameManager.instance.activeSearch = scene.incident;
            GameManager.instance.activeSearchScene = scene;
        }

        public void ClearActiveSearch()
        {
            foreach (var searchGrid in searchGrids)
            {
                // Only the first resolver belonging to this scene is detached from each cell;
                // resolvers of other scenes stay.
                var found = searchGrid.GetGridResolvers.FirstOrDefault(s=>s.scene==scene);
                if (found != null)
                {
                    searchGrid.GetGridResolvers.Remove(found);
                }
                
            }
            
            searchGrids.Clear();
        }

        public IEnumerator ResolveSearch(CoroutineResponse<Scene> resultScene, bool immediate)
        {
            // Resolving happens once. Later calls just hand back the stored search scene, which
            // may be null.
            if (searchResolved)
            {
                resultScene.responseObject = searchScene;
                yield break;
            }

            active = false;

            List<Unit> units = null;

            if (!string.IsNullOrEmpty(scene.IncidentScene.searchSceneId) &&
                !IncidentInstance.SkipSearchSceneId)
            {
                string SearchSceneId = scene.IncidentScene.searchSceneId;
                // The id is cleared before spawning, so a second pass through this method cannot
                // spawn the scene again.
                scene.IncidentScene.searchSceneId = null;

                yield return scene.incident.SpawnSceneById(SearchSceneId, resultScene, true, searchScenePosition);

                searchScene = resultScene.responseObject;
                if (searchScene != null && scene.IncidentScene.Location.IsOnWater)
                {
                    // A search scene on water gets the original scene's district.
                    searchScene.IncidentScene.Location.district = scene.IncidentScene.Location.district;
                }

                if (searchScene == null)
                {
                    Debug.LogErrorFormat("Couldn't spawn search scene with id: {0}", SearchSceneId);
                }

                // Gathers squads onsite, units on their way and units in every cell. This has to
                // happen before ClearActiveSearch, which empties searchGrids.
                units = new List<Unit>();
                if (scene.Onsite != null)
                {
                    units = scene.Onsite.GetSquads().Select(s => s.squad.unit).ToList();
                }

                foreach (var unit in scene.unitsOnWay)
                {
                    units.Add(unit);
                }

                foreach (var grid in searchGrids)
                {
                    foreach (var unit in grid.UnitsInGrid)
                    {
                        units.Add(unit);
                    }
                }
            }

            ClearActiveSearch();

            scene.IncidentScene.Solve(immediate);

            // units stays null when no search scene id was set or spawning was skipped, and then
            // the original scene is only solved. Otherwise each unit's onsite link is cleared and
            // the units are sent to the search scene.
            if (units != null)
            {
                foreach (var unit in units)
                {
                    unit.atOnsite = null;
                }

                GameManager.instance.MoveUnitsToScene(units, searchScene);
            }

            // Set only after solving, so the early return at the top serves every later call.
            searchResolved = true;
        }

        public List<SearchGrid> GetSearchGrids()
        {
            return searchGrids;
        }

        public void RemoveSearchGrid(SearchGrid searchGrid)
        {
            searchGrids.Remove(searchGrid);
        }
    }
}
