/*
 * Lets a facility object be dragged across the map with the left mouse button in management mode,
 * and shows its highlight when the facility-range map layer is on. Start subscribes to layer
 * visibility changes and applies the configured initial state, and OnDestroy unsubscribes. While
 * the button is held, the facility follows the cursor and is activated or deactivated depending on
 * whether the spot is placeable. On release it snaps back if the spot is not placeable, then
 * stores its final position on the matching facility instance in level data.
 */
namespace com.drarezo.operator112.UI.ingame
{
    using gamelogic;
    using gamelogic.facilities;
    using managers;
    using System;
    using System.Linq;
    using UnityEngine;
    using util;
    using utilities.extensions;

    public class FacilityObjHighlighter : POIHighlighter, IHoldable
    {
        public event Action OnDragged;

        [SerializeField] private FacilityObject facilityObject;

        private bool isDragged;
        private Vector3 startingPosition;

        private void Start()
        {
            ViewData.LayerVisibilityChanged += ViewDataOnLayerVisibilityChanged;
            // Runs the handler once with the player's configured value, so the highlight matches
            // the setting before any change event arrives.
            ViewDataOnLayerVisibilityChanged(MapLayer.FACILITY_RANGE, Singleton<Config>.instance.playerConfig.display.facilityRange);
        }

        private void OnDestroy()
        {
            ViewData.LayerVisibilityChanged -= ViewDataOnLayerVisibilityChanged;
        }

        private void ViewDataOnLayerVisibilityChanged(MapLayer layer, bool isEnabled)
        {
            if (layer != MapLayer.FACILITY_RANGE) return;
            if (isEnabled) ShowHighlightObj(facilityObject);
            else HideHighlightObj(facilityObject);
        }

        public void LeftMouseButtonHeld()
        {
            // Dragging is ignored outside management mode or when no GameManager exists.
            if (!MonoBehaviourSingleton<GameManager>.instance ||
                MonoBehaviourSingleton<GameManager>.instance.GameMode != GameMode.MANAGEMENT) return;

            // This component's position is captured only on the first held frame of a drag, so
            // later frames don't overwrite the spot that release falls back to.
            if (!isDragged) startingPosition = transform.position;
            isDragged = true;

            ShowHighlightObj(this);
            // The facility is moved to the cursor's world point with its height set to zero.
            facilityObject.transform.position = MonoBehaviourSingleton<CameraManager>.instance.GameCamera.GetMousePosition().Set(y: 0f);

            // Re-evaluated on every held frame, so the facility's active state tracks placeability
            // as the cursor moves.
            if (CanBeSpawned()) facilityObject.Activate();
            else facilityObject.Deactivate();

            OnDragged?.Invoke();
        }

        public void LeftMouseButtonReleased(IClickable newObjectOnCursor)
        {
            isDragged = false;

            HideHighlightObj(this);

            // An unplaceable drop puts the facility back at the captured start and reactivates it,
            // since dragging over water may have deactivated it.
            if (!CanBeSpawned())
            {
                facilityObject.transform.position = startingPosition;
                facilityObject.Activate();
            }
            
            // The level-data instance is matched by Id; if none matches, the new position is not
            // recorded anywhere.
            var instance = LevelDataHelper.GetLevelData().FacilityInstances.FirstOrDefault(f => f.Id == facilityObject.Id);
            if (instance != null)
            {
                instance.AssignToPlace(facilityObject.transform.position);
            }
            
        }

        private bool CanBeSpawned()
        {
            var centerPosition = MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid
                .VectorToGridIndex(facilityObject.transform.position.ToVector2WithoutY());

            // Drones can be placed anywhere; other facility types are rejected when the fire-grid
            // cell under their centre is water.
            return facilityObject.GetFacilitiesType() == FacilitiesManager.FacilitiesObjectType.DRONE ||
                   !MonoBehaviourSingleton<GameManager>.instance.GridsParent.FireGrid.IsInWater(centerPosition);
        }
    }
}
