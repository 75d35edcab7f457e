/*
 * Lists team members with the same injured-member row prefab as the hospital list, but filters
 * purely by type: NONE shows everyone, and any other mode shows only members of that type,
 * soldiers included.
 */
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic.dispatchers;

namespace com.drarezo.operator112.UI.management
{
    public class TeamMemberPandemic : ListView<TeamMember, TeamMemberInjuredLabel>
    {
        public ManagementObject.ObjectType FilterMode;

        public TeamMemberPandemic()
        {
            this.PrefabName = "TeamMemberInjuredGridLabel";
        }

        protected override bool IsFiltered(TeamMember member)
        {
            if (FilterMode == ManagementObject.ObjectType.NONE) return false;
            return member.type != FilterMode;
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
