/*
 * Fills one squad member tag: dead or injury icon, portrait, person tooltip (photo, hat, mask,
 * rank and name), and an optional gear slot with its own localized tooltip. The gear icon is also
 * passed to the person tooltip as its secondary icon.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.units;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class SelectedUnitTeamMemberTag : ListElement<TeamMember>
    {

        [SerializeField]
        private GameObject gearObject;

        [SerializeField]
        private Image gearIcon;

        [SerializeField]
        private Image injuryIcon;

        [SerializeField]
        private Image deadIcon;

        [SerializeField]
        private PersonImageProxy personImageProxy;

        [SerializeField]
        private TooltipTrigger personTooltipTrigger;

        [SerializeField]
        private TooltipTrigger gearTooltipTrigger;

        /// <summary>
        /// A member with no hp left is shown as dead, as LevelDataHelper sorts the fallen; any
        /// other injured member gets the injury icon.
        /// </summary>
        protected override void UpdateElementData(TeamMember member)
        {
            bool dead = member.hp <= 0f;
            deadIcon.gameObject.SetActive(dead);
            injuryIcon.gameObject.SetActive(!dead && member.injured);

            // The portrait proxy may be left unassigned in the prefab, but both tooltip triggers
            // and the icons are used without a null check.
            if (personImageProxy != null)
            {
                personImageProxy.Init(member.appearance);
            }

            // A member without appearance data gets no person tooltip, and its fields are left as
            // they were.
            personTooltipTrigger.enabled = member.appearance != null;
            if (member.appearance != null)
            {
                management.TeamMemberSkillTooltip.SetTooltipDescription(member, personTooltipTrigger, OnsiteLogic.GetWorkReduction);
                personTooltipTrigger.icon = member.appearance.Photo;
                personTooltipTrigger.icon2 = member.appearance.Hat.sprite;
                personTooltipTrigger.icon3 = member.appearance.MaskSprite;
                personTooltipTrigger.rankIcon = member.GetRankSprite();
                personTooltipTrigger.nameText = member.appearance.FullName;
            }

            // Members who cannot use gear, and members with none equipped, show no gear slot.
            gearTooltipTrigger.enabled = false;
            if (!member.canUseGear || member.equippedGear == null)
            {
                gearObject.SetActive(false);
                return;
            }

            // Looks up the equipped gear's type by id in the game content. The localization key is
            // built from the type id, and the tooltip is shown in white, size 12, left-aligned.
            var gearType = Singleton<gamelogic.content.GameContent>.instance.GetGearTypeById(member.equippedGear.ofTypeId);
            gearObject.SetActive(true);
            gearIcon.sprite = gearType.Icon;
            personTooltipTrigger.secondaryIcon = gearIcon.sprite;
            gearTooltipTrigger.SetTooltip(new TooltipText(
                LocalizationEditor.LEManager.Get($"text.descriptions.{gearType.Id}"),
                "#FFFFFF",
                12,
                TextAlignmentOptions.Left), "hide");
            gearTooltipTrigger.enabled = true;
        }
    }
}
