/*
 * A list view that shows skills as value bars created from the "SkillValueBar" prefab, one element
 * per Skill. Like the other ingame lists here, it returns false from the base list's
 * CanWaitTimeUpdateElement hook.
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

namespace com.drarezo.operator112.UI.ingame
{
    public class SkillList : ListView<Skill, SkillValueBar>
    {
        public SkillList()
        {
            PrefabName = "SkillValueBar";
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
