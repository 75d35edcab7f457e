/*
 * Lists purchasable vehicles, using VehicleShopLabel elements built from the VehicleShopGridLabel
 * prefab, and flags each vehicle by comparing its type with FilterMode.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;


namespace com.drarezo.operator112.UI.management {
    public class VehicleShop : ListView<VehicleInstance, VehicleShopLabel> {

        public ManagementObject.ObjectType FilterMode;

        public VehicleShop() {
            PrefabName = "VehicleShopGridLabel";
        }

        protected override bool IsFiltered(VehicleInstance vehicle) {
            // In ARMY mode no vehicle is flagged; otherwise any vehicle whose type differs from
            // FilterMode is.
            if (FilterMode == ManagementObject.ObjectType.ARMY) return false;
            return vehicle.Type != FilterMode;
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false; // do not wait for time to update elements
        }
    }
}
