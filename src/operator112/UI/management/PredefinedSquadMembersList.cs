/*
 * A list view of the team members in a predefined squad, built from rows of the prefab named
 * "PredefinedTeamMemberTag".
 */
using com.drarezo.operator112.UI.common;

namespace com.drarezo.operator112.UI.management
{
    public class PredefinedSquadMembersList : ListView<PredefinedSquadTeamMember, PredefinedSquadTeamMemberTag>
    {
        private PredefinedSquadMembersList()
        {
            PrefabName = "PredefinedTeamMemberTag";
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
