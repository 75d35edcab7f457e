/*
 * Lists team member events as MemberEventPanel rows spawned from the TeamMemberNotification
 * prefab, and answers false to the base class's CanWaitTimeUpdateElement check.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;

namespace com.drarezo.operator112.UI.management
{
    public class MemberEventsList : ListView<TeamMemberEvent, MemberEventPanel>
    {
        public MemberEventsList()
        {
            PrefabName = "TeamMemberNotification";
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
