/*
 * Tracks one search cell: the units and facilities inside it and the incident resolvers attached
 * to it, and picks its sprite from that state. EnterGrid also removes the unit from the cell its
 * UnitSearchGrid back-reference points to. On each search tick, SearchingLoop tries every attached
 * resolver against the occupants. A resolver that succeeds is dropped from this cell, and the cell
 * is dropped from that scene's search list. A cell with no resolvers hides itself, and facility
 * changes queue the cell on its parent for a separate facility-based pass.
 */
using System;
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.visual;
using com.drarezo.operator112.units;
using com.drarezo.worldmaker.data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.UI
{
    public class SearchGrid : GridCell
    {
        [SerializeField] private Sprite searchingSprite;
        [SerializeField] private Sprite defaultSprite;
        private SearchGrids parent;

        /// <summary>
        /// The loops below remove resolvers by index, which is why they iterate from the end.
        /// </summary>
        private List<GridResolver> gridResolvers = new List<GridResolver>();
        /// <summary>
        /// As a set, the same facility added twice counts once, and the cell leaves the parent's
        /// facility queue only when this set is empty.
        /// </summary>
        private HashSet<FacilityObject> facilitiesInGrid = new HashSet<FacilityObject>();
        public List<Unit> unitsInGrid = new List<Unit>();
        public List<Unit> UnitsInGrid => unitsInGrid;
        public List<GridResolver> GetGridResolvers => gridResolvers;

        private float gridSize;

        public bool IsSearched => UnitsInGrid.Count > 0 || facilitiesInGrid.Count > 0;


        /// <summary>
        /// This is separate from the parameterless Init override; AddFacility and RemoveFacility
        /// depend on this one having set parent.
        /// </summary>
        public void Init(SearchGrids parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// When all colliders are enabled, this is true if any attached resolver's scene has its
        /// main scene resolving. Otherwise only the active search scene is checked, and a missing
        /// manager, scene or search gives false.
        /// </summary>
        private bool IsMainIncidentSearched
        {
            get
            {
                if (SearchGridParent.AllColliderNeedToBeEnable)
                {
                    if (gridResolvers.Count(s => s.scene.search.mainSceneIsResolving) > 0)
                    {
                        return true;
                    }
                }
                else if (GameManager.instance != null && GameManager.instance.activeSearchScene != null)
                {
                    if (GameManager.instance.activeSearchScene.search != null &&
                        GameManager.instance.activeSearchScene.search.mainSceneIsResolving)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public override void Init()
        {
            base.Init();
            // Cached for GetPosition; the game manager and its grid parents must exist before this
            // runs.
            gridSize = GameManager.instance.GridsParent.SearchGrids.GridSize;
        }

        /// <summary>
        /// Units not listed here are ignored; otherwise the unit's back-reference is cleared and
        /// the sprite is refreshed.
        /// </summary>
        internal void LeftGrid(Unit unit)
        {
            if (!unitsInGrid.Contains(unit))
            {
                return;
            }

            unit.UnitSearchGrid = null;
            unitsInGrid.Remove(unit);

            SetAnimatorState();
        }

        /// <summary>
        /// this check is just for performance issues
        /// </summary>
        /// <param name="unit"></param>
        public void EnterGrid(Unit unit)
        {
            // An already listed unit is left untouched, so calling this on every tick costs only
            // the Contains check.
            if (!unitsInGrid.Contains(unit))
            {
                if (unit.UnitSearchGrid != null)
                {
                    unit.UnitSearchGrid.LeftGrid(unit);
                }

                unit.UnitSearchGrid = this;
                unitsInGrid.Add(unit);
            }
        }

        /// <summary>
        /// Assigning incidents that need to resolved
        /// </summary>
        /// <param name="resolver"></param>
        public void AssignGridResolver(GridResolver resolver)
        {
            gridResolvers.Add(resolver);
        }

        /// <summary>
        /// When Search window is opened, and there are only reinforcement grids visible, then there should
        /// be shown grids that has incidents that sended reinforcement
        /// </summary>
        public void SetImageState()
        {
            var hasIncident = gridResolvers.Count > 0;

            if (hasIncident)
            {
                // && binds tighter than ||, so with all colliders enabled the sprite shows
                // regardless of scene. Otherwise it shows only if some resolver belongs to the
                // active search scene.
                if (SearchGridParent.AllColliderNeedToBeEnable || GameManager.instance.activeSearchScene != null &&
                    gridResolvers.Count(c => c.scene == GameManager.instance.activeSearchScene) > 0)
                {
                    // Only the renderer flag is tested, so the game object is switched on only
                    // when the renderer was off.
                    if (Sprite.enabled != true)
                    {
                        Sprite.gameObject.SetActive(true);
                        Sprite.enabled = true;
                    }
                }
                else
                {
                    Sprite.enabled = false;
                }
            }
            else
            {
                Sprite.enabled = false;
            }
        }

        public void SetAnimatorState()
        {
            if (IsMainIncidentSearched)
            {
                Sprite.sprite = searchingSprite;
            }
            else
            {
                Sprite.sprite = !IsSearched ? defaultSprite : searchingSprite;
            }
        }

        public void SearchingLoop(Unit unit, bool mainScene)
        {
            // A cell with no resolvers has nothing to find, so it empties its unit list and hides
            // itself instead of registering the unit.
            if (gridResolvers != null && gridResolvers.Count > 0)
            {
                EnterGrid(unit);
                ResolveSearchGrids(mainScene);
            }
            else
            {
                DisableGrid();
            }
        }

        private void ResolveSearchGrids(bool mainScene)
        {
            // Reverse order keeps lower indices valid when entry i is removed. Each resolver runs
            // in its own try, so one exception is logged without stopping the rest.
            for (int i = gridResolvers.Count - 1; i >= 0; i--)
            {
                try
                {
                    ResolveSearchGrid(gridResolvers[i], i, mainScene);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        public void ResolveSearchGridsByFacilities()
        {
            for (int i = gridResolvers.Count - 1; i >= 0; i--)
            {
                try
                {
                    ResolveSearchGridByFacility(gridResolvers[i], i);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        private void ResolveSearchGrid(GridResolver gridResolver, int index, bool mainScene)
        {
            // Already resolved searches are skipped. On success, the cell is removed from that
            // search's list if it is there, and the resolver is removed from this cell.
            if (!gridResolver.scene.search.SearchResolved &&
                gridResolver.ResolveByUnits(unitsInGrid, facilitiesInGrid, mainScene))
            {
                var psgs = gridResolver.scene.search.GetSearchGrids();
                if (psgs.Contains(this))
                {
                    gridResolver.scene.search.RemoveSearchGrid(this);
                }

                gridResolvers.RemoveAt(index);
            }
        }

        private void ResolveSearchGridByFacility(GridResolver gridResolver, int index)
        {
            // This mirrors the unit path but uses facility-based resolution, always passing false
            // as the last argument.
            if (!gridResolver.scene.search.SearchResolved &&
                gridResolver.ResolveByFacilities(unitsInGrid, facilitiesInGrid, false))
            {
                var psgs = gridResolver.scene.search.GetSearchGrids();
                if (psgs.Contains(this))
                {
                    gridResolver.scene.search.RemoveSearchGrid(this);
                }

                gridResolvers.RemoveAt(index);
            }
        }

        private void DisableGrid()
        {
            if (unitsInGrid.Count > 0)
            {
                unitsInGrid.Clear();
            }

            gameObject.SetActive(false);
        }

        public Vector2 GetPosition()
        {
            Vector3 position = transform.position;
            // Offsets the x/z position by half a cell; a cell at x 10, z 20 with size 4 gives (8,
            // 22).
            return new Vector2(position.x - gridSize / 2f, transform.position.z + gridSize / 2f);
        }

        public void AddFacility(FacilityObject facility)
        {
            facilitiesInGrid.Add(facility);
            parent.gridsToSolveByFacility.Add(this);
        }

        public void RemoveFacility(FacilityObject facility)
        {
            facilitiesInGrid.Remove(facility);
            if (facilitiesInGrid.Count == 0)
            {
                parent.gridsToSolveByFacility.Remove(this);
            }
        }
    }
}
