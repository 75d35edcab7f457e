/*
 * Feeds the vehicle shop and reserve lists from static LevelDataHelper, ViewData and
 * VehiclesSelector events, subscribed in Awake and removed in OnDestroy. Shop data passes straight
 * through, reserve data is first grouped into per-type counts, and filter or sort changes are
 * pushed into both lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LocalizationEditor;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.UI.common;
using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.UI.management {
    public class VehiclePanel : MonoBehaviour {

        /// <summary>
        /// Values are cast from the VehiclesSelector option index, so member order must match the
        /// selector's options.
        /// </summary>
        public enum SortOrder {
            Type,
            Price,
            Speed,
            TeamMemberSeats,
            Terrain
        };

        public static SortOrder VehicleSortOrder;

        public VehicleShop VehicleShop;
        public VehicleReserve VehicleReserve;

        MailGenerator mailGenerator = new MailGenerator();

        void Awake() {
            LevelDataHelper.UpdateVehicleShop += UpdateShop;
            LevelDataHelper.UpdateVehicleReserve += UpdateReserve;
            VehiclesSelector.UpdateVehicleShopSortOrder += Sort;
            ViewData.FilterUpdated += Filter;

            // Both lists start with the current filter mode, before any FilterUpdated event
            // arrives.
            VehicleShop.FilterMode = LevelDataHelper.CurrentFilterMode;
            VehicleReserve.FilterMode = LevelDataHelper.CurrentFilterMode;
        }

        void OnDestroy() {
            LevelDataHelper.UpdateVehicleShop -= UpdateShop;
            LevelDataHelper.UpdateVehicleReserve -= UpdateReserve;
            VehiclesSelector.UpdateVehicleShopSortOrder -= Sort;
            ViewData.FilterUpdated -= Filter;
        }

        void UpdateShop(List<VehicleInstance> shopList) {
            VehicleShop.UpdateList(shopList);
        }

        /// <summary>
        /// Groups vehicles by VehicleType using ==, keeping the first instance as the
        /// representative: [A1, B1, A2] gives (A1, 2) and (B1, 1). The nested scan is quadratic in
        /// the worst case. Filters are reapplied after the list is replaced.
        /// </summary>
        void UpdateReserve(List<VehicleInstance> reserveList) {
            List<VehicleInstanceCount> dictionary = new List<VehicleInstanceCount>();
            for (int i = 0; i < reserveList.Count; i++) {
                bool added = false;
                for (int j = 0; j < dictionary.Count; j++) {
                    if (reserveList[i].VehicleType == dictionary[j].vehicleInstance.VehicleType) {
                        added = true;
                        dictionary[j].count++;
                        break;
                    }
                }
                if (!added) {
                    VehicleInstanceCount count = new VehicleInstanceCount();
                    count.count = 1;
                    count.vehicleInstance = reserveList[i];
                    dictionary.Add(count);
                }
            }
            VehicleReserve.UpdateList(dictionary);
            VehicleReserve.UpdateFilters();
        }

        /// <summary>
        /// Only the filter mode is applied; filterSquads and district are not used by the vehicle
        /// lists.
        /// </summary>
        void Filter(bool filterSquads, ManagementObject.ObjectType filterMode, District district) {
            VehicleShop.FilterMode = filterMode;
            VehicleShop.UpdateFilters();

            VehicleReserve.FilterMode = filterMode;
            VehicleReserve.UpdateFilters();
        }

        #region UI_Interactions

        

        #region Callbacks

        void Sort(SortOrder sortOrder) {

            // Stored in the static field before both lists are told to re-sort.
            VehicleSortOrder = sortOrder;

            VehicleShop.SortingToggle(true);
            VehicleReserve.SortingToggle(true);
        }

        #endregion

        #endregion
    }
}
