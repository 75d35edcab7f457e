/*
 * A list view of squad member tags built from the "SelectedUnitTeamMemberTag" prefab.
 * SelectedUnitPanel fills it with active, injured and dead members in that order and adds its own
 * placeholder seats under this transform. Its CanWaitTimeUpdateElement override returns false.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.units;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.gamelogic.onsite;
using LocalizationEditor;
using UnityEngine.AI;

namespace com.drarezo.operator112.UI.ingame
{
    public class SelectedUnitTeamMemberTagList : ListView<TeamMember, SelectedUnitTeamMemberTag>
    {
        public SelectedUnitTeamMemberTagList()
        {
            PrefabName = "SelectedUnitTeamMemberTag";
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
