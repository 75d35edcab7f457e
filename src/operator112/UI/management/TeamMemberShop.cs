/*
 * Shop list of buyable members with its own label prefab; it filters by member type like the
 * reserve list, but has no special case for soldiers.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class TeamMemberShop : ListView<PersonResource, TeamMemberShopLabel>
    {
        public ManagementObject.ObjectType FilterMode;

        public TeamMemberShop()
        {
            PrefabName = "TeamMemberShopGridLabel";
        }

        protected override bool IsFiltered(PersonResource member)
        {

            // At the default filter value only dispatchers are excluded; any other value keeps
            // just the members whose type equals it, so ARMY keeps only ARMY-typed members.
            if (FilterMode == default(ManagementObject.ObjectType))
            {
                return member.type == ManagementObject.ObjectType.DISPATCHER;
            }
            else
            {
                return member.type != FilterMode;
            }
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
