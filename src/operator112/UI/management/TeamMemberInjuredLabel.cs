/*
 * Fills one injured or sick team member's row in a list: name, localized occupation, portrait,
 * salary, upkeep tooltip and days until available. Sickness without injury counts down sickness
 * days and falls back to a fixed text when the phrase comes back untranslated; otherwise the
 * healing countdown is shown. Police, medical and fire members pick the skill icon and value by
 * service, and members with skills show driving and profession percentages plus a full tooltip.
 * Members without skills have their skill rows hidden; dogs and defuse robots get their own salary
 * icon and tooltip, while any other kind logs an error.
 */
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class TeamMemberInjuredLabel : ListElement<TeamMember>
    {
        /// <summary>
        /// Resources folder prefix; a skill icon name is appended to it to form the load path.
        /// </summary>
        string iconsPath = "Graphics/Icons/";
        
        private string medicalSkill = "medicalIcon";
        private string policeSkill = "gunIcon";
        private string fireSkill = "technicalIcon";
        private string dispatcherSkill = "dispatcher_actions";

        public TMPro.TextMeshProUGUI memberName;
        public TMPro.TextMeshProUGUI memberOccupation;
        public TMPro.TextMeshProUGUI drivingSkillValue;
        public TMPro.TextMeshProUGUI professionSkillValue;
        public TMPro.TextMeshProUGUI availableText;
        public TMPro.TextMeshProUGUI salaryValue;
        public PersonImageProxy PersonImage;
        public Image professionSkillIcon;
        public Image salaryIcon;
        public Sprite dogSalaryIcon;
        public Sprite robotSalaryIcon;
        public TooltipTrigger infoTooltipTrigger;

        protected override void OnSetupElementData()
        {
            // The portrait is set once at setup and set again on each update when PersonImage is
            // assigned.
            this.PersonImage.Init(this.Element.appearance);
        }

        protected override void UpdateElementData(TeamMember member)
        {
            this.memberName.text = member.appearance.FullName;

            // Unity object truth test: false when the field is unassigned or the object is
            // destroyed, which leaves occupation out of this row.
            if (memberOccupation)
            {
                string ocupation = string.Empty;

                if (!string.IsNullOrEmpty(member.OccupationName))
                {
                    // The occupation name is appended to a fixed key prefix, e.g. "Medic" becomes
                    // "text.descriptions.Medic".
                    ocupation = LEManager.Get("text.descriptions." + member.OccupationName);
                }

                this.memberOccupation.text = ocupation;
            }


            string path = this.iconsPath;
            string sText = string.Empty;
            string dText = LEManager.Get("management.teammember.skill.driving");
            // Stays 0 when the member matches none of the three services, so the profession value
            // then reads "0%".
            float skill = default(float);

            if (this.PersonImage != null)
            {
                this.PersonImage.Init(member.appearance);
            }

            this.salaryValue.text = CurrencyCharacters.GetFormattedAmount(member.Salary);
            
            // Upkeep caption followed directly by the amount formatted with a space.
            this.infoTooltipTrigger.status = LEManager.Get("text.descriptions.Upkeep")+ CurrencyCharacters.GetFormattedAmountWithSpace(member.Salary);

            // Injury takes precedence: a member who is both injured and sick shows the healing
            // countdown, not the sickness one.
            if (!member.injured && member.sickness)
            {
                var phrase = LEManager.Get("text.descriptions.AvailableSinkness");
                this.availableText.text = string.Format(phrase, member.GetDaysToHealFroomSinkness().ToString());
                // An empty result, or one equal to the raw key, is treated as an untranslated
                // phrase and replaced by a fixed text plus the day count.
                if (string.IsNullOrEmpty(availableText.text) || availableText.text == "text.descriptions.AvailableSinkness")
                {
                    this.availableText.text = "Kwaratana " + member.GetDaysToHealFroomSinkness().ToString();
                }
            }
            else
            {
                this.availableText.text = string.Format(LEManager.Get("text.descriptions.Available"),
                    member.GetDaysToHeal().ToString());
            }

            // The service checks run in order and the first match wins, so a member matching
            // several types takes the police values.
            if (SquadInfo.IsPolice(member))
            {
                path += policeSkill;
                skill = member.accuracy;
                sText = LEManager.Get("management.teammember.skill.police");
            }
            else if (SquadInfo.IsMedical(member))
            {
                path += medicalSkill;
                skill = member.firstAid;
                sText = LEManager.Get("management.teammember.skill.medical");
            }
            else if (SquadInfo.IsFire(member))
            {
                path += fireSkill;
                skill = member.technicalSkill;
                sText = LEManager.Get("management.teammember.skill.firefighter");
            }

            if (member.HasSkills)
            {
                TeamMember androidMember = member;
                this.professionSkillIcon.transform.parent.gameObject.SetActive(true);
                this.drivingSkillValue.transform.parent.gameObject.SetActive(true);
                // With no service match the path is only the folder prefix, so the load finds no
                // sprite named by a skill.
                this.professionSkillIcon.sprite = Resources.Load<Sprite>(path);

                // Skill fractions show as whole percentages: 0.756 becomes 75.6, which F0 rounds
                // to "76%".
                this.drivingSkillValue.text = string.Format("{0}%", (androidMember.drivingSkill*100f).ToString("F0"));
                this.professionSkillValue.text = string.Format("{0}%", (skill*100f).ToString("F0"));

                if (member.appearance != null)
                {
                    TeamMember member2 = androidMember;
                    var skillTooltip = infoTooltipTrigger;
                    // Passes true here for skilled members, whereas TeamMemberLabel passes false
                    // for them and true for dogs and robots.
                    TeamMemberSkillTooltip.SetTooltipDescription(member2, skillTooltip, OnsiteLogic.GetWorkReduction,
                        true);
                    // The tooltip is enabled only in this branch; the skill-less branch leaves its
                    // enabled state as it was.
                    this.infoTooltipTrigger.enabled = true;
                    string fullName = member.appearance.FullName;
                    this.infoTooltipTrigger.icon = member.appearance.Photo;
                    this.infoTooltipTrigger.icon2 = member.appearance.Hat.sprite;
                    this.infoTooltipTrigger.icon3 = member.appearance.MaskSprite;
                    this.infoTooltipTrigger.nameText = fullName;
                }
            }
            else
            {
                // Members without skills have both skill rows hidden; the skills branch above turns
                // them back on when the label is reused.
                GameObject skillObject = this.professionSkillIcon.transform.parent.gameObject;
                skillObject.SetActive(false);

                GameObject drivingObject = this.drivingSkillValue.transform.parent.gameObject;
                drivingObject.SetActive(false);


                if (member is Dog || member is DefuseRobot)
                {
                    // Dogs take dogSalaryIcon, and every DefuseRobot takes robotSalaryIcon.
                    this.salaryIcon.sprite = member is Dog ? this.dogSalaryIcon : this.robotSalaryIcon;
                    TeamMember member2 = (TeamMember) member;
                    var tooltipTrigger = infoTooltipTrigger;
                    TeamMemberSkillTooltip.SetTooltipDescription(member2, tooltipTrigger, OnsiteLogic.GetWorkReduction,
                        false);
                    infoTooltipTrigger.icon = member.appearance.Photo;
                    infoTooltipTrigger.nameText = member.appearance.FullName;

                    // Returning early skips the error log below, which is meant for other
                    // skill-less kinds.
                    return;
                }

                Debug.LogError("TeamMemberLabel you shoud add translate here");
            }
        }
    }
}
