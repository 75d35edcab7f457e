/*
 * Shows one team member in the management squad list as a clickable tag with photo, driver icon,
 * gear slot and a remove button, and builds hover tooltips for the person and the equipped gear.
 * Start wires the remove and gear buttons and subscribes to the static GearAssigned and
 * ElementSelected events, and OnDestroy unsubscribes from both. UpdateElementData and both event
 * handlers first check that the given member is this tag's Element, so many tags can share the
 * same static events. Clicks go to the ManagementController singleton, and gear changes come back
 * through GearAssigned to redraw the gear icon and both tooltips.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LocalizationEditor;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.utils;


namespace com.drarezo.operator112.UI.management {
    /// <summary>
    /// A small generic representation of a teammember for the management interface.
    /// A name and an icon that represent a teammember and offer buttons for removal and gear assignment.
    /// </summary>
    public class TeamMemberTag : ClickableListElement<TeamMember> {
        
        /// <summary>
        /// Frame sprites swapped by ToggleSelectMember and ToggleSelectGear; the default sprite is
        /// restored on deselection.
        /// </summary>
        [Header("Sprites")]
        public Sprite memberDefaultFrame;
        public Sprite memberOnSelectFrame;

        public Sprite gearDefaultFrame;
        public Sprite gearOnSelectFrame;

        [Header("Elements")]
        public Transform PhotoProxy;
        public GameObject driverIcon;
        public Image memberFrame;
        public Image gearFrame;

        [Header("Buttons")]
        public Button removeFromSquadButton;
        public ButtonInteractableChange removeFromSquadButtonInteractableChange;

        public Button gearButton;
        public ButtonInteractableChange gearButtonInteractableChange;

        [Header("Images")]
        public PersonImageProxy PersonImage; 

        /// <summary>
        /// Gear Icon will current gear should be
        /// </summary>
        public Image gearIcon;

        /// <summary>
        /// The plus icon to show that gear icon
        /// can be assigned 
        /// </summary>
        public Image plusSign;

        /// <summary>
        /// Cached in Awake from PhotoProxy and gearButton; SetLockSwap and SetLockGearSwap block
        /// their hover swap, so both objects need a ShowSwapImageOnHover component.
        /// </summary>
        ShowSwapImageOnHover photoShowSwap;
        ShowSwapImageOnHover gearShowSwap;

        public TooltipTrigger personTooltipTrigger;
        public TooltipTrigger gearTooltipTrigger;

        void Awake() {
            photoShowSwap = PhotoProxy.gameObject.GetComponent<ShowSwapImageOnHover>();
            gearShowSwap = gearButton.gameObject.GetComponent<ShowSwapImageOnHover>();
        }

        protected override void Start() {
            base.Start();

            ButtonAssignment.Assign(
                removeFromSquadButton,
                RemoveFromSquadAction,
                ClickType.NORMAL
            );

            // Element may still be unset when Start runs; UpdateElementData also initialises the
            // photo once data arrives.
            if (Element != null) {
                PersonImage.Init(Element.appearance);
            }

            ButtonAssignment.Assign(
                gearButton,
                EditGear,
                ClickType.NORMAL
            );

            // Both are static events, so these subscriptions must be undone in OnDestroy or they
            // would keep calling into a destroyed tag.
            LevelDataHelper.GearAssigned += MoveGearLabel;

            ManagementController.ElementSelected += HandleSelection;
        }
        protected override void OnDestroy() {
            base.OnDestroy();

            LevelDataHelper.GearAssigned -= MoveGearLabel;

            ManagementController.ElementSelected -= HandleSelection;
        }
        /// <summary>
        /// Both tooltips are switched off first so a refresh for a member without appearance or
        /// gear leaves none enabled; each branch below turns its own tooltip back on.
        /// </summary>
        protected override void UpdateElementData(TeamMember member) {
            gearTooltipTrigger.enabled = false;
            personTooltipTrigger.enabled = false;

            if (Element != member) { // element must be the same as that of the parent
                return;
            }

            if (PersonImage != null) {
                PersonImage.Init(member.appearance);
            }

            // The whole gear slot is hidden for members whose canUseGear is false.
            gearButton.gameObject.SetActive(member.canUseGear);

            // Only humans with equipped gear get the gear icon and tooltip; the gear type is
            // looked up by id in GameContent.
            if (member.equippedGear != null && member.isHuman) {
                gearTooltipTrigger.enabled = true;
                GearType gearType = Singleton<GameContent>.instance.GetGearTypeById(member.equippedGear.ofTypeId);
                SetGear(gearType);
            }
            
            // showing tooltip if there is appearance
            if (member.appearance != null) {
                
                TeamMemberSkillTooltip.SetTooltipDescription(
                    member,
                    personTooltipTrigger,
                    OnsiteLogic.GetWorkReduction
                );
                personTooltipTrigger.enabled = true;

                var fullName = member.appearance.FullName;
                
                personTooltipTrigger.icon = member.appearance.Photo;
                personTooltipTrigger.icon2 = member.appearance.Hat.sprite;
                personTooltipTrigger.icon3 = member.appearance.MaskSprite;
                // Reads the gear icon's current sprite, so it reflects SetGear when that ran
                // above; with no gear it keeps whatever sprite the icon already had.
                personTooltipTrigger.secondaryIcon = gearIcon.sprite;
                personTooltipTrigger.rankIcon = member.GetRankSprite();
                personTooltipTrigger.nameText = fullName;
                // Status line is the localized upkeep label followed by the salary as formatted by
                // CurrencyCharacters.
                personTooltipTrigger.status = 
                    LEManager.Get("text.descriptions.Upkeep")
                    +CurrencyCharacters.GetFormattedAmountWithSpace(member.Salary);
            }
        }

        /// <summary>
        /// Selecting shows the highlight frame and the remove button; deselecting restores the
        /// default frame and hides the button. Driven by HandleSelection.
        /// </summary>
        public void ToggleSelectMember(bool active) {
            if (active) {
                memberFrame.sprite = memberOnSelectFrame;
            }
            else {
                memberFrame.sprite = memberDefaultFrame;
            }

            removeFromSquadButton.gameObject.SetActive(active);
        }

        public void ToggleSelectGear(bool active) {
            if (active) {
                gearFrame.sprite = gearOnSelectFrame;
            }
            else {
                gearFrame.sprite = gearDefaultFrame;
            }
        }

        public void ToggleDriverIcon(bool active) {
            driverIcon.SetActive(active);
        }

        /// <summary>
        /// Passing active true unlocks: each blocker receives !active with the same reason,
        /// covering the inherited click button, the photo hover swap and the remove button, which
        /// also has interactable set directly.
        /// </summary>
        public void SetLockSwap( bool active, EButtonInteractableReson reason) {
            buttonInteractableChange.SetBlocking(!active, reason);

            photoShowSwap.SetBlocking(!active, reason);

            removeFromSquadButton.interactable = active;
            removeFromSquadButtonInteractableChange.SetBlocking(!active, reason);
        }
        /// <summary>
        /// Gear counterpart of SetLockSwap; it blocks only the gear button's change handler and its
        /// hover swap and leaves gearButton.interactable untouched.
        /// </summary>
        public void SetLockGearSwap( bool active, EButtonInteractableReson reason) {
            gearButtonInteractableChange.SetBlocking(!active, reason);

            gearShowSwap.SetBlocking(!active, reason);
        }


        #region Callbacks

        // When the parent is clicked
        // This will be used to select a swap
        protected override void ButtonAction() {
            // The tag's sibling index, its position under its parent, is passed along with the
            // squad and member.
            TeamMember member = Element;
            MonoBehaviourSingleton<ManagementController>.instance.ReplaceMember(member.assignedSquad, member, transform.GetSiblingIndex());
        }


        void RemoveFromSquadAction() {
            TeamMember member = Element;
            // Passes this tag itself, not the member, to Unassign.
            MonoBehaviourSingleton<ManagementController>.instance.Unassign(member.assignedSquad, this);
        }

        public void EditGear() {
            TeamMember member = Element;

            // Dogs have no gear selection, so the click does nothing for them.
            if (member is Dog) {
                return;
            }

            MonoBehaviourSingleton<ManagementController>.instance.SelectGear(member.assignedSquad, member);
            // Refreshes the tag after the controller call so icons and tooltips match any change
            // it made.
            UpdateElementData(member);
        }

        /// <summary>
        /// Fills the gear icon and tooltip from gearType, but reads bonus values from
        /// Element.equippedGear, so the element must have gear equipped when this runs.
        /// </summary>
        public void SetGear(GearType gearType) {

            if (plusSign != null) plusSign.gameObject.SetActive(false);
            gearIcon.gameObject.SetActive(true);
            gearIcon.sprite = gearType.Icon;
            // tooltip for gear
            gearTooltipTrigger.enabled = true; 
            
            // Localized name and description are looked up by gear id; when a lookup is null or
            // empty, the GearType's own Name or Description is used instead.
            string _geartitle = LEManager.Get($"text.names.{gearType.Id}");
            string _desc = LEManager.Get($"text.descriptions.{gearType.Id}");
            string gTitle = string.IsNullOrEmpty(_geartitle) ? gearType.Name : _geartitle;

            string gTitleParsed = new TmpRichTextBuilder(gTitle)
                .ChangeLineAlignment("center")
                .ChangeSize(120)
                .GetResult();

            string gDesc = string.IsNullOrEmpty(_desc) ? gearType.Description : _desc;

            string bonusesTitleParsed = new TmpRichTextBuilder(LEManager.Get("text.descriptions.Bonuses"))
                .ChangeLineAlignment("center")
                .ChangeSize(120)
                .GetResult();

            // Layout: centered title at size 120, a newline shrunk to size 30 as a small gap, the
            // description, then the centered Bonuses heading; the bonus values themselves go into
            // the skills list below.
            string finalDesc = $"{gTitleParsed}{System.Environment.NewLine}" +
                $"{new TmpRichTextBuilder(System.Environment.NewLine).ChangeSize(30).GetResult()}" +
                $"{gDesc}{System.Environment.NewLine}" +
                $"{bonusesTitleParsed}";

            gearTooltipTrigger.SetTooltip(
                new TooltipText(finalDesc,
                                "#ffffff",
                                12,
                                (TextAlignmentOptions.Left)
                        ),
                    "hide"
                );


            List <Skill> skills = new List<Skill>();

            Dictionary<int, float> bonuses = new Dictionary<int, float>();
            GearInstance gear = this.Element.equippedGear;
            
            // Enum.GetValues can yield the same numeric value twice when enum members share a
            // value, so an existing key is overwritten instead of added and the last sum wins.
            foreach ( EquipmentBonus bonus in System.Enum.GetValues( typeof(EquipmentBonus))) {
                float sum = gear.SumBonus(bonus);
                int key = (int)bonus;
                if (bonuses.ContainsKey(key)) {
                    bonuses[ key ] = sum; // if a number exists update
                } else {
                    bonuses.Add(key, sum); // its not, add
                }

            }

            // ammos для gear
            GearLabel.AddWeaponStatsForGear(skills, gearType, gearType.Type);

            foreach (var bnsID in bonuses) {
                // Bonuses summing to 0 and the enum member whose numeric value is 0 are left out
                // of the tooltip.
                if (bnsID.Key == 0 || bnsID.Value == 0) continue;
                var type = (EquipmentBonus)bnsID.Key;
                var typeString = type.ToString();

                // Uses the localized bonus name when one exists, otherwise keeps the enum member
                // name.
                if (!string.IsNullOrEmpty(LEManager.Get($"text.descriptions.{typeString}"))) { 
                    typeString = LEManager.Get($"text.descriptions.{typeString}");
                }

                if (string.IsNullOrEmpty(typeString)) {
                    
                    Debug.LogError("no translation for equipment bonus: " + (EquipmentBonus)bnsID.Key);
                    continue;
                }

                string bns = default;
                // Normalises the label: first character upper case, the rest lower case,
                // underscores to spaces, so a name written like FIRE_RATE becomes "Fire rate".
                var newStrLowPlusFirstLetter = typeString.First();
                bns = $"{newStrLowPlusFirstLetter.ToString().ToUpper()}{typeString.Substring(1).ToLower()}";
                bns = bns.Replace('_',' ');
                skills.Add(new Skill(bns, bnsID.Value, 1f));
                
            }

            // Weapon stats added by GearLabel come first in this list, followed by the bonus
            // entries.
            gearTooltipTrigger.skills = skills;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Every tag receives every selection event; only the tag whose Element is the event's
        /// member reacts, and selection types other than TEAMMEMBER and GEAR are ignored.
        /// </summary>
        void HandleSelection(SelectionType selectionType, bool selected, Squad squad, TeamMember member, bool wasClicked) {

            // Emmediately don't need to handle the event if the member instance isn't the same
            if (Element != member) {
                return;
            }
            
            switch (selectionType) {
                case SelectionType.TEAMMEMBER:

                    ToggleSelectMember(selected);
                    break;

                case SelectionType.GEAR:

                    ToggleSelectGear(selected);
                    break;
            }

        }

        /// <summary>
        /// Reacts only when gear is moved onto this tag's member; a move away, with toMember false,
        /// changes nothing here.
        /// </summary>
        void MoveGearLabel(GearInstance gear, TeamMember member, Squad squad, bool toMember) {

            if (Element != member) {
                return;
            }

            if (toMember) {

                if (gear != null) {

                    // Unity's overloaded equality reports a destroyed component as null, which
                    // this checks before touching its UI.
                    if (this != null) { // not null

                        GearType gearType = Singleton<GameContent>.instance.GetGearTypeById(gear.ofTypeId);
                        // SetGear draws the new icon, then UpdateElementData rebuilds both
                        // tooltips from the member's current state.
                        SetGear(gearType);
                        UpdateElementData(Element);
                    } else { // is null
                        Debug.LogError("TeamMemberTag MoveGearLabel this is null?");
                    }

                } else {
                    Debug.LogError("TeamMemberTag MoveGearLabel gear is null why?");
                }
            }

        }

        #endregion
    }
}
