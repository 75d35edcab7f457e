/*
 * Provides the in-game unit list UI: rows that show each unit's status and tooltip, a collapsible,
 * filterable and sortable list of those rows, a panel that switches between units and
 * reinforcements, and an asset that maps unit statuses to sprites. Each UnitListInfo row
 * subscribes to its unit's status event and redraws its icon and background through
 * UnitStatusSprites. UnitsList keeps one row per unit and wires each row's click to
 * GameManager.SelectUnit. It hides rows whose squad type differs from the current filter and opens
 * or closes with an animator. It closes at duty end and reopens at the next duty start if it was
 * open before. UnitsReinforcementsPanel keeps the reinforcements view locked until progress data
 * unlocks it.
 */
namespace com.drarezo.operator112.UI.ingame {
	using System;
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;

	using com.drarezo.operator112.cameras;
	using com.drarezo.operator112.debugging;
	using com.drarezo.operator112.gamelogic;
	using com.drarezo.operator112.gamelogic.people;
	using com.drarezo.operator112.managers;
	using com.drarezo.operator112.UI.ingame;
	using com.drarezo.operator112.UI.common;
	using com.drarezo.operator112.UI.menu;
	using com.drarezo.operator112.units;
	using com.drarezo.operator112.units.unitStates;
	using com.drarezo.operator112.utils;

	/// <summary>
	/// A list row for one unit that holds a subscription to the status event of only the unit it
	/// currently shows.
	/// </summary>
	public class UnitListInfo : UnitInfo {
		[SerializeField]
		private UnitStatusSprites unitStatusSprites;
		[SerializeField]
		private Image currentStatusImage;
		[SerializeField]
		private Image currentStatusBackground;
		[SerializeField]
		private Button tooltipTriggerButton;
		/// <summary>
		/// The unit whose OnStatusChanged this row is subscribed to, kept so the handler can be
		/// removed when the row is rebound.
		/// </summary>
		private Unit lastElement;

		/// <summary>
		/// Unsubscribes from the previous unit before subscribing to the new one, so a reused row
		/// stops reacting to its old unit; rebinding the same unit removes and re-adds the handler,
		/// leaving one subscription.
		/// </summary>
		protected  override void UpdateElementData (Unit element) {
			base.UpdateElementData (element);
			if ( lastElement != null && lastElement.Status != null )
			{
				lastElement.Status.OnStatusChanged -= SetStatusIcon;
			}
			lastElement = element;
			element.Status.OnStatusChanged += SetStatusIcon;
			SetupTooltip(element);
			// A click on the tooltip trigger invokes the row's main button onClick, so both areas
			// run the same actions.
			ButtonAssignment.Assign(tooltipTriggerButton, () => button.onClick.Invoke(), ClickType.NONE);
			
			// With no current state the icon is left as it was until the first OnStatusChanged
			// event arrives.
			if ( element.CurrentState != null )
			{
				SetStatusIcon(element.CurrentState.UnitStatus);
			}
		}
		/// <summary>
		/// Fills tooltipTrigger with colors, a name, vehicle stats, crew and carried people;
		/// inactive units return at once and keep whatever the trigger already holds.
		/// </summary>
		private void SetupTooltip (Unit element){
			if(element.Squad.unit.IsInactive){
				return;
			}
			tooltipTrigger.icon = vehicleBackground;
			tooltipTrigger.icon2 = element.Squad.VehicleIcon;
			// Picks the tooltip color from the squad type; NONE logs a warning and any unhandled
			// type logs an error, and both fall back to the police color.
			switch (Element.Squad.Type)
			{
				case ManagementObject.ObjectType.POLICE:
					tooltipTrigger.color = unitColors.policeColor;
					break;
				case ManagementObject.ObjectType.MEDICAL:
					tooltipTrigger.color = unitColors.medicalColor;
					break;
				case ManagementObject.ObjectType.FIRE:
					tooltipTrigger.color = unitColors.fireColor;
					break;
				case ManagementObject.ObjectType.ARMY:
					tooltipTrigger.color = unitColors.armyColor;
					break;
				case ManagementObject.ObjectType.NONE:
					Debug.LogWarningFormat("Squad {0} has object type NONE !", element.Squad.squadId);
					tooltipTrigger.color = unitColors.policeColor;
					break;
				default:
					Debug.LogErrorFormat("Type {0} of squad {1} is not handel in Setup Tooltip, police color will be used", Element.Squad.Type, element.Squad.squadId);
					tooltipTrigger.color = unitColors.policeColor;
					break;
			}
			
			// If the localized vehicle name lookup throws, the tooltip shows only the squad name
			// and logs the exception; otherwise squad "Alpha" with text "Ambulance" gives "Alpha -
			// Ambulance".
			try
			{
				var localizetText = LocalizationEditor.LEManager.Get(string.Format("text.names.{0}", element.Squad.vehicle.ofTypeId));
				tooltipTrigger.nameText = string.Format(element.Squad.Name + " - " + localizetText);
			}
			catch (Exception e)
			{
				tooltipTrigger.nameText = element.Squad.Name;
				Debug.LogError(e);
			}
			
			
			// Top speed is always listed; each Skill gets the localized label, the vehicle value
			// and a fixed number (300 here, 6 and 40 below).
			var list = new List<Skill>(){
				new Skill(
					LocalizationEditor.LEManager.Get("text.descriptions.Top speed"),
					element.Squad.vehicle.VehicleType.MaxSpeed,
					300f,
					false,
					null
				)
			};
			// Seats and water capacity are added only when positive, so a vehicle with neither
			// shows top speed alone.
			if(element.Squad.VehicleType.TransportSeats > 0){
				list.Add(
					new Skill(
						LocalizationEditor.LEManager.Get("text.descriptions.Transport seats"),
						element.Squad.VehicleType.TransportSeats,
						6,
						false,
						null
					)
				);
			}
			if(element.Squad.VehicleType.WaterCapacity>0){
				list.Add(
					new Skill(
						LocalizationEditor.LEManager.Get("text.descriptions.Water capacity"),
						element.Squad.VehicleType.WaterCapacity,
						40,
						false,
						null
					)
				);
			}
			tooltipTrigger.skills = list;
			tooltipTrigger.status = "hide";
			tooltipTrigger.teamMembers = element.Squad.members;
			// Police squads list their suspects and medical squads their injured; other types get
			// an empty list, which still replaces any earlier list.
			var transportedDetails = new List<PersonDetails>();
			if(element.Squad.Type == ManagementObject.ObjectType.POLICE){
				foreach(var suspect in element.Squad.SuspectsInVehicle){
					transportedDetails.Add(suspect.suspect.personDetails);
				}
			}
			if(element.Squad.Type == ManagementObject.ObjectType.MEDICAL){
				foreach(var injured in element.Squad.InjuredInVehicle){
					transportedDetails.Add(injured.injured.personDetails);
				}
			}
			tooltipTrigger.transportedDetails = transportedDetails; 
		}
		/// <summary>
		/// INACTIVE, DEAD, IMMOBILIZED and DEPLOYED disable the row and move the background to the
		/// last sibling, drawing it over the other children; other statuses re-enable the row and
		/// send the background to the back. The interactable checks make the sibling move happen
		/// only when that state changes.
		/// </summary>
		public void SetStatusIcon(UnitStatusType statusType) {
			if ( statusType == UnitStatusType.INACTIVE || statusType == UnitStatusType.DEAD || statusType == UnitStatusType.IMMOBILIZED ||
				 statusType == UnitStatusType.DEPLOYED) {
				if ( button.interactable ) {
					button.interactable = false;
					background.transform.SetAsLastSibling();
				}
			} else {
				if ( !button.interactable ) {
					button.interactable = true;
					background.transform.SetAsFirstSibling();
				}
			}

			// Missing sprites are only logged; the null sprites are still assigned and blank the
			// images.
			Sprite icon = unitStatusSprites.GetIconForStatus (statusType);
			Sprite backGround = unitStatusSprites.GetBackgroundForStatus (statusType);
			if (icon == null || backGround == null) {
				Debug.LogWarning ("no assets for statusType=" + statusType);
			}
			currentStatusBackground.sprite = backGround;
			currentStatusImage.sprite = icon;
		}

		/// <summary>
		/// Drops the status handler from selectedUnit and clears the tooltip button's listeners so
		/// a later binding does not add a second forwarding listener.
		/// </summary>
		protected  override void OnDespawnElementData () {
			base.OnDespawnElementData ();
			if ( selectedUnit != null ) { 
				selectedUnit.Status.OnStatusChanged -= SetStatusIcon;
			}
			tooltipTriggerButton.onClick.RemoveAllListeners ();
		}

		protected override void Start () {
			base.Start ();
		}
		
	}
}

namespace com.drarezo.operator112.UI.ingame {
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;

	using com.drarezo.operator112.cameras;
	using com.drarezo.operator112.units;
	using com.drarezo.operator112.gamelogic;
	using com.drarezo.operator112.managers;
	using com.drarezo.operator112.UI.ingame;
	using com.drarezo.operator112.UI.common;
	using com.drarezo.operator112.utils;

	/// <summary>
	/// A simpler list element that shows a number, vehicle icon, name and status sprite, and
	/// selects its unit when clicked.
	/// </summary>
	[RequireComponent(typeof(Button))]
    public class UnitListTag : ClickableListElement<Unit>  {
		[SerializeField]
		private VehicleIcon unitIcon;
        [SerializeField]
        private Text unitId;
        [SerializeField]
        private Text unitName;
        [SerializeField]
        private Image unitStatusIcon;

		
		/// <summary>
		/// No per-element cleanup is needed here.
		/// </summary>
		protected override void OnDespawnElementData()
        {
        }
		private Unit unit;
		
		/// <summary>
		/// With no bound element, the status image falls back to UnitStatusIcon.offIcon.
		/// </summary>
		public void StatusChanged()
        {
			if(Element!=null){
				unitStatusIcon.sprite = Element.StatusIcon;
			}else{
				unitStatusIcon.sprite = UnitStatusIcon.offIcon;
			}
        }

		/// <summary>
		/// The cast throws InvalidCastException if the camera manager's GameCamera is not a
		/// MapCamera.
		/// </summary>
		protected override void ButtonAction()
        {
			MonoBehaviourSingleton<GameManager>.instance.SelectUnit(Element, ( MapCamera ) MonoBehaviourSingleton<CameraManager>.instance.GameCamera, false);
        }

        protected override void UpdateElementData(Unit unit) {
			// listViewIndex is zero-based, so the first row shows "1".
			unitId.text = string.Format("{0}", listViewIndex + 1);
			unitIcon.SetSquad(unit.Squad);
			unitName.text = unit.Squad.Name;
			this.unit = unit;
			// A unit without a status icon keeps whatever sprite the image already had.
			if(unit.StatusIcon != null){
				unitStatusIcon.sprite = unit.StatusIcon;
			}
        }
    }
}

namespace com.drarezo.operator112.UI.ingame {
	using System;
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine.UI;
	using UnityEngine;

	using com.drarezo.operator112.cameras;

	using com.drarezo.operator112.gamelogic;
	using com.drarezo.operator112.gamelogic.squads;
	using com.drarezo.operator112.managers;
	using com.drarezo.operator112.UI.ingame;
	using com.drarezo.operator112.UI.common;
	using com.drarezo.operator112.UI.menu;
	using com.drarezo.operator112.units;
	using com.drarezo.operator112.utils;
	using ObjectType = com.drarezo.operator112.gamelogic.ManagementObject.ObjectType;

	/// <summary>
	/// The unit list: rows of UnitListInfo, a squad-type filter, two sorting toggles, an expand
	/// animation and reactions to duty and view-only changes.
	/// </summary>
	public class UnitsList : ListView<Unit, UnitListInfo> {

		[SerializeField]
		private RectTransform listContent;
		[SerializeField]
		private Button expandButton;
		[SerializeField]
		private Button arrowButton;
		[SerializeField]
		private GameObjectSetActivetveChange expandButtonGameObjectSetActivetveChange;
		[SerializeField]
		private ButtonInteractableChange arrowButtonButtonInteractableChange;
		[SerializeField]
		private Animator animator = null;

		[SerializeField]
		private Button unitsButton;
		[SerializeField]
		private TextMeshProUGUI unitsText;
		[SerializeField]
		private Button priorityButton;
		[SerializeField]
		private TextMeshProUGUI priorityText;

		[SerializeField]
		private Button reversedSortingByNameButton;
		[SerializeField]
		private Button reversedSortingByPriorityButton;

		private Vector3? startingPosition;
		private List<UnitListTag> tagsList;
		private bool expanded = false;
		private float maxHeight;
		/// <summary>
		/// Holds the expanded state captured at duty end, so the next duty start can reopen the
		/// list.
		/// </summary>
		private bool wasExpandedLastDuty;

		/// <summary>
		/// Starts with priority sorting off and sets PrefabName to "UnitInfo".
		/// </summary>
		public UnitsList() {
			IsSortingByPriorityEnable = false;
			PrefabName = "UnitInfo";
		}

		public bool Expanded {
			get {
				return expanded;
			}
		}

		/// <summary>
		/// Detaches SelectUnit from every existing row before UpdateList, then attaches it only
		/// where it is missing, so rows kept across the update do not end up with two handlers.
		/// </summary>
		public void SetData(List<Unit> units) {
			foreach ( KeyValuePair<Unit, UnitListInfo> pair in elementsMap ) {
				pair.Value.UnitClicked -= MonoBehaviourSingleton<GameManager>.instance.SelectUnit;
			}
			UpdateList(units);
			foreach ( KeyValuePair<Unit, UnitListInfo> pair in elementsMap ) {
				if(!pair.Value.IsUnitClickedAssigned()) {
					pair.Value.UnitClicked += MonoBehaviourSingleton<GameManager>.instance.SelectUnit;
				}
			}
		}

		/// <summary>
		/// Wires buttons and events, then applies the current flags; all flags start false, so both
		/// labels fade to gray and both reverse arrows get y scale -1.
		/// </summary>
		void Start() {
			ButtonAssignment.Assign(expandButton, OpenCloseList, ClickType.NONE);
			ButtonAssignment.Assign(arrowButton, OpenCloseList, ClickType.NONE);
			ButtonAssignment.Assign(priorityButton, ToggleUnitListFilterModeByPriority, ClickType.NORMAL);
			ButtonAssignment.Assign(unitsButton, ToggleUnitListFilterModeByName, ClickType.NORMAL);
			ButtonAssignment.Assign(reversedSortingByNameButton, ToggleReversedSortingByName, ClickType.NORMAL);
			ButtonAssignment.Assign(reversedSortingByPriorityButton, ToggleReversedSortingByPriority, ClickType.NORMAL);

			MonoBehaviourSingleton<GameManager>.instance.DutyStarted += StartDutyListOpen;
			MonoBehaviourSingleton<GameManager>.instance.DutyEnded += EndDutyListClose;
			LevelDataHelper.SquadUpdated += UpdateData;

			UpdateViewFromUnits();
			UpdateViewFromPriority();
			UpdateRotation(ReversedSortingByName, reversedSortingByNameButton.transform);
			UpdateRotation(ReversedSortingByPriority, reversedSortingByPriorityButton.transform);

			// Each subscription made here is removed in OnDestroy.
			ManagementController.viewOnlyChange += ManagementController_viewOnlyChange;
		}

		/// <summary>
		/// View-only mode blocks both open buttons and collapses the list if it is open; leaving
		/// view-only only lifts that block.
		/// </summary>
		void ManagementController_viewOnlyChange (bool viewOnly)
		{
			expandButtonGameObjectSetActivetveChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
			arrowButtonButtonInteractableChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
			if(viewOnly && expanded){
				SetToAnimatorAndOthers(false);
			}
		}

		void OnDestroy() {
			// GameManager can already be gone during teardown, so its events are unsubscribed only
			// if it still exists.
			if ( MonoBehaviourSingleton<GameManager>.instance != null ) {
				MonoBehaviourSingleton<GameManager>.instance.DutyStarted -= StartDutyListOpen;
				MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= EndDutyListClose;
			}
			LevelDataHelper.SquadUpdated -= UpdateData;
			ManagementController.viewOnlyChange -= ManagementController_viewOnlyChange;
		}

		/// <summary>
		/// The squad argument is unused; the whole list is rebuilt from GameManager.unitList.
		/// </summary>
		private void UpdateData(Squad squad) {
			UpdateList(MonoBehaviourSingleton<GameManager>.instance.unitList);
		}

		/// <summary>
		/// Flips the state, plays the matching panel sound, then applies the new state.
		/// </summary>
		private void OpenCloseList() {
			expanded = !expanded;

			if (expanded) {
				MonoBehaviourSingleton<MenuAudio>.instance.PanelShowed();
			} else {
				MonoBehaviourSingleton<MenuAudio>.instance.PanelHide();
			}
			SetToAnimatorAndOthers(expanded);
		}

		/// <summary>
		/// Drives the animator's IsShown flag and mirrors the arrow by negating its x scale; the
		/// mirror flips on every call whatever the argument, so open goes from 1 to -1 and close
		/// from -1 back to 1. When expanded the expand button is blocked, otherwise the arrow
		/// button is.
		/// </summary>
		void SetToAnimatorAndOthers(bool _expanded){
			expanded = _expanded;
			animator.SetBool("IsShown", expanded);
			arrowButton.transform.localScale = new Vector3(-arrowButton.transform.localScale.x, arrowButton.transform.localScale.y, arrowButton.transform.localScale.z);
				expandButtonGameObjectSetActivetveChange.SetBlocking(expanded, EButtonInteractableReson.Reason3);
				arrowButtonButtonInteractableChange.SetBlocking(!expanded, EButtonInteractableReson.Reason3);
		}

		/// <summary>
		/// Reopens only if the list was open when the last duty ended; EndDutyListClose set
		/// expanded false, so the toggle opens it and plays the sound.
		/// </summary>
		void StartDutyListOpen () {
			if(!wasExpandedLastDuty){
				return;
			}
			OpenCloseList();
		}

		/// <summary>
		/// Closes without a sound and sets the arrow x scale directly to 1 instead of flipping it,
		/// so the arrow is always in the closed pose after a duty.
		/// </summary>
		void EndDutyListClose () {
			arrowButton.transform.localScale = new Vector3(1, arrowButton.transform.localScale.y, arrowButton.transform.localScale.z);
			expandButtonGameObjectSetActivetveChange.SetBlocking(false, EButtonInteractableReson.Reason3);
			arrowButtonButtonInteractableChange.SetBlocking(true, EButtonInteractableReson.Reason3);
			wasExpandedLastDuty = expanded;
			expanded = false;
			animator.SetBool("IsShown", expanded);
		}

		ObjectType curentFilterMode = ObjectType.NONE;

		public ObjectType CurentFilterMode {
			get {
				return curentFilterMode;
			}
		}
		public bool IsSortingByNameEnable { get; private set; }
		public bool ReversedSortingByName { get; private set; }
		public bool IsSortingByPriorityEnable { get; private set; }
		public bool ReversedSortingByPriority { get; private set; }

		/// <summary>
		/// A null argument leaves that sort flag unchanged, and SortingToggle runs only when a flag
		/// actually changes; e.g. Filter(POLICE, null, true) with name sorting off turns it on,
		/// calls SortingToggle(true), then stores POLICE and reapplies filters.
		/// </summary>
		public void Filter(ObjectType filterMode, bool? priorityValue, bool? sortingByNameValue) {
			
			if (priorityValue.HasValue && IsSortingByPriorityEnable != priorityValue.Value)
			{
				IsSortingByPriorityEnable = priorityValue.Value;
				SortingToggle(IsSortingEnable());
			}
			
			if (sortingByNameValue.HasValue && IsSortingByNameEnable != sortingByNameValue.Value)
			{
				IsSortingByNameEnable = sortingByNameValue.Value;
				SortingToggle(IsSortingEnable());
			}
			curentFilterMode = filterMode;
			UpdateFilters();
		}

		/// <summary>
		/// Each header toggle flips its flag, refades its label and reapplies sorting.
		/// </summary>
		private void ToggleUnitListFilterModeByName() {
			IsSortingByNameEnable = !IsSortingByNameEnable;
			UpdateViewFromUnits();
		}

		private void ToggleUnitListFilterModeByPriority() {
			IsSortingByPriorityEnable = !IsSortingByPriorityEnable;
			UpdateViewFromPriority();
		}

		/// <summary>
		/// Reversing flips the arrow graphic and reapplies sorting with the current enabled state.
		/// </summary>
		private void ToggleReversedSortingByName() {
			ReversedSortingByName = !ReversedSortingByName;
			UpdateRotation(ReversedSortingByName, reversedSortingByNameButton.transform);
			SortingToggle(IsSortingEnable());
		}

		private void ToggleReversedSortingByPriority() {
			ReversedSortingByPriority = !ReversedSortingByPriority;
			UpdateRotation(ReversedSortingByPriority, reversedSortingByPriorityButton.transform);
			SortingToggle(IsSortingEnable());
		}

		private void UpdateViewFromUnits() {
			UpdateTextColor(IsSortingByNameEnable, unitsText);
			SortingToggle(IsSortingEnable());
		}

		private void UpdateViewFromPriority() {
			UpdateTextColor(IsSortingByPriorityEnable, priorityText);
			SortingToggle(IsSortingEnable());
		}

		/// <summary>
		/// Sorting is active when either criterion is on.
		/// </summary>
		private bool IsSortingEnable() { 
			return IsSortingByNameEnable || IsSortingByPriorityEnable;
		}

		/// <summary>
		/// Fades over 0.5 seconds to white when on and gray when off; ignoreTimeScale is false, so
		/// the fade follows Time.timeScale.
		/// </summary>
		private void UpdateTextColor(bool isOn, TextMeshProUGUI text) { 
			if (isOn) {
				text.CrossFadeColor(Color.white, 0.5f, false, true);
			} else { 
				text.CrossFadeColor(Color.gray, 0.5f, false, true);
			}
		}

		/// <summary>
		/// Off shows the arrow flipped vertically (y -1); on shows it upright.
		/// </summary>
		private void UpdateRotation(bool isOn, Transform trans) { 
			if ( !isOn ) {
				trans.localScale = new Vector3( 1, -1, 1 );
			} else {
				trans.localScale = new Vector3( 1, 1, 1 );
			}
		}

		#region ListView implementation

		/// <summary>
		/// With mode NONE nothing is filtered; otherwise this returns true for units whose squad
		/// type differs, e.g. a police unit under the FIRE filter, and false for units with no
		/// squad.
		/// </summary>
		protected override bool IsFiltered(Unit element) {
			if (curentFilterMode == ObjectType.NONE)
		    {
				return false;
		    }
			
		    return element.Squad != null && element.Squad.Type != curentFilterMode;
		}

		#endregion
	}
}

namespace com.drarezo.operator112.UI.ingame {
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	using com.drarezo.operator112.debugging;
	using com.drarezo.operator112.gamelogic;
	using com.drarezo.operator112.UI.common;
	using com.drarezo.operator112.utils;
    /// <summary>
    /// Switches between the units view and the reinforcements view and locks the reinforcements
    /// button until progress data unlocks it.
    /// </summary>
    public class UnitsReinforcementsPanel : MonoBehaviour {
		[SerializeField]
		private Button unitsButton;
		[SerializeField]
		private Button reinforcementsButton;
		[SerializeField]
        private GameObject[] elementsToActivateWhenUnitButtonClicked;
        [SerializeField]
        private GameObject[] elementsToActivateWhenReinforcementsButtonClicked;
		[SerializeField]
		private GameObject unitsList;
		[SerializeField]
		private GameObject reinforcementsList;
		[SerializeField]
		private GameObject unitsFilters;
        [SerializeField]
        private TooltipTrigger tooltipTrigger;

		public static event Action OnReinforcementsPanelOpen;
		public static event Action OnUnitPanelOpen;
        /// <summary>
        /// Applies the current progress data at once, so the lock state is correct before any
        /// UnlockedFeatures event fires.
        /// </summary>
        void Awake(){
            ButtonAssignment.Assign(unitsButton, ShowUnits, ClickType.NORMAL);
            ButtonAssignment.Assign(reinforcementsButton, ShowReinforcements, ClickType.NORMAL);

            reinforcementsButton.gameObject.SetActive(true);

            ProgressData.UnlockedFeatures += OnUnlockedFeatures;
            OnUnlockedFeatures(LevelDataHelper.GetProgressData());
        }

        private void OnDestroy()
        {
             ProgressData.UnlockedFeatures -= OnUnlockedFeatures;
        }
        
        /// <summary>
        /// The units and reinforcements views activate opposite sets of objects; the matching
        /// static event is raised only after the switch.
        /// </summary>
        private void ShowUnits(){
            SetStateOfObjects(true, elementsToActivateWhenUnitButtonClicked);
            SetStateOfObjects(false, elementsToActivateWhenReinforcementsButtonClicked);
            unitsList.SetActive (true);
            unitsFilters.gameObject.SetActive(true);
		    reinforcementsList.SetActive (false);
			if (OnUnitPanelOpen != null) { 
				OnUnitPanelOpen ();
			}
        }

        private void ShowReinforcements(){
            SetStateOfObjects(false, elementsToActivateWhenUnitButtonClicked);
            SetStateOfObjects(true, elementsToActivateWhenReinforcementsButtonClicked);
		    unitsList.SetActive (false);
            unitsFilters.gameObject.SetActive(false);
		    reinforcementsList.SetActive (true);
			if(OnReinforcementsPanelOpen != null){
				OnReinforcementsPanelOpen ();
			}
        }

        /// <summary>
        /// When locked, the button is disabled, its tooltip shows "Not Available", and the panel is
        /// forced back to the units view so the reinforcements list is not left open.
        /// </summary>
        private void OnUnlockedFeatures(ProgressData progressData)
        {
            if(progressData.reinforcementsUnlocked)
            {
                reinforcementsButton.interactable = true;
                tooltipTrigger.enabled = false;
            }
            else
            {
                tooltipTrigger.enabled = true;
                tooltipTrigger.SetTooltip(new TooltipText("Not Available", "#FFFFFF", 14f, TMPro.TextAlignmentOptions.Center), "hide");
                reinforcementsButton.interactable = false;
                ShowUnits();
            }
        }

        private void SetStateOfObjects(bool state, GameObject[] objects) {
            foreach (GameObject obj in objects) {
                obj.SetActive(state);
            }
        }

		/// <summary>
		/// Passes each static event with its name to VerifyEventHandlers.VerifyUnhooked.
		/// </summary>
		public static void VerifyHandlers()
		{
			VerifyEventHandlers.VerifyUnhooked(OnReinforcementsPanelOpen, "OnReinforcementsPanelOpen");
			VerifyEventHandlers.VerifyUnhooked(OnUnitPanelOpen, "OnUnitPanelOpen");
		}
    }
}

namespace com.drarezo.operator112.UI.ingame {
	using UnityEngine;

	using com.drarezo.operator112.units.unitStates;
	
	/// <summary>
	/// An asset holding the sprites used to draw a unit's status icon and background.
	/// </summary>
	[CreateAssetMenu (fileName = "UnitStatusSprites", menuName = "ScriptableObjects/UnitStatusSprites")]
	public class UnitStatusSprites : ScriptableObject {
		[Header("Icons")]
		public Sprite solvingIncident;
		public Sprite idle;
		public Sprite chasing;
		public Sprite going;
		public Sprite goingToIncidentOrBase;
		public Sprite inactive;
		public Sprite fighting;
		public Sprite patrolling;
		public Sprite immobilized;
		public Sprite deployed;
		[Header("Backgrounds")]
		public Sprite redBackground;
		public Sprite greenBackground;
		public Sprite grayBackground;

		/// <summary>
		/// GOING_TO_INCIDENT and GOING_TO_BASE share one icon, INACTIVE uses the immobilized sprite
		/// and DEAD the inactive one; any unlisted status returns null, which SetStatusIcon logs.
		/// </summary>
		public Sprite GetIconForStatus(UnitStatusType statusType) {
			switch (statusType) {
				case UnitStatusType.IDLE:
					return idle;
				case UnitStatusType.CHASING:
					return chasing;
				case UnitStatusType.GOING:
					return going;
				case UnitStatusType.GOING_TO_INCIDENT:
				case UnitStatusType.GOING_TO_BASE:
						return goingToIncidentOrBase;
				case UnitStatusType.SOLVING_INCIDENT:
					return solvingIncident;
				case UnitStatusType.INACTIVE:
				case UnitStatusType.IMMOBILIZED:
						return immobilized;
				case UnitStatusType.DEAD:
					return inactive;
				case UnitStatusType.FIGHTING:
					return fighting;
				case UnitStatusType.PATROLLING:
					return patrolling;
				case UnitStatusType.DEPLOYED:
					return deployed;

			}
			return null;
		}

		/// <summary>
		/// Red for CHASING and FIGHTING, gray for INACTIVE, IMMOBILIZED, DEAD and DEPLOYED (the
		/// same statuses that disable the row in SetStatusIcon), green for the other listed
		/// statuses and null otherwise.
		/// </summary>
		public Sprite GetBackgroundForStatus(UnitStatusType statusType) {
			switch (statusType) {
				case UnitStatusType.IDLE:
					return greenBackground;
				case UnitStatusType.CHASING:
					return redBackground;
				case UnitStatusType.GOING:
					return greenBackground;
				case UnitStatusType.GOING_TO_INCIDENT:
				case UnitStatusType.GOING_TO_BASE:
						return greenBackground;
				case UnitStatusType.SOLVING_INCIDENT:
					return greenBackground;
				case UnitStatusType.INACTIVE:
				case UnitStatusType.IMMOBILIZED:
						return grayBackground;
				case UnitStatusType.DEAD:
					return grayBackground;
				case UnitStatusType.FIGHTING:
					return redBackground;
				case UnitStatusType.PATROLLING:
					return greenBackground;
				case UnitStatusType.DEPLOYED:
					return grayBackground;

			}
			return null;
		}
	}
}
