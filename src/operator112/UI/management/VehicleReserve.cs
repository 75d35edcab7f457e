/*
 * Lists reserve vehicles grouped by type, using NewVehicleLabel elements built from the
 * VehicleGridLabel prefab.
 */
using UnityEngine;
using UnityEngine.UI;

using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;


namespace com.drarezo.operator112.UI.management {
    public class VehicleReserve : ListView<VehicleInstanceCount, NewVehicleLabel> {

        public ManagementObject.ObjectType FilterMode;

        public VehicleReserve() {
            PrefabName = "VehicleGridLabel";
        }
        protected override bool IsFiltered(VehicleInstanceCount vehicle) {
            // In ARMY mode the result is true only for ARMY vehicles; in any other mode it is true
            // for vehicles of a different type. VehicleShop instead returns false for every
            // vehicle under ARMY.
            if (FilterMode == ManagementObject.ObjectType.ARMY) {
                return vehicle.vehicleInstance.Type == ManagementObject.ObjectType.ARMY;

            }
            return vehicle.vehicleInstance.Type != FilterMode;
        }
        protected override bool CanWaitTimeUpdateElement()
        {
            return false; // do not wait for time to update elements
        }
    }
}
