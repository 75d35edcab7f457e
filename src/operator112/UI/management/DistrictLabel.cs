/*
 * Drives one row of the district list in the management view. The row shows the district's name,
 * its incident count, its police, medical and fire unit counts and the assigned dispatcher's
 * portrait. The row refreshes when it is bound to a district, when that district raises its update
 * event, and when any dispatcher assignment is broadcast. Selection and hover arrive both from the
 * row's own pointer events and from shared view events. They are merged as flags in
 * currentAnimationState, which drives the background animator and decides whether the dispatcher
 * remove button is visible.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.worldmaker.data;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management {

	/// <summary>
	/// The label listens to two kinds of events. Static events (InfoToggled, OnDistrictDestroy,
	/// UnlockedFeatures) are hooked in Awake and released in OnDestroy. Per-element events are
	/// hooked in OnSetupElementData and released in OnDespawnElementData.
	/// </summary>
	public class DistrictLabel : ClickableListElement<District>, IPointerEnterHandler, IPointerExitHandler {
		/// <summary>
		/// Set on every UpdateElementData, so OnPointerEnter can broadcast which district is
		/// hovered.
		/// </summary>
		private District district;
		/// <summary>
		/// Set only when a dispatcher assignment matches this row, and read only to build the
		/// occupation tooltip.
		/// </summary>
		private Dispatcher dispatcher;

		[SerializeField] private TooltipTrigger tooltipTrigger;

		[SerializeField] private ShowSwapImageOnHover showSwapImageOnHover;

		[SerializeField] private RectTransform rect;
		public TextMeshProUGUI districtName;
		public TextMeshProUGUI infoNumber;
		public TextMeshProUGUI policeNumber;
		public TextMeshProUGUI fireNumber;
		public TextMeshProUGUI medicalNumber;
		public PersonImageProxy personImage;
		public Button squadsButton;
		public Button statisticsButton;
		public Button photoProxyButton;
		public Button dispatcherRemoveButton;
		public GameObjectSetActivetveChange dispatchersFrameGameObjectActivetveChange;
		public Animator backgroundAnimator;

		/// <summary>
		/// Holds SELECTED and MOUSEOVER as combinable flags, added with | and cleared with &amp; ~.
		/// It changes only through SetHighlightState.
		/// </summary>
		SelectableBackgroundHighlightState currentAnimationState;
		/// <summary>
		/// The district whose OnDistrictDataInfoNeedUpdate this row is subscribed to, kept so the
		/// handler can be removed when the row is rebound.
		/// </summary>
		District lastDistrictAssign;

		protected override void Start() {
			base.Start();

			// Clears the flags before the first update, because SetHighlightState builds each new
			// state from this value.
			currentAnimationState = SelectableBackgroundHighlightState.NONE;

			// INITIAL NEEDED BECAUSE AT START WE DONT INVOKE THE DELEGATE TO THE FUNCTION
			InitialHighlightStateUpdate(InfoType.DISTRICTS);

			ButtonAssignment.Assign(squadsButton, ShowDistrictSquads);
			ButtonAssignment.Assign(statisticsButton, ShowDistrictStatistics);
			ButtonAssignment.Assign(photoProxyButton, DispatcherImageClicked);
			ButtonAssignment.Assign(dispatcherRemoveButton, RemoveDispatcher);

			// The portrait button and the no-dispatcher tooltip depend on the level's buyable and
			// reserve members, not on this district.
			UpdateNoDispatcherTooltip();
		}

		override protected void UpdateElementData(District element) {
			UpdateNoDispatcherTooltip();

			// Resubscribes only when the bound district changes. OnDistrictDataInfoNeedUpdate
			// calls back into this method with the same district, so the handler is not added
			// twice.
			if (lastDistrictAssign != element) {
				if (lastDistrictAssign != null) {
					lastDistrictAssign.OnDistrictDataInfoNeedUpdate -= OnDistrictDataInfoNeedUpdate;
				}

				lastDistrictAssign = element;
				lastDistrictAssign.OnDistrictDataInfoNeedUpdate += OnDistrictDataInfoNeedUpdate;
			}

			district = element;
			districtName.text = element.DistrictName;

			// Counts the incident records in the active statistics whose districtId equals this
			// district's bounds id. For example, three matching records show "3", and none show
			// "0".
			Statistics stats = LevelDataHelper.GetLevelData().activeStatistics;
			int value = 0;
			for (int i = 0; i < stats.incidentsStats.Count; i++) {
				if (stats.incidentsStats[i].districtId == element.DistrictBounds.id) {
					value++;
				}
			}
			infoNumber.text = value.ToString();
			policeNumber.text = element.GetNumberOfUnits(gamelogic.ManagementObject.ObjectType.POLICE).ToString();
			medicalNumber.text = element.GetNumberOfUnits(gamelogic.ManagementObject.ObjectType.MEDICAL).ToString();
			fireNumber.text = element.GetNumberOfUnits(gamelogic.ManagementObject.ObjectType.FIRE).ToString();

			// Routes through the assignment handler so the portrait and tooltip follow the same
			// path as a live assignment.
			if (element.DistrictDispatcher != null) {
				UpdateDispatcherAfterAssignment(element, element.DistrictDispatcher.Controller.DispatcherPerson, true);
			} else {
				personImage.ToggleImage(false);
			}

		}

		override protected void ButtonAction() {
			// Passes wasClicked false, so selecting from the list does not ask the list to center
			// on this row.
			MonoBehaviourSingleton<ManagementController>.instance.SelectDistrict(Element, false);
		}

		override protected void OnSetupElementData() {
			ViewData.DistrictSelected += DistrictChanged;
			ViewData.DistrictTagMouseOverEvent += DistrictTagMouseOver;
			LevelDataHelper.DispatcherAssigned += UpdateDispatcherAfterAssignment;
		}

		/// <summary>
		/// Mirrors the subscriptions made in OnSetupElementData and also drops the click listeners
		/// added in Start.
		/// </summary>
		override protected void OnDespawnElementData() {

			ViewData.DistrictSelected -= DistrictChanged;
			ViewData.DistrictTagMouseOverEvent -= DistrictTagMouseOver;
			LevelDataHelper.DispatcherAssigned -= UpdateDispatcherAfterAssignment;

			squadsButton.onClick.RemoveAllListeners();
			statisticsButton.onClick.RemoveAllListeners();
			photoProxyButton.onClick.RemoveAllListeners();
			dispatcherRemoveButton.onClick.RemoveAllListeners();
		}

		private void DistrictChanged(District district, bool wasClicked) {
			ChangeSelectedHighlightState(district, wasClicked);
		}

		private void DistrictTagMouseOver(District district, bool wasClicked) {
			ChangeMouseoverHighlightState(district);
		}

		/// <summary>
		/// Every row receives the selection event. Only the matching row adds SELECTED, and all
		/// others clear it. The list scrolls to the row only when the selection came from a click.
		/// </summary>
		void ChangeSelectedHighlightState(District district, bool wasClicked) {
			if (district == Element) {
				// SET BACKGROUND FADE FOR SELECTED STATE
				SetHighlightState(currentAnimationState | SelectableBackgroundHighlightState.SELECTED);

				if (wasClicked && Parent != null && rect != null) {
					Parent.CenterOnItem(rect);
				}

			} else {
				// REMOVE BACKGROUND FADE FOR SELECTED STATE
				SetHighlightState(currentAnimationState & ~SelectableBackgroundHighlightState.SELECTED);
			}
		}

		void ChangeMouseoverHighlightState(District district) {
			if (district == Element) {
				// SET BACKGROUND FADE FOR MOUSEOVER STATE
				SetHighlightState(currentAnimationState | SelectableBackgroundHighlightState.MOUSEOVER);

			} else {
				// REMOVE BACKGROUND FADE FOR MOUSEOVER STATE
				SetHighlightState(currentAnimationState & ~SelectableBackgroundHighlightState.MOUSEOVER);
			}
		}

		private void OnDistrictDataInfoNeedUpdate() {
			UpdateElementData(lastDistrictAssign);
		}

		/// <summary>
		/// Raised as a static event for any district, so each row simply detaches from the district
		/// it last bound.
		/// </summary>
		private void OnDistrictDestroy() {
			if (lastDistrictAssign != null) {
				lastDistrictAssign.OnDistrictDataInfoNeedUpdate -= OnDistrictDataInfoNeedUpdate;
			}
		}

		private void Awake() {
			ManagementController.InfoToggled += InitialHighlightStateUpdate;
			District.OnDistrictDestroy += OnDistrictDestroy;
			// Applies the current progress immediately, then keeps listening for later unlocks.
			LockByProgress( LevelDataHelper.GetProgressData() );
			ProgressData.UnlockedFeatures += LockByProgress;
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			ManagementController.InfoToggled -= InitialHighlightStateUpdate;
			District.OnDistrictDestroy -= OnDistrictDestroy;
			ProgressData.UnlockedFeatures -= LockByProgress;
		}

		/// <summary>
		/// Reacts only to the districts view. It re-raises the current selection so the map shows
		/// it, then marks this row by comparing the selected district's name with the displayed
		/// name text.
		/// </summary>
		void InitialHighlightStateUpdate(InfoType infoType) {
			if (infoType == InfoType.DISTRICTS) {
				ViewData.SelectDistrict(ViewData.SelectedDistrict, false);//show on map

				if (ViewData.SelectedDistrict != null) {//mark on the list
					if (ViewData.SelectedDistrict.DistrictName.Equals(districtName.text)) {
						SetHighlightState(currentAnimationState | SelectableBackgroundHighlightState.SELECTED);
						return;
					}
				}
				// Reapplies the existing flags so the animator matches them after the view is
				// shown.
				SetHighlightState(currentAnimationState);
			}
		}


		public void LockByProgress(ProgressData progressData) {
			if (progressData == null) return;

			// Blocks the dispatcher frame for as long as dispatchers are not unlocked in the
			// progress data.
			dispatchersFrameGameObjectActivetveChange.SetBlocking(!progressData.dispatchersUnlocked, EButtonInteractableReson.ReasonProgresData);
		}
		#region IPointerEnterHandler and IPointerExitHandler methods

		public void OnPointerEnter(PointerEventData eventData) {
			// The broadcast also returns through DistrictTagMouseOver, which clears MOUSEOVER on
			// every other row.
			ViewData.DistrictTagMouseOver(district);

			// SET BACKGROUND FADE FOR MOUSEOVER STATE
			SetHighlightState(currentAnimationState | SelectableBackgroundHighlightState.MOUSEOVER);
		}

		public void OnPointerExit(PointerEventData eventData) {

			// REMOVE BACKGROUND FADE FOR MOUSEOVER STATE
			SetHighlightState(currentAnimationState & ~SelectableBackgroundHighlightState.MOUSEOVER);

			// Broadcasting null tells the map and the other rows that nothing is hovered.
			ViewData.DistrictTagMouseOver(null);
		}

		#endregion

		// Animator Methods
		void SetHighlightState(SelectableBackgroundHighlightState state) {
			// While the animator is inactive the request is dropped and currentAnimationState
			// keeps its old value.
			if (!backgroundAnimator.isActiveAndEnabled) {
				return;
			}

			currentAnimationState = state;

			SelectableBackground.SetStateForAnimator(backgroundAnimator, state);

			// Returning to NONE hides the remove button. The button is shown only when the state
			// equals MOUSEOVER or SELECTED exactly and the district has a dispatcher, and any
			// other combination leaves it unchanged.
			if (state == SelectableBackgroundHighlightState.NONE) {
				HideDispatcherRemove();
			}
			if (state == SelectableBackgroundHighlightState.MOUSEOVER ||
				state == SelectableBackgroundHighlightState.SELECTED) {
				if (Element.DistrictDispatcher != null) {
					dispatcherRemoveButton.gameObject.SetActive(true);
				}
			}

		}

		/// <summary>
		/// Every row receives every assignment, and only the row whose Element matches updates.
		/// Running UpdateNoDispatcherTooltip before UpdateDispatcherTooltip lets the occupation
		/// tooltip replace the no-dispatcher one.
		/// </summary>
		private void UpdateDispatcherAfterAssignment(District district, Dispatcher dispatcher, bool assigned) {
			UpdateNoDispatcherTooltip();

			if (district == Element && dispatcher != null) {
				PersonDetails d = dispatcher.appearance;
				this.dispatcher = dispatcher;
				UpdateDispatcherTooltip();
				personImage.Init(d);
				personImage.ToggleImage(true);
				dispatcherRemoveButton.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Selects this district first, then opens the dispatcher selection.
		/// </summary>
		public void DispatcherImageClicked() {
			MonoBehaviourSingleton<ManagementController>.instance.SelectDistrict(Element, false);
			MonoBehaviourSingleton<ManagementController>.instance.SelectDispatcher();
		}

		public void HideDispatcherRemove() {
			dispatcherRemoveButton.gameObject.SetActive(false);
		}

		private void ShowDistrictStatistics() {
			LevelDataHelper.ShowIncidentsPerDistrict(Element.DistrictBounds.id, false);
		}

		/// <summary>
		/// Sets the statistics district, opens the squads panel by invoking its button's click,
		/// then points the squad district selector at this district's id.
		/// </summary>
		private void ShowDistrictSquads() {
			MonoBehaviourSingleton<ManagementController>.instance.SelectDistrictStatistic( Element );
			MonoBehaviourSingleton<ManagementController>.instance.squadsPanelButton.onClick.Invoke();
			MonoBehaviourSingleton<ManagementController>.instance.SetDistrictSelectorSquad(Element.DistrictBounds.id);
		}

		/// <summary>
		/// Hides the portrait and recomputes the tooltip state after the district drops its
		/// dispatcher.
		/// </summary>
		private void RemoveDispatcher() {
			Element.RemoveDispatcher(true);
			personImage.ToggleImage(false);
			UpdateNoDispatcherTooltip();
		}

		private void UpdateDispatcherTooltip() {
			if (dispatcher != null) {
				tooltipTrigger.enabled = true;
				// The localization key is "text.descriptions." followed by the dispatcher's
				// occupation name.
				tooltipTrigger.SetTooltip(new TooltipText(LocalizationEditor.LEManager.Get("text.descriptions." + dispatcher.OccupationName)));
			} else {
				tooltipTrigger.enabled = false;
			}
		}

		private void UpdateNoDispatcherTooltip() {
			// A dispatcher counts as available when one exists among either the buyable or the
			// reserve members. When none exists, the portrait cannot be clicked, the hover swap
			// image is turned off and a left-aligned white size-12 message is shown.
			if (LevelDataHelper.GetLevelData().buyableMembers.Count(m => m is Dispatcher) == 0
				&& LevelDataHelper.GetLevelData().ReserveMembers.Count(m => m is Dispatcher) == 0) {
				photoProxyButton.interactable = false;
				tooltipTrigger.enabled = true;
				showSwapImageOnHover.enabled = false;
				tooltipTrigger.SetTooltip(new TooltipText(LocalizationEditor.LEManager.Get("text.descriptions.NoDispatcher"),"#FFFFFF",12,TMPro.TextAlignmentOptions.Left));
			} else {
				photoProxyButton.interactable = true;
				tooltipTrigger.enabled = false;
				showSwapImageOnHover.enabled = true;
			}
		}
	}
}
