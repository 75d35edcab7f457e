/*
 * Fills one squad row: its member list from element.members and its vehicle icon.
 */
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;

namespace com.drarezo.operator112.gamelogic.onsite.SimpleOnSite
{
    public class SimpleOnSiteSquadLabel : ListElement<Squad>
    {
        public VehicleIcon vehicleIcon;

        public SimpleOnSiteSquadMemberList squadMembers;

        protected override void UpdateElementData(Squad element)
        {
            squadMembers.UpdateList(element.members);
            vehicleIcon.SetSquad(element);
        }
    }
}
