/*
 * Reserve list of recruited members drawn with the grid label prefab, whose IsFiltered returns
 * true for members that do not match the current FilterMode.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic;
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
    public class TeamMemberReserve : ListView<PersonResource, TeamMemberLabel>
    {
        public ManagementObject.ObjectType FilterMode;

        public TeamMemberReserve()
        {
            PrefabName = "TeamMemberGridLabel";
        }

        protected override bool IsFiltered(PersonResource member)
        {
            // Soldiers match only the ARMY filter; every other member falls through to the type
            // rules below.
            if (member is Soldier)
            {
                return FilterMode != ManagementObject.ObjectType.ARMY;
            }
            else
            {
                // The enum's default value matches every type except dispatchers; any other mode
                // keeps only exact type matches, so POLICE filters out a MEDICAL member.
                if (FilterMode == default(ManagementObject.ObjectType))
                {
                    return member.type == ManagementObject.ObjectType.DISPATCHER;
                }
                else
                {
                    return member.type != FilterMode;
                }
            }
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
