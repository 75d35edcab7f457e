/*
 * Lets the player start placing either a POI or a facility object, and maps facility and POI types
 * to prefabs and prices. The constructor builds one cursor of each kind, and those same cursors
 * are reused for every placement. Awake registers both cursors with UpdateSystem and OnDestroy
 * removes them, so the two calls belong together. Starting a placement reinitializes the matching
 * cursor and adds it to the game's click handlers only once. The static helpers read
 * PrefabsDatabase and Config and keep no state of their own.
 */
namespace com.drarezo.operator112.managers {
    using System;
    using gamelogic.facilities;
    using gamelogic.onsite;
    using updates;
    using UnityEngine;
    using util;
    using utilities;
    using utils.cursors;
    using worldmaker.data;

    /// <summary>
    /// Facilities manager.
    /// Handles starting of the cursor for placing a new POI,
    /// creates new POI from the data and places it on the map.
    /// </summary>
    [Serializable]
    public class FacilitiesManager {

        /// <summary>
        /// Passed to facilitiesObjectCursor each time a placement starts, and returned by
        /// GetFacilityParent.
        /// </summary>
        [SerializeField]
        private Transform facilitiesParent;

        private PoiCreatorCursor poiCreatorCursor;
        private FacilitiesObjectCursor facilitiesObjectCursor;

        /// <summary>
        /// The cursors are built here rather than in Awake, so Awake and OnDestroy register and
        /// remove the very same instances.
        /// </summary>
        public FacilitiesManager() {
            poiCreatorCursor = new PoiCreatorCursor();
            facilitiesObjectCursor = new FacilitiesObjectCursor();
        }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        public void Awake() {
            UpdateSystem.AddUpdateable(poiCreatorCursor);
            UpdateSystem.AddUpdateable(facilitiesObjectCursor);
        }

        /// <summary>
        /// Raises the destroy event.
        /// </summary>
        public void OnDestroy() {
            UpdateSystem.RemoveUpdateable(poiCreatorCursor);
            UpdateSystem.RemoveUpdateable(facilitiesObjectCursor);
        }

        /// <summary>
        /// Starts the placing POI.
        /// </summary>
        /// <param name="poiType">Poi type.</param>
        public void StartPlacingPoi( PoiType poiType) {
            // The same cursor instance is reinitialized with the new type on every call.
            poiCreatorCursor.Initialize(poiType);
            // The Contains check keeps the cursor in ClickHandlers at most once, so repeated
            // starts do not make it handle each click several times.
            if (!GameManager.instance.userInput.ClickHandlers.Contains(poiCreatorCursor)) {
                GameManager.instance.userInput.ClickHandlers.Add(poiCreatorCursor);
            }
        }

        public void StartPlacingFacilitiesObj(FacilitiesObjectType facilitiesObjectType) {
            // Follows the same pattern as StartPlacingPoi, but also passes facilitiesParent along
            // with the type.
            facilitiesObjectCursor.Initialize(facilitiesParent, facilitiesObjectType);
            if(!GameManager.instance.userInput.ClickHandlers.Contains(facilitiesObjectCursor)) {
                GameManager.instance.userInput.ClickHandlers.Add(facilitiesObjectCursor);
            }
        }


        public Transform GetFacilityParent() {
            return facilitiesParent;
        }
        

        public enum FacilitiesObjectType {
            SPEED_CAMERA,
            CCTV,
            DRONE,
        }
        /// <summary>
        /// Each type maps to a prefab name in PrefabsDatabase. If the spawned object lacks a
        /// FacilityObject component, GetComponent returns null. A value outside the three members
        /// throws.
        /// </summary>
        public static FacilityObject SpawnFacilityObj(FacilitiesObjectType facilitiesObjectType) {
            switch (facilitiesObjectType) {
                case FacilitiesManager.FacilitiesObjectType.SPEED_CAMERA:
                    return PrefabsDatabase.instance.Spawn("SpeedCamera").GetComponent<FacilityObject>();
                case FacilitiesManager.FacilitiesObjectType.CCTV:
                    return PrefabsDatabase.instance.Spawn("CcTv").GetComponent<FacilityObject>();
                case FacilitiesManager.FacilitiesObjectType.DRONE:
                    return PrefabsDatabase.instance.Spawn("Drone").GetComponent<FacilityObject>();
                default:
                    throw new System.ArgumentOutOfRangeException("facilitiesObjectType", facilitiesObjectType, null);
            }
        }

        /// <summary>
        /// The price is read from the dev config on each call, and any unlisted value throws, as in
        /// SpawnFacilityObj.
        /// </summary>
        public static int GetFacilityObjPrice(FacilitiesObjectType facilitiesObjectType) {
            switch (facilitiesObjectType) {
                case FacilitiesManager.FacilitiesObjectType.SPEED_CAMERA:
                    return Config.instance.devConfig.game.economy.facilityEconomy.speedCameraPrice;
                case FacilitiesManager.FacilitiesObjectType.CCTV:
                    return Config.instance.devConfig.game.economy.facilityEconomy.cctvPrice;
                case FacilitiesManager.FacilitiesObjectType.DRONE:
                    return Config.instance.devConfig.game.economy.facilityEconomy.dronePrice;
                default:
                    throw new System.ArgumentOutOfRangeException("facilitiesObjectType", facilitiesObjectType, null);
            }
        }


        
        /// <summary>
        /// Unlike the other lookups, this one never throws. Any PoiType other than FIRE_STATION,
        /// HOSPITAL and PORT falls through to poiPolPrice.
        /// </summary>
        public static int GetFacilityPoiPrice(PoiType poiType) {
            switch (poiType) {
                case PoiType.FIRE_STATION:
                    return Config.instance.devConfig.game.economy.facilityEconomy.poiFirePrice;
                case PoiType.HOSPITAL:
                    return Config.instance.devConfig.game.economy.facilityEconomy.poiMedPrice;
                case PoiType.PORT:
                    return Config.instance.devConfig.game.economy.facilityEconomy.poiPortPrice;
                default:
                    return Config.instance.devConfig.game.economy.facilityEconomy.poiPolPrice;
            }
        }
    }
}
