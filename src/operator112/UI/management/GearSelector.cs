/*
 * A sort dropdown for the gear panels. It builds its options from the GearPanel.SortOrder enum and
 * turns a chosen index into a static UpdateGearShopSortOrder event.
 */
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic;
using System;

namespace com.drarezo.operator112.UI.management
{
    public class GearSelector : SortOrderSelector
    {
        public static event LevelDataHelper.UpdateData<GearPanel.SortOrder> UpdateGearShopSortOrder;

        protected override bool ReplaceFloorSign()
        {
            return false;
        }

        protected override Type GetSortType()
        {
            return typeof(GearPanel.SortOrder);
        }

        protected override void OnOrderChange(int index)
        {
            GearPanel.SortOrder order = (GearPanel.SortOrder)index;
            // The index maps by position to a SortOrder member, so index 0 is Price and index 1 is
            // Type.
            UpdateGearShopSortOrder.SafeInvoke(order);
        }

        public static void VerifyHandlers()
        {
            // Checks that no handlers are still attached to the static event.
            VerifyEventHandlers.VerifyUnhooked(UpdateGearShopSortOrder, nameof(UpdateGearShopSortOrder));
        }
    }
}
