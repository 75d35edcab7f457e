/*
 * Sort selector for the vehicle lists: it maps the selected option index onto
 * VehiclePanel.SortOrder and broadcasts it through a static event that VehiclePanel handles.
 */
using System;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.debugging;

namespace com.drarezo.operator112.UI.management {
    
    public class VehiclesSelector : SortOrderSelector {
        // Event for sorting vehicle shop labels
        public static event LevelDataHelper.UpdateData<VehiclePanel.SortOrder> UpdateVehicleShopSortOrder;

        protected override bool ReplaceFloorSign() {
            return false;
        }
        protected override Type GetSortType() {
            return typeof(VehiclePanel.SortOrder);
        }

        protected override void OnOrderChange(int index) {

            // A direct cast, so index n means the nth SortOrder member.
            VehiclePanel.SortOrder order = (VehiclePanel.SortOrder)index;

            UpdateVehicleShopSortOrder.SafeInvoke(order);
        }

        /// <summary>
        /// VehiclePanel removes its handler in OnDestroy, so once panels are gone the event should
        /// have no handlers left.
        /// </summary>
        public static void VerifyHandlers() {
            VerifyEventHandlers.VerifyUnhooked(UpdateVehicleShopSortOrder, "UpdateVehicleShopSortOrder");
        }
    }
}
