/*
 * Drives one row of the squad management list. It mirrors a Squad's name, list position, vehicle
 * and members into UI widgets, and turns the row's buttons, inputs and pointer events into calls
 * on ManagementController and LevelDataHelper. Data comes in through UpdateElementData, which runs
 * UpdateContents and UpdateMembers and then lets ProgressController apply its locks. Edits go out
 * by renaming the squad or reordering levelData.squads, then asking LevelDataHelper to rebuild the
 * list. OnSetupElementData and OnDespawnElementData must come in pairs: the first subscribes to
 * static events and registers with ProgressController, and the second undoes both. Visual state is
 * a set of flags in currentAnimationState that handlers add or remove without touching the others.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.worldmaker.data;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.management {
    /// <summary>
    /// NewSquadLabel.
    /// 
    ///---> Functionality
    /// Class creating squad labels. Has to use service class squad
    /// managment.
    /// </summary>
    public class NewSquadLabel : SquadLabelTemplate<Squad>, IPointerEnterHandler, IPointerExitHandler {
        /// <summary>
        /// Read-only view of the flag that DisplayWarningMessage sets. While it is true, clearing
        /// the message with an empty string only drops the WARNING highlight and leaves the warning
        /// panel on screen.
        /// </summary>
        public bool WarningNeedToStayTillValidation {
            get { return warningNeedToStayTillValidation; }
        }
        #region Constants and variables
        
        /// <summary>
        /// Full-opacity white and half-transparent white are applied to the frame images by
        /// ToggleVehicleSelect to show whether this squad's vehicle is the selected one.
        /// </summary>
        private Color activeColor = new Color(1f, 1f, 1f, 1f);
        private Color inactiveColor = new Color(1f, 1f, 1f, 0.5f);
        [Header("Elements")]

        public GameObject assignTeamMemberButtonGO;
        public GameObject assignTeamMemberActiveBackgroundGO;
        public GameObject assignVehicleActiveBackgroundGO;
        public GameObject editIcon;
        public GameObject warningMessage;
        [Header("Images")]
        public Image unitFrame;
        public Image frameDecoLeft;
        public Image frameDecoRight;
        public Image nameLabelBackground;
        public Image deleteButtonBackground;
        [Header("Text")]
        public TextMeshProUGUI warningText;
        public TMP_InputField nameInput;
        public TMP_InputField number;

        [Header("Buttons")]
        public Button chooseTeamMemberButton;
        public ButtonInteractableChange chooseTeamMemberButtonInteractableChange;
        public Button chooseVehicleButton;
        public ButtonInteractableChange chooseVehicleButtonInteractableChange;
        public Button removeSquadButton;
        public ButtonInteractableChange removeSquadButtonInteractableChange;
        public Button arrowUp;
        public Button arrowDown;
        [Header("Toggles")]
        public Toggle usableByDispatchersToggle;
        
        [Header("Misc")]
        public GameObject ShinePrefab;
        public ShowSwapImageOnHover ShowSwapElement;
        public TooltipTrigger tooltipTrigger;
        public TooltipTrigger warningTooltipTrigger;
        public SquadMembersList squadMembersList;
        public RectTransform layoutParentRectTransform;
        public GameObject vehicleSelectionMarker;
        public Animator BackgroundAnimator;

        /// <summary>
        /// Bit set of SelectableBackgroundHighlightState flags. Handlers OR a flag in or mask it
        /// out, so selection, hover, drag and warning can all be active at once.
        /// </summary>
        private SelectableBackgroundHighlightState currentAnimationState;
        
        public Sprite vehicleIconBackground;
        
        
        /// <summary>
        /// Found in the parent hierarchy in Start. HandleSelection checks it for null before using
        /// it.
        /// </summary>
        private SquadsPanel squadsPanel;

        public RectTransform rectTransform;

        /// <summary>
        /// Set from DisplayWarningMessage and cleared only in UpdateContents, when the name input
        /// already matches the squad name.
        /// </summary>
        private bool warningNeedToStayTillValidation = false;
        
        /// <summary>
        /// Tracks whether OnSetupElementData has run without a matching OnDespawnElementData. It is
        /// used only to log unbalanced calls.
        /// </summary>
        private bool OnSetupElementDataWas;
        /// <summary>
        /// Keeps MoveTransformDown and MoveTransformUp balanced, so repeated presses never shift
        /// the label more than one step.
        /// </summary>
        private bool _moved;
        /// <summary>
        /// Guards ProgressController registration so that Start and OnSetupElementData together add
        /// this label only once until despawn resets it.
        /// </summary>
        private bool registeredWithProgressController;
        #endregion
        private void Awake() {
        }
        protected override void Start() {
            //- base
            base.Start();
            
            // The toggle writes straight into the squad's UsableByDispatcher flag.
            // UpdateElementData sets isOn from the squad, which can also fire this listener.
            usableByDispatchersToggle.onValueChanged.AddListener(SetUsableByDispatcherState);
            
            //- button delegate
            ButtonAssignment.Assign(chooseTeamMemberButton, SelectAddingTeamMemberAction);
            ButtonAssignment.Assign(chooseVehicleButton, SelectVehicleAction);
            ButtonAssignment.Assign(removeSquadButton, RemoveSquad);
            ButtonAssignment.Assign(arrowUp, ArrowUpAction);
            ButtonAssignment.Assign(arrowDown, ArrowDownAction);
            
            // Caches the enclosing panel, which is used for centering, clearing warnings and the
            // scroll rect. It stays null when the label has no SquadsPanel ancestor.
            squadsPanel = GetComponentInParent<SquadsPanel>();

            rectTransform = GetComponent<RectTransform>();
            // Both input fields get their caret put back under layout control, so the caret is
            // sized along with the text.
            SetCaretLayout(nameInput);
            SetCaretLayout(number);
            
            //- prepare listeners for Progress controller
            nameInput.onEndEdit.AddListener(NameEditEnded);
            // Runs on every keystroke, only to rebuild the layout. The rename is committed on end
            // edit.
            nameInput.onValueChanged.AddListener(NameEdit);
            // Typing a number and finishing the edit moves the squad to that position in the list.
            number.onEndEdit.AddListener(IndexChanged);

            currentAnimationState = SelectableBackgroundHighlightState.NONE;
            
            // The label is registered here and again on each setup, and unregistered on despawn,
            // so a label reused from the pool is registered once more.
            RegisterWithProgressController();
            
        }

        private void RegisterWithProgressController() {
            // Returns early if already registered, so a second call before despawn does not add
            // the label to ProgressController twice.
            if (registeredWithProgressController) {
                return;
            }
            ProgressController.instance.AddNewLabel(this);
            registeredWithProgressController = true;
        }

        private void SetUsableByDispatcherState(bool state) {
            // Toggle changes that arrive before a squad is bound are ignored, and no click sound
            // plays for them.
            if (Element == null) {
                return;
            }
            Element.UsableByDispatcher = state;
            MenuAudio.instance.ButtonClicked();
        }

        private void SetCaretLayout(TMP_InputField inputField) {
            TMP_SelectionCaret selectionCaret = inputField.GetComponentInChildren<TMP_SelectionCaret>();
            if (selectionCaret != null) {
                LayoutElement layoutElement = selectionCaret.GetComponent<LayoutElement>();
                if (layoutElement != null) {
                    // Setting ignoreLayout to false makes the caret object take part in the
                    // parent's layout pass.
                    layoutElement.ignoreLayout = false;
                } else {
                    Debug.LogError("NewSquadLabel LayoutElement  is null");
                }
            } else {
                Debug.LogError("NewSquadLabel TMP_SelectionCaret  is null");
            }
        }

        private void SetHighlightState(SelectableBackgroundHighlightState state) {
            // When the animator is disabled, the new state is dropped without being stored, so
            // currentAnimationState keeps its old value; OnEnable re-sends whatever was stored
            // last.
            if (!BackgroundAnimator.enabled) {
                return;
            }
            // Stores the state before pushing it to the animator, so later flag edits build on
            // what was actually shown.
            currentAnimationState = state;
            SelectableBackground.SetStateForAnimator(BackgroundAnimator, state);
        }

        public void SetDragState(bool state) {
            if (state) {
                // Adds DRAGGED to the flags already set. For example, SELECTED|MOUSEOVER becomes
                // SELECTED|MOUSEOVER|DRAGGED, and turning drag off later removes only DRAGGED.
                SetHighlightState(currentAnimationState | SelectableBackgroundHighlightState.DRAGGED);
            } else {
                SetHighlightState(currentAnimationState & ~SelectableBackgroundHighlightState.DRAGGED);
            }
        }

        private void OnEnable() {
            // Re-applies the stored flags because the Animator loses its parameter state while the
            // object is inactive.
            SetHighlightState(currentAnimationState);
        }

        protected override void OnSetupElementData() {
            // A second setup without a despawn in between only logs a warning. The subscriptions
            // below would then be added a second time.
            if (OnSetupElementDataWas) {
                Debug.LogWarning("OnSetupElementDataWas==true OnSetupElementData why?");
            }
            OnSetupElementDataWas = true;
            
            //-- reset graphics
            vehicleIcon.gameObject.SetActive(false);

            // These five static subscriptions are matched by five unsubscriptions in
            // OnDespawnElementData. Without them, a pooled label would keep reacting to events for
            // squads it no longer shows.
            LevelDataHelper.DisplayWarningMessage += DisplayWarningMessage;
            ManagementController.ElementSelected += HandleSelection;
            LevelDataHelper.SquadUpdated += UpdateSquadLabel;
            ProgressData.UnlockedFeatures += UpdateFeatures;
            ViewData.FilterUpdated += MoveArrowStateChange;
            RegisterWithProgressController();
        }

        /// <summary>
        /// Mirror of OnSetupElementData: it unsubscribes the same events and removes the label from
        /// ProgressController, so the next setup starts clean.
        /// </summary>
        protected override void OnDespawnElementData() {
            if (!OnSetupElementDataWas) {
                Debug.LogWarning("OnSetupElementDataWas==false OnDespawnElementData why?");
            }
            OnSetupElementDataWas = false;
            
            base.OnDespawnElementData();

            LevelDataHelper.SquadUpdated -= UpdateSquadLabel;
            LevelDataHelper.DisplayWarningMessage -= DisplayWarningMessage;
            ProgressData.UnlockedFeatures -= UpdateFeatures;
            ManagementController.ElementSelected -= HandleSelection;
            ViewData.FilterUpdated -= MoveArrowStateChange;
            // Removal is skipped when no ProgressController instance exists. The registration flag
            // is still reset below.
            if (ProgressController.instance != null) {
                ProgressController.instance.RemoveFromList(this);
            }
            // Resetting the flag lets the next RegisterWithProgressController call add this label
            // again.
            registeredWithProgressController = false;
        }

        protected override void ButtonAction() {
            // The click on the label body goes to the controller, which raises ElementSelected;
            // HandleSelection then applies the visual change.
            ManagementController.instance.SelectSquad(Element);
        }

        /// <summary>
        /// Selects vehicle for squad through the management controller.
        /// </summary>
        private void SelectVehicleAction() {
            // Squads of type ARMY cannot pick a vehicle, so the click does nothing. A null Element
            // still reaches the controller.
            if (Element != null &&
                Element.Type == ManagementObject.ObjectType.ARMY) {
                return;
            }

            ManagementController.instance.SelectVehicle(Element);
        }

        /// <summary>
        /// Selects squad for adding team members through the management controller.
        /// </summary>
        private void SelectAddingTeamMemberAction() {
            // Hands the squad to the controller, which answers through ElementSelected with the
            // TEAMMEMBER type; that turns on the glow in HandleSelection.
            ManagementController.instance.SelectAddingMembers(Element);
        }

        private void RemoveSquad() {

            // ARMY squads need a confirmation popup with RemoveSquadConfirmed as its confirm
            // callback. Other squads are removed at once.
            if (Element != null && Element.Type == ManagementObject.ObjectType.ARMY) {
                PopUpWindow.CreatePopUpWindow(SceneLoader.instance.SceneLoaderCanvas,
                    LEManager.Get("text.descriptions.removeArmyPopup"), RemoveSquadConfirmed, null);
            }
            else {
                RemoveSquadConfirmed();
            }
            
        }

        private void RemoveSquadConfirmed() {
            //--- on removing set course icon inactive
            vehicleIcon.gameObject.SetActive(false);
            // Removal happens through the controller. This label does not despawn itself here.
            ManagementController.instance.Remove(Element);
        }
        private void UpdateFeatures(ProgressData progressData) {
            // Any unlock of a progress feature refreshes the whole label, including a new shine
            // effect, so locks and toggles match the new progress.
            UpdateSquadLabel(Element);
        }

        /// <summary>
        /// Main squad UI updating method.
        /// </summary>
        protected override void UpdateElementData(Squad squad) {
            // A null squad logs a warning and leaves every widget as it was.
            if (squad == null) {
                Debug.LogWarning("element == null not UpdateElementData");
                return;
            }
            
            // Setting isOn can fire the toggle's onValueChanged listener, which writes the same
            // value back to the squad.
            usableByDispatchersToggle.isOn = squad.UsableByDispatcher;
            UpdateContents();
            UpdateMembers();
            // Progress locks are applied after contents and members are refreshed, so they act on
            // the member tags that exist now.
            ProgressController.instance.LockSquadFeaturesByProgress(this);
            
            // A squad with no members gets its delete button blocked, with the progress-data
            // reason passed to SetLockSquadDelete.
            if (squad.members.Count == 0) {
                SetLockSquadDelete(true, EButtonInteractableReson.ReasonProgresData);
            }

            // The displayed number counts from the end of levelData.squads. With 5 squads, index 0
            // shows "05" and index 4 shows "01". IndexChanged and the arrow buttons rely on this
            // reversed mapping.
            number.text = $"{MonoBehaviourSingleton<GameManager>.instance.levelData.squads.Count - MonoBehaviourSingleton<GameManager>.instance.levelData.squads.IndexOf(squad):00}";
            
            // The shine effect is spawned once per squad. The flag is stored on the squad, so
            // rebinding a pooled label does not repeat it.
            if (!squad.wasAddedToList) {
                GameObject shine = Instantiate(ShinePrefab);
                shine.transform.SetParent(transform, false);
                squad.wasAddedToList = true;
            }
        }

        public string GetIndex() {
            // Same reversed, two-digit numbering as the number field in UpdateElementData,
            // computed for the bound squad.
            return $"{MonoBehaviourSingleton<GameManager>.instance.levelData.squads.Count - MonoBehaviourSingleton<GameManager>.instance.levelData.squads.IndexOf(Element):00}";
        }

        private void MoveArrowStateChange(bool filterSquads, ManagementObject.ObjectType filterMode, District district) {
            // Reordering is only offered while no squad filter mode and no district is active.
            // Otherwise the arrows are hidden and the number field becomes read-only.
            if (ViewData.FilterModeWithFilterSquad != 0 || district != null) {
                arrowDown.gameObject.SetActive(false);
                arrowUp.gameObject.SetActive(false);
                number.interactable = false;
            }
            else {
                arrowDown.gameObject.SetActive(true);
                arrowUp.gameObject.SetActive(true);
                number.interactable = true;
            }
        }

        private void ArrowUpAction() {
            LevelData levelData = LevelDataHelper.GetLevelData();
            if (levelData == null) {
                return;
            }
            // Looks up the squad's current index by Equals. The arrow moves it by one in the list,
            // and LevelDataHelper refreshes the views afterwards.
            int squadIndex = levelData.squads.FindIndex(squad => squad.Equals(Element));
            // Raising the index lowers the displayed number by one. For example, with 5 squads,
            // index 2 ("03") moves to index 3 ("02"), so the squad goes up the list.
            levelData.squads.Move(squadIndex, squadIndex + 1);
            LevelDataHelper.UpdateSquadList();
        }

        private void ArrowDownAction() {
            LevelData levelData = LevelDataHelper.GetLevelData();
            if (levelData == null) {
                return;
            }
            int squadIndex = levelData.squads.FindIndex(squad => squad.Equals(Element));
            // Lowering the index raises the displayed number. With 5 squads, index 2 ("03") moves
            // to index 1 ("04").
            levelData.squads.Move(squadIndex, squadIndex - 1);
            LevelDataHelper.UpdateSquadList();
        }

        public void UpdateContents() {
            
            // The warning is cleared only when the input already shows the squad name. If it
            // differs, the text is overwritten and any current warning stays on screen.
            if (nameInput.text.Equals(Element.Name)) {
                warningNeedToStayTillValidation = false;
                SetWarningMessage(string.Empty);
            } else {
                nameInput.text = Element.Name;
            }
            //-- set vehicle icon
            Sprite sprite = Element.vehicle is null ? null : Element.vehicle.VehicleIcon;
            // The vehicle tooltip and icon are filled in only when the squad's vehicle has an icon
            // sprite.
            if (sprite != null) {
                vehicleIcon.gameObject.SetActive(true);
                
                vehicleIcon.SetSquad(Element);
                ToggleAssignTeamMemberButton();

                String status = "";
                String shortStatus = "";

                tooltipTrigger.icon = vehicleIconBackground;
                tooltipTrigger.icon2 = sprite;
                tooltipTrigger.color = vehicleIcon.color;
                //-- Vehicle name localization key case as text.names
                string nameKey = $"text.names.{Element.vehicle.VehicleType.Id}";
                // The vehicle's display name is looked up with a localization key built from the
                // vehicle type Id.
                tooltipTrigger.nameText = LEManager.Get(nameKey);
                
                //-- construct skill list for tooltip display
                List<Skill> skills = new List<Skill>() {
                    new Skill(LEManager.Get("text.descriptions.Top speed"), Element.vehicle.VehicleType.MaxSpeed, 300f),
                };
                // Seat, water and armour rows are added only when the value is above zero. The
                // speed, seat and water rows also pass a fixed third value (300, 6 and 40) to
                // Skill.
                if (Element.VehicleType.TransportSeats > 0) {
                    skills.Add(new Skill(LEManager.Get("text.descriptions.Transport seats"), Element.VehicleType.TransportSeats, 6f));
                }
                if (Element.VehicleType.WaterCapacity > 0) {
                    skills.Add(new Skill(LEManager.Get("text.descriptions.Water capacity"), Element.VehicleType.WaterCapacity, 40f));
                }
                if (Element.VehicleType.Armour > 0) {
                    skills.Add(new Skill(LEManager.Get("text.descriptions.ARMOR"), Element.VehicleType.Armour));
                }

                // Each vehicle bonus adds one tooltip row, with a localized label chosen by the
                // bonus key and the bonus value.
                foreach (var bonuse in Element.VehicleType.Bonuses) {
                    //-- string key in json
                    string string_key = string.Empty;
                    switch (bonuse.Key) {
                        case (int) VehicleBonus.SEARCH:
                            string_key = LEManager.Get("text.descriptions.Search bonus");
                            break;
                        case (int) VehicleBonus.INJURED:
                            string_key = LEManager.Get("text.descriptions.Help injured bonus");
                            break;
                        case (int) VehicleBonus.FIRE:
                            string_key = LEManager.Get("text.descriptions.Extinguish fire bonus");
                            break;
                        case (int) VehicleBonus.TECH:
                            string_key = LEManager.Get("text.descriptions.Technical work bonus");
                            break;
                        case (int) VehicleBonus.TALL:
                            string_key = LEManager.Get("text.descriptions.High altitude work bonus");
                            break;
                        case (int) VehicleBonus.DYING:
                            string_key = LEManager.Get("text.descriptions.Critical injury stabilization bonus");
                            break;
                        case (int) VehicleBonus.VB_Stun:
                            string_key = LEManager.Get("text.descriptions.STUN");
                            break;
                        default:
                            // A bonus key outside the listed VehicleBonus values throws here,
                            // which aborts the rest of UpdateContents and of the update that
                            // called it.
                            throw new ArgumentOutOfRangeException();
                    }
                    // string_key holds the localized label text, not the lookup key.
                    skills.Add(new Skill(string_key, bonuse.Value));
                }

                //-- setup them for tooltip
                tooltipTrigger.skills = skills;
                tooltipTrigger.status = "hide";
            }
        }
        
        /// <summary>
        /// Attributes additional driver label to appropriate team member.
        /// Displays it with driver icon.
        /// </summary>
        public void UpdateMembers() {
            // The member list is rebuilt first, so the tags that MemberTags reads below match the
            // current members.
            squadMembersList.UpdateList(Element.members);
            
            TeamMember driver = Element.GetDriver();
            // With no driver, every tag's driver icon is turned off. Only tags whose icon is
            // active are toggled.
            if (driver is null) { //--- only dispatchers
                //---for all in squad set no car icon
                foreach (TeamMemberTag memberTag in MemberTags) {
                    if (memberTag.driverIcon.activeSelf) {
                        memberTag.ToggleDriverIcon(false);
                    }
                }
            }

            if (Element.members.Count > 0 && driver != null) {
                // If the vehicle type lets everyone drive, every human member shows the driver
                // icon and every non-human member has it turned off.
                if (Element.VehicleType.AllDrive) {
                    foreach (TeamMemberTag memberTag in MemberTags) {
                        if (memberTag.Element.isHuman) {
                            if (!memberTag.driverIcon.activeSelf) {
                                memberTag.ToggleDriverIcon(true);
                            }
                        }
                        else {
                            memberTag.ToggleDriverIcon(false);
                        }
                    }
                }
                else {
                    //-- set label with car icon
                    foreach (TeamMemberTag memberTag in MemberTags) {
                        // Otherwise only the tag that Equals the driver returned by GetDriver
                        // shows the icon. Tags are toggled only when their state has to change.
                        if (driver.Equals(memberTag.Element)) {
                            if (!memberTag.driverIcon.activeSelf) {
                                memberTag.ToggleDriverIcon(true);
                            }
                        }
                        else {
                            //-- set label without car icon
                            if (memberTag.driverIcon.activeSelf) {
                                memberTag.ToggleDriverIcon(false);
                            }
                        }
                    }
                }
            }
            // The seat count passed here is the maximum minus members minus one. For example,
            // MaxMemberCount 4 with 2 members gives 1.
            UpdateEmptySeats(Element.MaxMemberCount - Element.members.Count - 1);
            // Shows or hides the add-member button against the new member count.
            ToggleAssignTeamMemberButton();
        }

        /// <summary>
        /// Sets the colour of background frame into red and displays
        /// explanation message of dispatch conflicts.
        /// </summary>
        /// <param name="message">Selects if shows or remves warning
        /// frame and message</param>
        public void SetWarningMessage(string message) {
            // A non-empty message adds the WARNING flag, shows the warning panel and its tooltip,
            // and hides the edit icon group, the dispatcher toggle and the name background.
            if (!string.IsNullOrEmpty(message)) {
                SetHighlightState(currentAnimationState | SelectableBackgroundHighlightState.WARNING);
                warningMessage.SetActive(true);
                editIcon.transform.parent.gameObject.SetActive(false);
                usableByDispatchersToggle.gameObject.SetActive(false);
                warningText.text = message;
                warningTooltipTrigger.SetTooltip(new TooltipText(message, "#FFFFFF", 14, TextAlignmentOptions.Center), "hide");
                SetNameLabelBackgroundState(false);
            }
            else {
                // WARNING is always removed from the highlight. The panel is hidden and the
                // controls restored only when the warning is not set to stay until validation.
                SetHighlightState(currentAnimationState & ~SelectableBackgroundHighlightState.WARNING);
                if (!warningNeedToStayTillValidation) {
                    warningMessage.SetActive(false);
                    ProgressData current = LevelDataHelper.GetProgressData();
                    if (current != null) {
                        // The dispatcher toggle comes back only if dispatchers are unlocked.
                        // Without progress data it stays hidden.
                        usableByDispatchersToggle.gameObject.SetActive(current.dispatchersUnlocked);
                    }
                    editIcon.transform.parent.gameObject.SetActive(true);
                }
            }
        }

        private List<TeamMemberTag> MemberTags {
            get {
                // Builds a new list on each access from the direct children of the member list
                // root that carry a TeamMemberTag. Children without one are skipped, and inactive
                // children are included.
                List<TeamMemberTag> t = new List<TeamMemberTag>();
                for (int i = 0; i < squadMembersList.ContentRoot.childCount; i++) {
                   TeamMemberTag tag = squadMembersList.ContentRoot.GetChild(i).GetComponent<TeamMemberTag>();
                   if (tag != null) {
                       t.Add(tag);
                   }
                }
                return t;
            }
        }
        
        /// <summary>
        /// Display/deselect elements of selected squad.
        /// </summary>
        /// <param name="active">Whether element stats displayed or not.</param>
        public void ToggleSelection(bool active, bool wasClicked) {
            // true leads to Select, which may also center the label when the change came from a
            // click; false leads to Deselect.
            if (active)
                Select(wasClicked);
            else
                Deselect();
        }

        /// <summary>
        /// Display elements of selected squad.
        /// </summary>
        private void Select(bool wasClicked) {
            //-- centering the label in center 
            if (wasClicked && gameObject.activeSelf && Parent != null && rectTransform != null) {
                // Centers the label only for a click while it is active and has a parent, so
                // selection changes from code do not scroll the list.
                Parent.CenterOnItem(rectTransform);
            }

            assignVehicleActiveBackgroundGO.SetActive(true);
            editIcon.SetActive(true);
            
            //-- do not refresh HighlighState in case of warning message presence
            if ((currentAnimationState & SelectableBackgroundHighlightState.WARNING) !=
                SelectableBackgroundHighlightState.WARNING) {
                // While a warning is shown, the name background stays hidden so the warning look
                // is kept.
                SetNameLabelBackgroundState(true);
            }

            removeSquadButton.gameObject.SetActive(true);
            // Adds SELECTED to the current flags. OnPointerExit reads this flag to keep the edit
            // icon visible.
            SetHighlightState(currentAnimationState | SelectableBackgroundHighlightState.SELECTED);
        }

        /// <summary>
        /// Deselect elements of selected squad.
        /// </summary>
        private void Deselect() {
            assignVehicleActiveBackgroundGO.SetActive(false);
            editIcon.SetActive(false);
            SetNameLabelBackgroundState(false);
            removeSquadButton.gameObject.SetActive(false);
            // Deselecting also turns off the add-member glow, so it cannot outlast the selection.
            ToggleAddingMemberGlow(false);
            SetHighlightState(currentAnimationState & ~SelectableBackgroundHighlightState.SELECTED);
        }

        /// <summary>
        /// Display mark about selected vehicle belongs to it by sprite
        /// highlighting change (diodes ON/OFF).
        /// </summary>
        /// <param name="state">Whether mark displayed or not.</param>
        private void SetNameLabelBackgroundState(bool state) {
            // The delete button background shares this state with the name background.
            nameLabelBackground.gameObject.SetActive(state);
            deleteButtonBackground.gameObject.SetActive(state);
        }

        /// <summary>
        /// Disable ability to dispatch team members in case of
        /// maximum number of dispatchers is reached.
        /// </summary>
        private void ToggleAssignTeamMemberButton() {
                // Compares the member count with MaxMemberCount. When full, the add button is
                // hidden and its glow turned off. Otherwise the button is shown and the glow is
                // left as it is.
                if (Element.members.Count >= Element.MaxMemberCount) {
                   assignTeamMemberButtonGO.SetActive(false);
                   ToggleAddingMemberGlow(false);
                } else {
                   assignTeamMemberButtonGO.SetActive(true);
                }
        }

        /// <summary>
        /// Changes squad label colour in case of vehicle of squad selected.
        /// </summary>
        /// <param name="active">Whether change appied or not.</param>
        public void ToggleVehicleSelect(bool active, bool wasClicked = false) {
            // Sets the frame and both decorations to full or half alpha, and shows the vehicle
            // selection marker to match.
            if (active) {
                unitFrame.color = activeColor;
                frameDecoLeft.color = activeColor;
                frameDecoRight.color = activeColor;
            } else {
                unitFrame.color = inactiveColor;
                frameDecoLeft.color = inactiveColor;
                frameDecoRight.color = inactiveColor;
            }
            
            vehicleSelectionMarker.SetActive(active);
        }

        /// <summary>
        /// Activates backround green glow effect imitation.
        /// </summary>
        /// <param name="active">Whether effect on or off.</param>
        public void ToggleAddingMemberGlow(bool active) {
            // Shown by HandleSelection for TEAMMEMBER selections. It is turned off by Deselect and
            // when the squad is full.
            assignTeamMemberActiveBackgroundGO.SetActive(active);
        }

        /// <summary>
        /// Lock removing squad in case of addition period is reached.
        /// </summary>
        public void SetLockSquadDelete(bool active, EButtonInteractableReson reason) {
            // Passes the negation of active, together with the reason, to the button's
            // SetBlocking.
            removeSquadButtonInteractableChange.SetBlocking(!active, reason);
        }
        
        /// <summary>
        /// Lock vehicle swapping in case of addition period is reached.
        /// </summary>
        public void SetLockVehicleSwap(bool active, EButtonInteractableReson reason) {
            // The vehicle button and the swap-on-hover element receive the same negated flag and
            // reason.
            chooseVehicleButtonInteractableChange.SetBlocking(!active, reason);
            ShowSwapElement.SetBlocking(!active, reason);
        }
        public void SetUsableByDispatcherToggleState(bool state) {
            // Only sets visibility. SetWarningMessage can later hide or show the toggle again.
            usableByDispatchersToggle.gameObject.SetActive(state);
        }

        /// <summary>
        /// Lock gear swapping in case of addition period is reached.
        /// </summary>
        public void SetLockGearSwap(bool active, EButtonInteractableReson reason) {
            // Unlike MemberTags, this gets the tags through GetComponentsInChildren, which by
            // default returns only active components among all descendants, and it passes active
            // to each tag unchanged.
            foreach (var memberTag in squadMembersList.ContentRoot.GetComponentsInChildren<TeamMemberTag>()) {
                memberTag.SetLockGearSwap(active, reason);    
            }
        }

        /// <summary>
        /// Lock teammate swapping in case of addition period is reached.
        /// </summary>
        public void SetLockTeammateSwap(bool active, EButtonInteractableReson reason) {
            // Same tag lookup as SetLockGearSwap, but it forwards the flag and reason to each
            // tag's swap lock.
            foreach (var memberTag in squadMembersList.ContentRoot.GetComponentsInChildren<TeamMemberTag>()) {
                memberTag.SetLockSwap(active, reason);    
            }
        }
        
        /// <summary>
        /// Lock gear swapping of new added dispatch team in case of addition period is reached.
        /// </summary>
        public void SetLockAddNewMember(bool active, EButtonInteractableReson reason) {
            // Passes the negated flag to the add-member button only. The existing member tags are
            // not touched.
            chooseTeamMemberButtonInteractableChange.SetBlocking(!active, reason);
        }

        public void DisplayWarningMessage(Squad squad, string message, bool needToStayTillValidation) {
            // The event is static and reaches every label, so only the label bound to the named
            // squad reacts.
            if (squad != Element) {
                return;
            }

            // The flag is stored before SetWarningMessage runs, because its empty-message branch
            // reads it to decide whether to hide the panel.
            warningNeedToStayTillValidation = needToStayTillValidation;
            squadsPanel.CenterOnItem(rectTransform);
            SetWarningMessage(message);
        }
        
        private void UpdateSquadLabel(Squad squad) {
            // The update event is broadcast to all labels, so only the matching one refreshes.
            if (Element != squad) {
                return;
            }
            
            UpdateElementData(squad);
            // Unlike UpdateElementData, this spawns a new shine on every squad update, to mark the
            // change.
            GameObject shine = Instantiate(ShinePrefab);
            shine.transform.SetParent(transform, false);
        }
        
        private void MoveVehicleLabel(VehicleInstance vehicle, Squad squad, bool assigned) {
            if (Element != squad) {
                return;
            }
            UpdateElementData(squad);
        }

        //--- Event handlers --- //
        
        private void HandleSelection(SelectionType selectionType, bool selected, Squad squad, TeamMember member, bool wasClicked) {
            // Events for other squads are ignored, and so are events that carry a team member,
            // which are meant for member tags.
            if (Element != squad || member != null) {
                return;
            }

            if (squadsPanel != null) { //--- for example is null when shop panel is opened
                // Every selection change for this squad clears the warnings on all labels in the
                // panel before the new state is applied.
                squadsPanel.ClearAllWarningMassages();
            }

            // VEHICLE tints the frame, TEAMMEMBER toggles the add glow, and GEAR does nothing
            // here. SQUAD, and any other type, changes the selection.
            switch (selectionType) {
                case SelectionType.VEHICLE:
                    ToggleVehicleSelect(selected);
                    break;
                case SelectionType.TEAMMEMBER:
                    ToggleAddingMemberGlow(selected);
                    break;
                case SelectionType.GEAR:
                    break;
                case SelectionType.SQUAD:
                default:
                    ToggleSelection(selected, wasClicked);
                    break;

            }
        }

        private void NameEdit(string value) {
            // When this config flag is set, the layout is not rebuilt while typing.
            if (Singleton<Config>.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
                return;
            
            //force to rebuild layout new squad label
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutParentRectTransform);
        }

        private void NameEditEnded(string newName) {
            // The rename is committed before the config check, so it happens whether or not the
            // layout is rebuilt.
            LevelDataHelper.RenameSquad(Element, newName);
            if (Singleton<Config>.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
                return;

            // force to rebuild layout new squad label >> reset squad list after new name
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutParentRectTransform);
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // Hovering always shows the edit icon. The name background is shown only when no
            // warning is active.
            editIcon.SetActive(true);
            //-- do not refresh HighlighState by mouse in case of warning message presence
            if ((currentAnimationState & SelectableBackgroundHighlightState.WARNING) !=
                SelectableBackgroundHighlightState.WARNING) {
                SetNameLabelBackgroundState(true);
            }
            SetHighlightState(currentAnimationState | SelectableBackgroundHighlightState.MOUSEOVER);
        }

        public void OnPointerExit(PointerEventData eventData) {
            // The edit icon and name background are kept while the label is selected, so hovering
            // out of a selected label does not hide them.
            if ((currentAnimationState & SelectableBackgroundHighlightState.SELECTED) !=
                SelectableBackgroundHighlightState.SELECTED) {
                editIcon.SetActive(false);
                SetNameLabelBackgroundState(false);
            }

            // Only MOUSEOVER is removed, so SELECTED, DRAGGED and WARNING stay as they were.
            SetHighlightState(currentAnimationState & ~SelectableBackgroundHighlightState.MOUSEOVER);
        }

        //-- Reorder of squad list by changing index -- //
        public void IndexChanged(string indexTxt) {
            // Parse failures and errors from the move are caught and logged. UpdateSquadList still
            // runs afterwards and redraws the numbers, which puts back what the user typed.
            try {
                //--- get actual squad index
                int pos = int.Parse(indexTxt);
         
                //--- get the level data
                LevelData levelData = LevelDataHelper.GetLevelData();
                // With no level data the method returns from inside the try, so UpdateSquadList is
                // not called.
                if (levelData == null) {
                    return;
                }

                //--- get current squad position in list   
                int squadIndex = levelData.squads.FindIndex(squad => squad.Equals(Element));

                // Turns the typed display number into a list index with the reversed numbering.
                // With 5 squads, "1" gives index 4 and "5" gives index 0. Out-of-range values are
                // clamped, so "9" gives index 0 and "0" gives index 4.
                pos = (levelData.squads.Count - 1) - Mathf.Clamp(pos - 1, 0, levelData.squads.Count - 1);

                levelData.squads.Move(squadIndex, pos);
            }
            catch (Exception exception) {
                Debug.LogWarning("error filling squad index: " + exception.Message);
            }

            // Runs after both success and a caught error, so the list reflects the real order
            // either way.
            LevelDataHelper.UpdateSquadList();
        }


        // -- onPointerDown Move transform down by small amount
        public void MoveTransformDown() {
            // Shifts the label by -20 on y once. Another call before MoveTransformUp is ignored.
            if (!_moved) {
                transform.position = transform.position.MoveVectorBy(0, -20f, 0);
                _moved = true;
            }
        }
        // -- onPointerUp or pointer exit Move transform to original position
        public void MoveTransformUp() {
            // Undoes the shift from MoveTransformDown only if it was applied, so an exit without a
            // press does not move the label up.
            if (_moved) {
                transform.position = transform.position.MoveVectorBy(0, 20f, 0);
                _moved = false;
            }
        }

        public ScrollRect GetScrollRect() {
            // Delegates to the parent panel found in Start.
            return squadsPanel.GetScrollRect();
        }
    }
}
