/*
 * Pairs a chosen team member with the squad's vehicle and gear type, and renders that pairing as
 * one row in a squad's member list. The row shows the photo with the gear's hat when it has one,
 * plus the name and gear icon. It also fills two tooltips: one for the member's skills, upkeep and
 * icons, and one for the gear's description and nonzero equipment bonuses.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;
using com.drarezo.utilities.extensions;
using LocalizationEditor;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    /// <summary>
    /// Plain holder filled by PredefinedSquadLabel, one per filled member slot; the vehicle and
    /// gear are the squad's choices, not the member's own.
    /// </summary>
    public class PredefinedSquadTeamMember
    {
        public TeamMember teamMember;
        public VehicleType vehicle;
        public GearType gearType;

        public PredefinedSquadTeamMember(TeamMember teamMember, VehicleType vehicle, GearType gearType)
        {
            this.teamMember = teamMember;
            this.vehicle = vehicle;
            this.gearType = gearType;
        }
    }

    public class PredefinedSquadTeamMemberTag : ListElement<PredefinedSquadTeamMember>
    {
        [SerializeField] private PersonImageProxy photoProxy;
        [SerializeField] private TextMeshProUGUI name;
        [SerializeField] private GameObject gearGo;
        [SerializeField] private Image gearIcon;
        [SerializeField] private TooltipTrigger tooltipTrigger;
        [SerializeField] private TooltipTrigger gearTooltipTrigger;

        protected override void UpdateElementData(PredefinedSquadTeamMember element)
        {
            // A gear hat replaces the member's own hat in the photo; with no hat the photo comes
            // straight from the appearance.
            if (element.gearType.HatType != HatType.NONE)
            {
                photoProxy.Init(element.teamMember.appearance.Photo,
                    FacesDatabase.instance.GetTeamMemberHat(element.gearType.HatType),
                    element.teamMember.appearance.MaskSprite);
            }
            else
            {
                photoProxy.Init(element.teamMember.appearance);
            }

            name.text = element.teamMember.appearance.name;
            gearIcon.sprite = element.gearType.Icon;

            // The gear row is only ever hidden here, never shown again.
            if (!element.teamMember.canUseGear)
                gearGo.SetActive(false);

            if (element.teamMember.appearance != null)
            {
                var teamMember = element.teamMember;

                // Work reduction in the skill tooltip is computed with this row's gear and vehicle
                // rather than the member's current ones.
                TeamMemberSkillTooltip.SetTooltipDescription(teamMember, tooltipTrigger,
                    (t, o) => OnsiteLogic.GetWorkReduction(t, o, element.gearType, element.vehicle));

                tooltipTrigger.enabled = true;
                
                var tooltipName = element.teamMember.appearance.FullName;
                tooltipTrigger.icon = element.teamMember.appearance.Photo;
                // Uses the same hat choice as the photo above, so the tooltip and the row match.
                tooltipTrigger.icon2 = element.gearType.HatType != HatType.NONE
                    ? FacesDatabase.instance.GetTeamMemberHat(element.gearType.HatType)
                    : element.teamMember.appearance.Hat.sprite;
                tooltipTrigger.icon3 = element.teamMember.appearance.MaskSprite;
                // Gear and rank icons are set only for human members.
                if (teamMember.isHuman)
                {
                    tooltipTrigger.secondaryIcon = gearIcon.sprite;
                    tooltipTrigger.rankIcon = element.teamMember.GetRankSprite();
                }

                tooltipTrigger.nameText = tooltipName;

                var upkeep = "text.descriptions.Upkeep".Localize();
                // Status line is the localized upkeep label followed by the salary formatted as
                // money.
                tooltipTrigger.status = upkeep + element.teamMember.Salary.AsMoney();

                var gearType = element.gearType;
                gearTooltipTrigger.SetTooltip(new TooltipText(
                    LEManager.Get($"text.descriptions.{gearType.Id}"),
                    "#FFFFFF",
                    12,
                    TextAlignmentOptions.Left), "hide");

                //skills
                var skills = new List<Skill>();
                // Keyed by the enum's integer value, so enum names that share a value overwrite
                // one entry instead of failing on Add.
                var equipmentBonuses = new Dictionary<int, float>();
                foreach (EquipmentBonus value in System.Enum.GetValues(typeof(EquipmentBonus)))
                {
                    var bonus = gearType.SumBonus(value);
                    var key = (int) value;
                    if (equipmentBonuses.ContainsKey(key))
                        equipmentBonuses[key] = bonus;
                    else
                    {
                        equipmentBonuses.Add(key, bonus);
                    }
                }

                foreach (var bonus in equipmentBonuses)
                {
                    // Key 0 and zero-valued bonuses are left out, so gear with no bonuses gets an
                    // empty skill list.
                    if (bonus.Key == 0 || bonus.Value == 0)
                        continue;

                    var eb = (EquipmentBonus) bonus.Key;
                    var translationKey = eb.ToString();
                    translationKey = ("text.descriptions." + translationKey).Localize();
                    // The empty check also protects First() below, which would throw on an empty
                    // string.
                    if (string.IsNullOrEmpty(translationKey))
                    {
                        Debug.LogError("no translation for equipment bonus: " + ((EquipmentBonus) bonus.Key).ToString());
                        continue;
                    }

                    // Capitalizes the first character, lowercases the rest and turns underscores
                    // into spaces, e.g. "FIRE_RESISTANCE" becomes "Fire resistance".
                    var skillDescString = translationKey.First().ToString().ToUpper() +
                                          translationKey.Substring(1).ToLower();
                    skillDescString = skillDescString.Replace('_', ' ');
                    skills.Add(new Skill(skillDescString, bonus.Value, 1, false, null));
                }

                gearTooltipTrigger.skills = skills;
            }
        }
    }
}
