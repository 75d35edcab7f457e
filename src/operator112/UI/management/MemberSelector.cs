/*
 * Sort-order picker for the team member shop. The selected option index is cast to
 * TeamMemberPanel.SortOrder and broadcast through a static event.
 */
using System;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.utils;
namespace com.drarezo.operator112.UI.management
{
    public class MemberSelector : SortOrderSelector
    {
        public static event LevelDataHelper.UpdateData<TeamMemberPanel.SortOrder> UpdateMembersShopSortOrder;

        protected override Type GetSortType()
        {
            return typeof(TeamMemberPanel.SortOrder);
        }

        protected override bool ReplaceFloorSign()
        {
            return true;
        }

        protected override void OnOrderChange(int index)
        {
            // The index is cast straight to the enum, so the option positions must line up with
            // the enum's underlying values.
            var sortOrder = (TeamMemberPanel.SortOrder)index;
            UpdateMembersShopSortOrder.SafeInvoke(sortOrder);
        }

        public static void VerifyHandlers()
        {
            // Passes the static event and a label to VerifyEventHandlers.VerifyUnhooked.
            VerifyEventHandlers.VerifyUnhooked(UpdateMembersShopSortOrder, "UpdateMemberShopSortOrder");
        }
    }
}
