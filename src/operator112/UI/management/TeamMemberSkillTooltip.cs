/*
 * Builds the rows of a team member's skill tooltip as a list of Skill entries. CreateSkillsList
 * picks one main skill by member type and gathers seven efficiency values keyed by localized
 * label, taken either from the member's base efficiency or from a caller-supplied function. It
 * then puts the optional driving row and section header in front. SetTooltipDescription chooses
 * these options for humans versus dogs and defuse robots and stores the list on a TooltipTrigger.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;
using LocalizationEditor;
using System;
using System.Collections.Generic;
using UnityEngine;
using Skill = com.drarezo.operator112.gamelogic.Skill;

namespace com.drarezo.operator112.UI.management
{
    public class TeamMemberSkillTooltip
    {
        /// <summary>
        /// Upper bound passed with each efficiency row; the main skill and driving rows use 1
        /// instead.
        /// </summary>
        private const float EfficiencyMaxValue = 4;

        /// <summary>
        /// workReductionFunc is called only when baseEfficient is false, so with the default of
        /// true it goes unused.
        /// </summary>
        public static void SetTooltipDescription(TeamMember tm, TooltipTrigger tooltipTrigger, Func<TeamMember, OnsiteItemType, float> workReductionFunc, bool baseEfficient = true)
        {
            // Dogs and defuse robots get only the efficiency rows above zero, and no driving row or
            // section header; people get all seven rows.
            bool isNotForHuman = tm is Dog || tm is DefuseRobot;
            List<Skill> skillsForTm = CreateSkillsList(tm, workReductionFunc, baseEfficient, !isNotForHuman, !isNotForHuman);
            tooltipTrigger.skills = skillsForTm;
        }

        public static void TeamMemberToSkills(TeamMember member, out float skill, out string skillName)
        {
            skill = 0;
            skillName = string.Empty;
            // POLICE and ARMY both report accuracy under the same police label; any other type
            // returns 0 and an empty name.
            switch (member.type)
            {
                case ManagementObject.ObjectType.POLICE:
                    skill = member.accuracy;
                    skillName = LEManager.Get("management.teammember.skill.police");
                    break;
                case ManagementObject.ObjectType.ARMY:
                    skill = member.accuracy;
                    skillName = LEManager.Get("management.teammember.skill.police");
                    break;
            }
        }

        public static List<Skill> CreateSkillsList(TeamMember member, Func<TeamMember, OnsiteItemType, float> workReductionFunc,
            bool baseEfficient = false, bool onlySkillWithValue = false, bool showDrivingSkillAndEfficienciesText = true)
        {
            float skill = 0;
            string skillName = string.Empty;

            // Main skill by type: accuracy for POLICE and ARMY, first aid for MEDICAL, technical
            // skill for FIRE. Any other type keeps 0, which later leaves the main row out.
            switch (member.type)
            {
                case ManagementObject.ObjectType.POLICE:
                    skill = member.accuracy;
                    skillName = LEManager.Get("text.descriptions.skillPolice");
                    break;
                case ManagementObject.ObjectType.MEDICAL:
                    skill = member.firstAid;
                    skillName = LEManager.Get("text.descriptions.skillMedical");
                    break;
                case ManagementObject.ObjectType.FIRE:
                    skill = member.technicalSkill;
                    skillName = LEManager.Get("text.descriptions.skillFire");
                    break;
                case ManagementObject.ObjectType.ARMY:
                    skill = member.accuracy;
                    skillName = LEManager.Get("text.descriptions.skillPolice");
                    break;
            }

            // Keys are the localized labels, so rows read in the current language, and two labels
            // that translate to the same text collide as keys.
            NiceDictionary<string, float> workReductions = new NiceDictionary<string, float>();
            // Base efficiency bypasses the delegate; otherwise each of the seven item types is
            // passed to workReductionFunc.
            if (baseEfficient)
            {
                workReductions.Add(LEManager.Get("text.descriptions.Suspects"), member.GetBaseEfficiency(OnsiteItemType.SUSPECT));
                workReductions.Add(LEManager.Get("text.descriptions.Injured"), member.GetBaseEfficiency(OnsiteItemType.INJURED));
                workReductions.Add(LEManager.Get("text.descriptions.Critically injured"), member.GetBaseEfficiency(OnsiteItemType.DYING));
                workReductions.Add(LEManager.Get("text.descriptions.Fire"), member.GetBaseEfficiency(OnsiteItemType.FIRE));
                workReductions.Add(LEManager.Get("text.descriptions.Technical"), member.GetBaseEfficiency(OnsiteItemType.TECH));
                workReductions.Add(LEManager.Get("text.descriptions.Search"), member.GetBaseEfficiency(OnsiteItemType.SEARCH));
                workReductions.Add(LEManager.Get("text.descriptions.Bomb"), member.GetBaseEfficiency(OnsiteItemType.BOMB));
            }
            else
            {
                workReductions.Add(LEManager.Get("text.descriptions.Suspects"), workReductionFunc(member, OnsiteItemType.SUSPECT));
                workReductions.Add(LEManager.Get("text.descriptions.Injured"), workReductionFunc(member, OnsiteItemType.INJURED));
                workReductions.Add(LEManager.Get("text.descriptions.Critically injured"), workReductionFunc(member, OnsiteItemType.DYING));
                workReductions.Add(LEManager.Get("text.descriptions.Fire"), workReductionFunc(member, OnsiteItemType.FIRE));
                workReductions.Add(LEManager.Get("text.descriptions.Technical"), workReductionFunc(member, OnsiteItemType.TECH));
                workReductions.Add(LEManager.Get("text.descriptions.Search"), workReductionFunc(member, OnsiteItemType.SEARCH));
                workReductions.Add(LEManager.Get("text.descriptions.Bomb"), workReductionFunc(member, OnsiteItemType.BOMB));
            }

            // Fewer than seven entries means two localized labels matched; the locale and labels
            // are logged and the dictionary is rebuilt with distinct keys.
            if (workReductions.Count != 7)
            {
                Debug.LogError("Probly you add same names in skills check keys");
                Debug.Log("LEManager.CurrentLocSet=" + LEManager.CurrentLocSet);
                Debug.Log("text.descriptions.Suspects=" + LEManager.Get("text.descriptions.Suspects"));
                Debug.Log("text.descriptions.Injured=" + LEManager.Get("text.descriptions.Injured"));
                Debug.Log("text.descriptions.Critically injured=" + LEManager.Get("text.descriptions.Critically injured"));
                Debug.Log("text.descriptions.Fire=" + LEManager.Get("text.descriptions.Fire"));
                Debug.Log("text.descriptions.Technical=" + LEManager.Get("text.descriptions.Technical"));
                Debug.Log("text.descriptions.Search=" + LEManager.Get("text.descriptions.Search"));
                Debug.Log("text.descriptions.Bomb=" + LEManager.Get("text.descriptions.Bomb"));

                // Each label gets a numbered suffix inside a fully transparent color tag, so the
                // keys differ while the visible text stays the same. For example, two labels that
                // both read "X" become "X" plus a hidden 1 and "X" plus a hidden 2.
                workReductions = new NiceDictionary<string, float>();
                if (baseEfficient)
                {
                    workReductions.Add(LEManager.Get("text.descriptions.Suspects") + "<color=#00000000>1</color>" , member.GetBaseEfficiency(OnsiteItemType.SUSPECT));
                    workReductions.Add(LEManager.Get("text.descriptions.Injured") + "<color=#00000000>2</color>", member.GetBaseEfficiency(OnsiteItemType.INJURED));
                    workReductions.Add(LEManager.Get("text.descriptions.Critically injured") + "<color=#00000000>3</color>", member.GetBaseEfficiency(OnsiteItemType.DYING));
                    workReductions.Add(LEManager.Get("text.descriptions.Fire") + "<color=#00000000>4</color>", member.GetBaseEfficiency(OnsiteItemType.FIRE));
                    workReductions.Add(LEManager.Get("text.descriptions.Technical") + "<color=#00000000>5</color>", member.GetBaseEfficiency(OnsiteItemType.TECH));
                    workReductions.Add(LEManager.Get("text.descriptions.Search") + "<color=#00000000>6</color>", member.GetBaseEfficiency(OnsiteItemType.SEARCH));
                    workReductions.Add(LEManager.Get("text.descriptions.Bomb") + "<color=#00000000>7</color>", member.GetBaseEfficiency(OnsiteItemType.BOMB));
                }
                else
                {
                    workReductions.Add(LEManager.Get("text.descriptions.Suspects") + "<color=#00000000>1</color>", workReductionFunc(member, OnsiteItemType.SUSPECT));
                    workReductions.Add(LEManager.Get("text.descriptions.Injured") + "<color=#00000000>2</color>", workReductionFunc(member, OnsiteItemType.INJURED));
                    workReductions.Add(LEManager.Get("text.descriptions.Critically injured") + "<color=#00000000>3</color>", workReductionFunc(member, OnsiteItemType.DYING));
                    workReductions.Add(LEManager.Get("text.descriptions.Fire") + "<color=#00000000>4</color>", workReductionFunc(member, OnsiteItemType.FIRE));
                    workReductions.Add(LEManager.Get("text.descriptions.Technical") + "<color=#00000000>5</color>", workReductionFunc(member, OnsiteItemType.TECH));
                    workReductions.Add(LEManager.Get("text.descriptions.Search") + "<color=#00000000>6</color>", workReductionFunc(member, OnsiteItemType.SEARCH));
                    workReductions.Add(LEManager.Get("text.descriptions.Bomb") + "<color=#00000000>7</color>", workReductionFunc(member, OnsiteItemType.BOMB));
                }

            }

            List<Skill> skills = new List<Skill>();
            // When onlySkillWithValue is true, every efficiency row is kept, zero included; when
            // it is false, only values above zero are kept.
            if (onlySkillWithValue)
            {
                foreach (KeyValuePair<string, float> workReduction in workReductions)
                {
                    skills.Add(new Skill(workReduction.Key, workReduction.Value, EfficiencyMaxValue));
                }
            }
            else
            {
                foreach (KeyValuePair<string, float> workReduction in workReductions)
                {
                    if (workReduction.Value > 0)
                    {
                        skills.Add(new Skill(workReduction.Key, workReduction.Value, EfficiencyMaxValue));
                    }
                }
            }
            // A zero main skill adds no row. Otherwise it goes first, scaled against 1 with the P0
            // format, which renders 0.75 as 75%.
            if (skill != 0)
            {
                skills.Insert(0, new Skill(skillName, skill, 1, false, "{0:P0}"));
            }

            // Order matters: the header goes in at index 1 before driving is put at 0, so with a
            // main skill the rows read driving, main skill, header, then efficiencies. The index-1
            // insert needs at least one row already in the list.
            if (showDrivingSkillAndEfficienciesText)
            {
                // The header row carries only a bold name and no value.
                skills.Insert(1, new Skill(LEManager.Get("text.descriptions.Efficiencies"), useBoldName: true));
                skills.Insert(0, new Skill(LEManager.Get("text.descriptions.Driving"), member.drivingSkill, 1, false, "{0:P0}"));
            }

            return skills;
        }

        /// <summary>
        /// Also returns true for an empty list, since no value differing from zero is found.
        /// </summary>
        private static bool CheckIfSkillsIsAllZero(List<Skill> skills)
        {
            for (int i = 0; i < skills.Count; i++)
            {
                if (skills[i].value != 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
