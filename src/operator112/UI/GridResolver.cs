/*
 * Tracks how much search work is left on one grid cell of a scene and drains it each frame, scaled
 * by game time, using either the searching units' efficiency or the nearby facilities' efficiency.
 * Both drain paths lead into ResolveSearchArea, which also adds reaction time while units are
 * present. When the work runs out, a cell holding the target starts the scene's search resolution
 * once through a coroutine, while a cell without it reports itself as cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.units;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using UnityEngine;
using Scene = com.drarezo.operator112.gamelogic.incidents.Scene;

namespace com.drarezo.operator112.UI
{
    public class GridResolver
    {
        public Scene scene { get; private set; }
        /// <summary>
        /// Remaining work is never clamped, so it keeps going further negative on later calls.
        /// </summary>
        float            remainedSearchWork;
        /// <summary>
        /// Set from outside; decides whether running out of work on this cell ends the scene's
        /// search.
        /// </summary>
        bool containsTarget = false;

        public GridResolver(Scene scene, float workAmount)
        {
            this.scene         = scene;
            this.remainedSearchWork = workAmount;
        }

        public void SetSearchWork(float workAmount) { remainedSearchWork = workAmount; }

        public void ChangeSearchWork(float amount) { remainedSearchWork += amount; }

        public void SetIfContainsTarget(bool containsTarget) { this.containsTarget = containsTarget; }

        public bool ResolveByUnits(List<Unit> unitsInCollider, HashSet<FacilityObject> facilities, bool mainScene)
        {
            return ResolveSearchArea(unitsInCollider, facilities, mainScene,
                                     TimeController.GameTimeDelta * GetEfficiencyInSearch(unitsInCollider));
        }

        public bool ResolveByFacilities(List<Unit> unitsInCollider, HashSet<FacilityObject> facilities, bool mainScene)
        {
            return ResolveSearchArea(unitsInCollider, facilities, mainScene,
                                     TimeController.GameTimeDelta * GetFacilitiesEfficiency(facilities));
        }

        /// <summary>
        /// Returns true only for a cell without the target whose work has dropped below zero; every
        /// other outcome returns false.
        /// </summary>
        public bool ResolveSearchArea(List<Unit> unitsInCollider, HashSet<FacilityObject> facilities, bool mainScene,
                                      float workReduction)
        {
            // In the main scene the frame's reduction is split across all grids, e.g. 6 units of
            // work over 3 grids drains 2 from this one.
            if (mainScene && scene.search.GetSearchGrids().Count > 0)
            {
                workReduction /= (float) scene.search.GetSearchGrids().Count;
            }

            IncreaseTimeToReact(unitsInCollider.Count);

            // The subtraction happens before the test, so work keeps dropping even on frames where
            // the search is already finishing.
            if ((remainedSearchWork -= workReduction) < 0)
            {
                // Stops a second resolution from starting once any cell holding the target has
                // triggered it.
                if (scene.search.isSearchFinishing)
                {
                    return false;
                }

                if (containsTarget)
                {
                    scene.search.isSearchFinishing = true;
                    if (unitsInCollider.Count > 0)
                    {
                        unitsInCollider[0].TellOnRadioFinishSearch();
                    }

                    // Started on the shared coroutine runner, since this class is not a
                    // MonoBehaviour.
                    CoroutineRunner.instance.StartCoroutine(ResolveAndMove(unitsInCollider));

                    return false;
                }

                return true;
            }

            return false;
        }

        void IncreaseTimeToReact(int unitsInColliderCount)
        {
            if (scene != null && unitsInColliderCount > 0)
            {
                scene.timeToReact += TimeController.GameTimeDelta;
            }
        }

        float GetEfficiencyInSearch(IEnumerable<Unit> unitsInCollider)
        {
            // Sums the search work reduction of every squad member of every unit, so larger squads
            // search faster.
            return unitsInCollider.Sum(unit => unit.Squad.members.Sum(
                                           member => OnsiteLogic.GetWorkReduction(member, OnsiteItemType.SEARCH)));
        }

        float GetFacilitiesEfficiency(HashSet<FacilityObject> facilities)
        {
            return facilities.Sum(f => f.GetSearchEfficiency());
        }

        public IEnumerator ResolveAndMove(List<Unit> unitsInCollider)
        {
            var searchScene = new CoroutineResponse<Scene>();

            yield return scene.search.ResolveSearch(searchScene, false);
        }
    }
}
