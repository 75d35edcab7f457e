/*
 * Lists squads using the "SimpleOnSiteSquadLabel" prefab. GetTeamMemberTags merges every label's
 * member tags into one map.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;

namespace com.drarezo.operator112.gamelogic.onsite.SimpleOnSite
{
    public class SimpleOnSiteSquadList : ListView<Squad, SimpleOnSiteSquadLabel>
    {
        public SimpleOnSiteSquadList()
        {
            PrefabName = "SimpleOnSiteSquadLabel";
        }

        public Dictionary<TeamMember, SimpleOnSiteTeamMemberTag> GetTeamMemberTags()
        {
            var tags = new Dictionary<TeamMember, SimpleOnSiteTeamMemberTag>();
            // A member appearing under several labels keeps the first tag found, so Add never sees
            // a duplicate.
            foreach (var squadLabel in elementsMap.Values)
                foreach (var memberTag in squadLabel.squadMembers.GetTeamMemberTags())
                    if (!tags.ContainsKey(memberTag.Key))
                        tags.Add(memberTag.Key, memberTag.Value);

            return tags;
        }
    }
}
