using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.UI.management {
	/// <summary>
	/// List of DistrictLabel rows for every district in the loaded city, plus the dispatcher face
	/// icons on the map.
	/// </summary>
	public class DistrictsPanel : ListView<District, DistrictLabel> {
		public CityTileMap map;

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start() {
			// MapLoaded may arrive seconds after Start when a map is generated, so both paths fill
			// the list.
			map.MapLoaded += MapLoaded;
			SortingToggle(true);
			//Problem: mapLoaded event will be fired few seconds after start when the auto generation of maps is new or can sometimes take longer time.

			//Fix for this problem is to upadte on map load event, scripts that are not null and a map has been loaded previously
			if (GameManager.instance.CityArea != null) {
				// HIDE THE DISPATCHERS ICONS
				GameManager.instance.DutyStarted += HideDispatcherFaces;

				UpdateList(GameManager.instance.CityArea.GetAllDistricts());
				UpdateSorting();
			}
		}

		public void Init() {
			ManagementController.InfoToggled += ToggleDispatcherFace;
		}

		public void DestroyPanel() {
			ManagementController.InfoToggled -= ToggleDispatcherFace;
		}

		private void OnDestroy() {
			if (MonoBehaviourSingleton<GameManager>.instance != null) {
				GameManager.instance.DutyStarted -= HideDispatcherFaces;
			}
		}

		private void MapLoaded(CityTileMap cityTileMap, CityData cityData, CityArea cityArea, GeoTile tile) {
			UpdateList(cityArea.GetAllDistricts());
			UpdateSorting();
		}

		/// <summary>
		/// Skips the refresh while the city area does not exist yet; MapLoaded fills the list then.
		/// </summary>
		private void OnEnable() {
			if (GameManager.instance.CityArea == null) return;
			UpdateList(GameManager.instance.CityArea.GetAllDistricts());

			//called Instead of OnMapLoaded because it is to early on geting map loaded
			GameManager.instance.CityArea.ToggleWaterBorders(true);
		}

		private void OnDisable() {
			//TO NOT SHOW BORDERS ON HOME VIEW
			if (GameManager.instance.CityArea == null) return;
			GameManager.instance.CityArea.ToggleWaterBorders(Config.instance.playerConfig.display.waterBorders);
		}

		#region Query DispatcherFaces

		private void ToggleDispatcherFace(InfoType infoType) {
			// Faces show on the districts and statistics views only once dispatchers are unlocked;
			// the default info type leaves them as they are.
			if (infoType == InfoType.DISTRICTS || infoType == InfoType.INCIDENTS_STATS) {
				// POINTED TO DISTRICT STATS OR DISTRICT
				if (!LevelDataHelper.levelDataProvider().progressData.dispatchersUnlocked)
					return;

				foreach (District d in GameManager.instance.CityArea.GetAllDistricts()) {
					d.ShowDispatcherFace();
				}
			} else {
				if (infoType != default(InfoType)) {
					HideDispatcherFaces();
				}
			}
		}

		public void HideDispatcherFaces() {
			if (GameManager.instance.CityArea != null) {
				foreach (District d in GameManager.instance.CityArea.GetAllDistricts()) {
					d.HideDispatcherFace();
				}
			}
		}

		#endregion

		public DistrictLabel GetLabel(District district) {
			if (!elementsMap.ContainsKey(district)) return null;
			return elementsMap[district];
		}

		/// <summary>
		/// Rows are always refreshed immediately rather than waiting on a timed update.
		/// </summary>
		protected override bool CanWaitTimeUpdateElement() {
			return false;
		}
	}
}
