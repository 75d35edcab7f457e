/*
 * Lists team members as TeamMemberTag elements built from the prefab named TeamMemberTag, and
 * returns false from CanWaitTimeUpdateElement.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class SquadMembersList : ListView<TeamMember,  TeamMemberTag>
    {
        public SquadMembersList()
        {
            PrefabName = "TeamMemberTag";
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
