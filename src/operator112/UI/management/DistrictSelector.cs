/*
 * Keeps a dropdown of districts in step with the selected district. Option 0 means all districts
 * (null), and each later option maps to the district at that index minus one. Two instances are
 * kept in step through ManagementController, one for map selection and one for statistics. A
 * change in either instance is pushed to the controller and mirrored into the other instance, with
 * a guard flag set around the mirroring so the echo does not loop.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.data;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI.management {

	public class DistrictSelector : MonoBehaviour {
		[SerializeField] private TMP_Dropdown dropdown;

		CityArea cityArea;
		List<District> districts;
		/// <summary>
		/// Maps a district id to its option index, with id 0 at index 0 for the all-districts
		/// entry. For example, districts with ids 17 and 42 give {0→0, 17→1, 42→2}.
		/// </summary>
		Dictionary<long, int> districtIdToDropDownIndex = new Dictionary<long,int>();

		[SerializeField] private bool districtOnStatistic;

		/// <summary>
		/// Records the value at disable so OnEnable can tell whether the selection moved while
		/// hidden.
		/// </summary>
		int dropDownvalueBeforeDisable = 0;

		bool onDistrictSelectorChangeReturn;

		private void Awake() {
			dropdown.onValueChanged.AddListener(OnDistrictSelectorChange);
		}

		private void OnEnable() {
			// Runs the change handler once if the value differs from the saved one, so the
			// controller catches up.
			if (dropdown.value != dropDownvalueBeforeDisable) {
				OnDistrictSelectorChange(dropdown.value);
			}
		}

		private void OnDisable() {
			dropDownvalueBeforeDisable = dropdown.value;
		}

		/// <summary>
		/// Set by the other selector around its mirroring call. While it is true, changes made to
		/// this dropdown are not forwarded.
		/// </summary>
		public bool OnDistrictSelectorChangeReturn {
			set {
				onDistrictSelectorChangeReturn = value;
			}
		}

		void OnDistrictSelectorChange(int index) {
			if (onDistrictSelectorChangeReturn) {
				return;
			}

			if (districts != null) {
				District district = null;
				// Index 0 stays null (all districts). Index i takes districts[i - 1].
				if (index != 0) {
					district = districts[index - 1];
				}

				// The statistics selector drives the statistics selection and mirrors it into the
				// map selector, and the map selector does the reverse.
				if (districtOnStatistic) {
					MonoBehaviourSingleton<ManagementController>.instance.SelectDistrictStatistic(district);

					MonoBehaviourSingleton<ManagementController>.instance.districtSelector.OnDistrictSelectorChangeReturn = true;
					MonoBehaviourSingleton<ManagementController>.instance.districtSelector.DistrictChangedFromOtherDistrictSelector( district );
					MonoBehaviourSingleton<ManagementController>.instance.districtSelector.OnDistrictSelectorChangeReturn = false;
				} else {
					MonoBehaviourSingleton<ManagementController>.instance.SelectDistrict(district, false);

					MonoBehaviourSingleton<ManagementController>.instance.districtSelectorStatistic.OnDistrictSelectorChangeReturn = true;
					MonoBehaviourSingleton<ManagementController>.instance.districtSelectorStatistic.DistrictChangedFromOtherDistrictSelector( district );
					MonoBehaviourSingleton<ManagementController>.instance.districtSelectorStatistic.OnDistrictSelectorChangeReturn = false;
				}
			}
		}

		public void DistrictsLoaded(CityArea cityArea) {
			// Cleared first because Dictionary.Add throws on a repeated id when districts are
			// loaded again.
			districtIdToDropDownIndex.Clear();
			this.cityArea = cityArea;
			districts = cityArea.GetAllDistricts().ToList();
			dropdown.ClearOptions();
			dropdown.AddOptions(new List<string>(){LocalizationEditor.LEManager.Get(string.Format("text.descriptions.{0}", LevelDataHelper.ALL_DISTRICT_SELECTED_TEXT))});
			dropdown.AddOptions(districts.Select(d => d.DistrictName).ToList());

			if (districtOnStatistic) {
				// Removing the handler before adding it keeps repeated loads from subscribing it
				// twice.
				ViewData.DistrictSelectedStatisticSelected -= DistrictSelected;
				ViewData.DistrictSelectedStatisticSelected += DistrictSelected;
			} else {
				ViewData.DistrictSelected -= DistrictChanged;
				ViewData.DistrictSelected += DistrictChanged;
			}

			List<long> districtIds = districts.Select(d => d.DistrictBounds.id).ToList();
			// Puts id 0 in front so each id's list position equals its option index.
			districtIds.Insert(0, 0);
			for (int i = 0; i < districtIds.Count; i++) {
				districtIdToDropDownIndex.Add(districtIds[i], i);
			}
		}

		public void DistrictsUnloaded() {
		    if(districtOnStatistic) {
				ViewData.DistrictSelectedStatisticSelected -= DistrictSelected;
			} else {
				ViewData.DistrictSelected -= DistrictChanged;
			}
		}

		void DistrictSelected(District district){
			DistrictChanged(district, false);
		}

		void DistrictChanged(District district, bool wasClicked) {
			// Clears every highlight first. A null district in the incident statistics view then
			// highlights all districts instead.
			ChangeStateOfAllHighlightArea(false);

			if (district != null) {
				district.SetHighlightArea(true, wasClicked);
			} else if( MonoBehaviourSingleton<ManagementUI>.instance.CurrentInfo == InfoType.INCIDENTS_STATS ) {

				ChangeStateOfAllHighlightArea(true);
			}

			DistrictChangedFromOtherDistrictSelector(district);
		}

		void ChangeStateOfAllHighlightArea(bool state) {
			foreach (District d in districts) {
				if (d != null) {
					d.SetHighlightArea(state, true);
				}
			}
		}

		void DistrictChangedFromOtherDistrictSelector(District district) {
			if (district != null) {
				SelectDistrict(district.DistrictBounds.id);
			} else {
				SelectDistrict(0);
			}
		}

		public void SelectDistrict(long districtID) {
			
			if (districtIdToDropDownIndex.ContainsKey(districtID)) {
				dropdown.value = districtIdToDropDownIndex[districtID];
			} else {
				// An unknown id leaves the dropdown value as it was.
				Debug.LogError("DistrictSelector SelectDistrict not find districtID="+districtID);
			}
			
		}

	}
}
