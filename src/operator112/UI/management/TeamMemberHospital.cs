/*
 * Lists team members in rows built from the "TeamMemberInjuredGridLabel" prefab, hiding those that
 * don't match FilterMode.
 */
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.teammembers;

namespace com.drarezo.operator112.UI.management
{
    public class TeamMemberHospital : ListView<TeamMember, TeamMemberInjuredLabel>
    {
        public ManagementObject.ObjectType FilterMode;

        public TeamMemberHospital()
        {
            this.PrefabName = "TeamMemberInjuredGridLabel";
        }

        /// <summary>
        /// A true result hides the member. Soldiers show only when FilterMode is ARMY, so with NONE
        /// every member except soldiers is listed; with POLICE only non-soldier POLICE members are
        /// listed.
        /// </summary>
        protected override bool IsFiltered(TeamMember member)
        {
            if (member is Soldier)
            {
                return FilterMode != ManagementObject.ObjectType.ARMY;
            }
            else
            {
                if (FilterMode == ManagementObject.ObjectType.NONE) return false;
                return member.type != FilterMode;
            }
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
