/*
 * Clickable management label for a PersonResource: a click assigns the member through
 * ManagementController, and an optional remove button removes the member from the reserve.
 * UpdateElementData first resets what an earlier member may have changed (dispatcher tooltips off,
 * default salary icon, skill rows shown), so a refilled label keeps nothing from before. It then
 * fills name, occupation, portrait, salary and tooltip before branching on three kinds: members
 * with skills show driving and profession percentages, dispatchers show actions per minute and,
 * outside the shop, their district count, while dogs and defuse robots hide the skill rows.
 * Non-shop dispatcher labels register themselves on the dispatcher as myLabel.
 */
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using com.drarezo.worldmaker.data;
using com.drarezo.utilities.extensions;

using UnityEngine;
using UnityEngine.UI;
using LocalizationEditor;

namespace com.drarezo.operator112.UI.management
{
    public class TeamMemberLabel : ClickableListElement<PersonResource>
    {
        string iconsPath = "Graphics/Icons/";
        private string medicalSkill = "medicalIcon";
        private string policeSkill = "gunIcon";
        private string fireSkill = "technicalIcon";
        private string dispatcherSkill = "dispatcher_actions";
        private string districtsIcon = "district_icon";

        /// <summary>
        /// Enabled only while a dispatcher is shown; every update turns them off first.
        /// </summary>
        [SerializeField] private TooltipTrigger[] dispatcherTooltips;
        [SerializeField] private Button removeButton;

        /// <summary>
        /// Set by UpdateElementData and read by Start, the click action, the remove button and the
        /// drag handler.
        /// </summary>
        public PersonResource member;
        public TMPro.TextMeshProUGUI memberName;
        public TMPro.TextMeshProUGUI memberOccupation;
        public TMPro.TextMeshProUGUI drivingSkillValue;
        public TMPro.TextMeshProUGUI professionSkillValue;
        public TMPro.TextMeshProUGUI salaryValue;
        public PersonImageProxy PersonImage;
        public Image professionSkillIcon;
        public Image drivingSkillIcon;
        public Image salaryIcon;
        public Sprite dogSalaryIcon;
        public Sprite robotSalaryIcon;
        public Sprite defaultSalarySprite;

        public TooltipTrigger infoTooltipTrigger;
        public TooltipTrigger upkeepTooltipTrigger;

        protected override void Start()
        {
            base.Start();
            // The member may not be set yet when Start runs, in which case the portrait waits for
            // UpdateElementData.
            if (this.member != null)
            {
                this.PersonImage.Init(this.member.appearance);
            }

            if (this.removeButton != null)
            {
                // The lambda reads the field at click time, so it removes whichever member the
                // label shows then.
                ButtonAssignment.Assign(removeButton, () =>
                {
                    LevelDataHelper.RemoveReservedMember(member);
                });
            }
        }

        protected override void ButtonAction()
        {
            ManagementController.instance.Assign(this.member, false);
        }

        protected override void UpdateElementData(PersonResource member)
        {
            // Resets come first, before any branch, so the dispatcher and skill-less branches can
            // switch things off safely.
            SetStateOfDispatcherTooltips(false);

            this.salaryIcon.sprite = defaultSalarySprite;
            UnityEngine.GameObject drivingObject = this.drivingSkillValue.transform.parent.gameObject;
            UnityEngine.GameObject spec1Object = this.professionSkillIcon.transform.parent.gameObject;

            drivingObject.SetActive(true);
            spec1Object.SetActive(true);

            this.member = member;
            // Driving value and icon are shown again because the shop dispatcher branch hides
            // them.
            this.drivingSkillValue.gameObject.SetActive(true);
            this.drivingSkillIcon.gameObject.SetActive(true);
            this.drivingSkillValue.transform.parent.gameObject.SetActive(true);

            this.memberName.text = member.appearance.FullName;

            if (memberOccupation)
            {
                string ocupation = string.Empty;

                if (!string.IsNullOrEmpty(member.OccupationName))
                {
                    ocupation = LEManager.Get("text.descriptions." + member.OccupationName);
                }

                this.memberOccupation.text = ocupation;
            }


            string path = this.iconsPath;
            string sText = string.Empty;
            string dText = LEManager.Get("management.teammember.skill.driving");
            float skill = default(float);

            if (this.PersonImage != null)
            {
                this.PersonImage.Init(member.appearance);
            }

            var memberSalary = member.Salary;
            
            this.salaryValue.text = CurrencyCharacters.GetFormattedAmount(memberSalary);
            var upkeepCurrency = CurrencyCharacters.GetFormattedAmountWithSpace(memberSalary);
            this.infoTooltipTrigger.status =
                LEManager.Get("text.descriptions.Upkeep") + upkeepCurrency;
            
            this.infoTooltipTrigger.enabled = true;
            this.infoTooltipTrigger.icon = member.appearance.Photo;
            this.infoTooltipTrigger.icon2 = member.appearance.Hat.sprite;
            this.infoTooltipTrigger.icon3 = member.appearance.MaskSprite;
            this.infoTooltipTrigger.nameText = member.appearance.FullName;
            
            var teamMember = member as TeamMember;
            // Gear and rank icons are set only for human TeamMembers with equipped gear.
            if (teamMember != null && teamMember.equippedGear != null && teamMember.isHuman)
            {
                infoTooltipTrigger.secondaryIcon = teamMember.equippedGear.GearType.Icon;
                infoTooltipTrigger.rankIcon = teamMember.GetRankSprite();
            }

            if (this.upkeepTooltipTrigger != null)
            {
                // Fixed reserve-salary text in white, size 12, centered.
                this.upkeepTooltipTrigger.SetTooltip(new TooltipText(LEManager.Get("text.descriptions.ReserveSalary"), "#FFFFFF", 12,
                    TMPro.TextAlignmentOptions.Center), "hide");
            }

            if (SquadInfo.IsPolice(member))
            {
                path += policeSkill;
                // These casts throw InvalidCastException if a member that is not a TeamMember
                // passes a service check.
                skill = ((TeamMember) member).accuracy;
                sText = LEManager.Get("management.teammember.skill.police");
            }
            else if (SquadInfo.IsMedical(member))
            {
                path += medicalSkill;
                skill = ((TeamMember) member).firstAid;
                sText = LEManager.Get("management.teammember.skill.medical");
            }
            else if (SquadInfo.IsFire(member))
            {
                path += fireSkill;
                skill = ((TeamMember) member).technicalSkill;
                sText = LEManager.Get("management.teammember.skill.firefighter");
            }
            else if (member is Dispatcher)
            {
                path += dispatcherSkill;
                Dispatcher dispatcherMember = (Dispatcher) member;
                // Actions per minute rather than a fraction; it is shown with one decimal below,
                // e.g. 12.34 becomes "12.3".
                skill = dispatcherMember.ActionsPerMinute;
            }

            // Every member with skills is cast to TeamMember, so HasSkills must only hold for
            // TeamMember instances.
            if (member.HasSkills)
            {
                TeamMember androidMember = (TeamMember) member;
                this.professionSkillIcon.sprite = Resources.Load<Sprite>(path);

                this.drivingSkillValue.text = string.Format("{0}%", (androidMember.drivingSkill*100f).ToString("F0"));
                // 0.756 becomes 75.6 and F0 rounds it to "76%".
                this.professionSkillValue.text = string.Format("{0}%", (skill*100f).ToString("F0"));

                if (member.appearance != null)
                {
                    TeamMember member2 = (TeamMember) androidMember;
                    var tooltipTrigger = this.infoTooltipTrigger;
                    TeamMemberSkillTooltip.SetTooltipDescription(member2, tooltipTrigger, OnsiteLogic.GetWorkReduction,
                        false);
                }
            }
            else if (member is Dispatcher)
            {
                SetStateOfDispatcherTooltips(true);
                Dispatcher dispatcher = member as Dispatcher;

                professionSkillIcon.sprite = Resources.Load<Sprite>(path);

                this.professionSkillValue.text = skill.ToString("F1");

                this.infoTooltipTrigger.skills = dispatcher.SkillsList;

                // Shop labels hide the driving row; other labels reuse that slot for the district
                // count with the district icon, e.g. "3" for three districts.
                if ((this as TeamMemberShopLabel) != null)
                {
                    this.drivingSkillValue.gameObject.SetActive(false);
                    this.drivingSkillIcon.gameObject.SetActive(false);
                }
                else
                {
                    this.drivingSkillIcon.sprite = Resources.Load<Sprite>(iconsPath + districtsIcon);
                    this.drivingSkillValue.text = dispatcher.Districts.Count.ToString();


                    // Links the dispatcher back to the label that currently shows it.
                    if (dispatcher.myLabel != this)
                    {
                        dispatcher.myLabel = this;
                    }
                }
            }
            else
            {
                UnityEngine.GameObject specGO = professionSkillIcon.transform.parent.gameObject;
                // Both skill rows are hidden for skill-less members; the resets at the top show
                // them again on the next update.
                specGO.SetActive(false);

                UnityEngine.GameObject drivingGO = this.drivingSkillValue.transform.parent.gameObject;
                drivingGO.SetActive(false);

                if (member is Dog || member is DefuseRobot)
                {
                    this.salaryIcon.sprite = member is Dog ? this.dogSalaryIcon : this.robotSalaryIcon;
                    TeamMember member2 = (TeamMember) member;
                    var tooltipTrigger = this.infoTooltipTrigger;
                    // Dogs and robots pass true, where skilled members above pass false.
                    TeamMemberSkillTooltip.SetTooltipDescription(member2, tooltipTrigger, OnsiteLogic.GetWorkReduction,
                        true);
                    infoTooltipTrigger.icon = member.appearance.Photo;
                    infoTooltipTrigger.nameText = member.appearance.FullName;

                    return;
                }

                Debug.LogError("TeamMemberLabel you shoud add translate here");
            }
        }

        private void SetStateOfDispatcherTooltips(bool state)
        {
            // The array must be assigned: foreach over a null array throws NullReferenceException.
            foreach (var tooltip in dispatcherTooltips)
            {
                tooltip.enabled = state;
            }
        }
    }
}
