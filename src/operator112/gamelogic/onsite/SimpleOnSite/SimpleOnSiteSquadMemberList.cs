/*
 * Lists one squad's members using the "SimpleOnSiteTeamMemberTag" prefab. GetTeamMemberTags maps
 * each member to its tag.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;

namespace com.drarezo.operator112.gamelogic.onsite.SimpleOnSite
{
    public class SimpleOnSiteSquadMemberList : ListView<TeamMember, SimpleOnSiteTeamMemberTag>
    {
        public SimpleOnSiteSquadMemberList()
        {
            PrefabName = "SimpleOnSiteTeamMemberTag";
        }

        public Dictionary<TeamMember, SimpleOnSiteTeamMemberTag> GetTeamMemberTags()
        {
            var teamMemberRectTransforms = new Dictionary<TeamMember, SimpleOnSiteTeamMemberTag>();
            foreach (var tag in elementsMap.Values)
            {
                // Dictionary.Add throws if two tags in this list return the same member.
                teamMemberRectTransforms.Add(tag.GetTeamMember(), tag);
            }

            return teamMemberRectTransforms;
        }
    }
}
