/*
 * List view of team member tooltip tags built from the "TooltipTeamMemberTag" prefab;
 * CanWaitTimeUpdateElement always answers false.
 */
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;

namespace com.drarezo.operator112.UI.ingame
{

	public class TooltipTeamMemberTagList : ListView<TeamMember, TooltipTeamMemberTag>
	{
        public TooltipTeamMemberTagList() : base()
        {
            PrefabName = "TooltipTeamMemberTag";
        }


		protected override bool CanWaitTimeUpdateElement ()
		{
			return false;
		}
	}
}
