/*
 * Builds the in-game map layer menu and keeps its toggles in step with ViewData's layer
 * visibility. Init spawns one LayerLabel row per layer and stores each row's toggle by MapLayer.
 * The row's handler changes the layer's visibility in ViewData and, for most layers, saves the
 * choice to the player display config. Awake subscribes to LayerVisibilityChanged so that
 * visibility changed elsewhere also moves the matching toggle, and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;

namespace com.drarezo.operator112.UI.ingame
{
	public class MapLayerList : MonoBehaviour
	{
		[SerializeField]
		private LayerIconDatabase layerIconDatabase;
		[SerializeField]
		private Transform parent;

		/// <summary>
		/// Holds only the layers added in Init. Visibility events for any other layer, such as
		/// FIRE, find no key and are ignored.
		/// </summary>
		private Dictionary<MapLayer, Toggle> _toggles;

		public void Init()
		{
			// The dictionary is created before the first ChangeLayerVisibility call, so
			// ChangeIsOnToggle has a dictionary to search if that call raises the event.
			_toggles = new Dictionary<MapLayer, Toggle>();
			ViewData.ChangeLayerVisibility(MapLayer.FIRE, true);

			// Must run before the first CreateOption call, which reads iconDictionary.
			layerIconDatabase.Init();

			_toggles.Add(MapLayer.BUILDINGS, CreateOption(LocalizationEditor.LEManager.Get("text.descriptions.Buildings"),
				MapLayerList.LayerType.BUILDINGS, ToggleBuildings, Config.instance.playerConfig.display.buildingLayer));

			// When 3D buildings are off in the gameplay options, the toggle is forced off and its
			// row is hidden. If the toggle was on, its listener also hides the layer and stores
			// false in buildingLayer.
			if (!Config.instance.playerConfig.options.gameplay.showBuildings3d)
            {
				_toggles[MapLayer.BUILDINGS].isOn = false;
			}
			_toggles[MapLayer.BUILDINGS].gameObject.SetActive(Config.instance.playerConfig.options.gameplay.showBuildings3d);

			_toggles.Add(MapLayer.POIS, CreateOption(LocalizationEditor.LEManager.Get("text.descriptions.Stations"),
				MapLayerList.LayerType.STATIONS, ToggleStations, Config.instance.playerConfig.display.stationsEnable));

			_toggles.Add(MapLayer.SEARCH_AREAS, CreateOption(LocalizationEditor.LEManager.Get("text.descriptions.Search Areas"),
				MapLayerList.LayerType.SEARCH_AREAS, ToggleSearch, Config.instance.playerConfig.display.searchAreasEnable));

			// The starting state comes from the dev config, and ToggleMergedScenes does not write
			// it back to any config.
			_toggles.Add(MapLayer.MERGED_SCENES, CreateOption(LocalizationEditor.LEManager.Get("text.descriptions.Merged Scenes"),
				MapLayerList.LayerType.MERGED_SCENES, ToggleMergedScenes, Config.instance.devConfig.cityGeometry.sceneMergeEnabled));

			_toggles.Add(MapLayer.EXTRA_UNIT_INFO, CreateOption(LocalizationEditor.LEManager.Get("text.descriptions.Extra Unit Info"),
				MapLayerList.LayerType.EXTRA_UNIT_INFO, ToggleExtraUnitInfo, 
				Config.instance.playerConfig.display.extraUnitInfoEnable));

			// Facility and water rows exist only when their DLC flag is set. Without the flag,
			// their MapLayer keys are missing from _toggles.
			if (DLCInfo.FACILITIES)
			{
				_toggles.Add(MapLayer.FACILITY_RANGE, CreateOption(LocalizationEditor.LEManager.Get("text.descriptions.Text_Content_Facilities_PanelButtons_Background_TopPanel_LayoutV2_ManagementCanvas"),
					MapLayerList.LayerType.FACILITY_RANGE, ToggleFacilityRange,
					Config.instance.playerConfig.display.facilityRange));
			}

			if (DLCInfo.WATER)
			{
				_toggles.Add(MapLayer.WATER_BORDER, CreateOption(LocalizationEditor.LEManager.Get("text.descriptions.layer_water"),
					MapLayerList.LayerType.WATER_BORDER, ToggleWaterBorder,
					Config.instance.playerConfig.display.waterBorders));
			}

		}

		void Awake()
		{
			ViewData.LayerVisibilityChanged += ChangeIsOnToggle;
		}

		void OnDestroy()
		{
			ViewData.LayerVisibilityChanged -= ChangeIsOnToggle;
		}

		/// <summary>
		/// Lets visibility changed outside this menu show on the matching toggle. Setting isOn runs
		/// that toggle's listener only when the value actually changes.
		/// </summary>
		private void ChangeIsOnToggle(MapLayer mapLayer, bool isEnable)
		{
			if (_toggles.ContainsKey(mapLayer))
			{
				_toggles[mapLayer].isOn = isEnable;
			}
		}

		/// <summary>
		/// The spawned OptionRadioButton must carry a LayerLabel, and iconDictionary must hold
		/// layerType, or this throws.
		/// </summary>
		private Toggle CreateOption(string text, MapLayerList.LayerType layerType, UnityEngine.Events.UnityAction<bool> toggleAction, bool isOn)
		{
			LayerLabel layerLabel = PrefabsDatabase.instance.Spawn("OptionRadioButton").GetComponent<LayerLabel>();
			layerLabel.Initialize(text, layerIconDatabase.iconDictionary[layerType], toggleAction, isOn, parent);
			return layerLabel.GetToggle();
		}

		private void ToggleTraffic(bool isActive)
		{
			ViewData.ChangeLayerVisibility(MapLayer.TRAFFIC, isActive);
		}

		/// <summary>
		/// Each handler below changes the layer's visibility in ViewData and, where shown, saves
		/// the new state in the player display config.
		/// </summary>
		private void ToggleBuildings(bool isActive)
		{
			ViewData.ChangeLayerVisibility(MapLayer.BUILDINGS, isActive);
			Config.instance.playerConfig.display.buildingLayer = isActive;
		}

		private void ToggleStations(bool isActive)
		{
			ViewData.ChangeLayerVisibility(MapLayer.POIS, isActive);
			Config.instance.playerConfig.display.stationsEnable = isActive;
		}

		private void ToggleSearch(bool isActive)
		{
			ViewData.ChangeLayerVisibility(MapLayer.SEARCH_AREAS, isActive);
			Config.instance.playerConfig.display.searchAreasEnable = isActive;
		}

		private void ToggleFire(bool isActive)
		{
			ViewData.ChangeLayerVisibility(MapLayer.FIRE, isActive);
		}

		private void ToggleMergedScenes(bool isActive)
		{
			ViewData.ChangeLayerVisibility(MapLayer.MERGED_SCENES, isActive);
		}

		private void ToggleExtraUnitInfo(bool isActive)
		{
			ViewData.ChangeLayerVisibility(MapLayer.EXTRA_UNIT_INFO, isActive);
			Config.instance.playerConfig.display.extraUnitInfoEnable = isActive;
		}

		private void ToggleFacilityRange(bool isActive)
		{
			ViewData.ChangeLayerVisibility(MapLayer.FACILITY_RANGE, isActive);
			Config.instance.playerConfig.display.facilityRange = isActive;
		}

		private void ToggleWaterBorder(bool isActive)
		{
			ViewData.ChangeLayerVisibility(MapLayer.WATER_BORDER, isActive);
			Config.instance.playerConfig.display.waterBorders = isActive;
		}

		/// <summary>
		/// Keys for icon lookup only. They do not match MapLayer one to one: the POIS layer uses
		/// STATIONS.
		/// </summary>
		public enum LayerType
		{
			TRAFFIC,
			BUILDINGS,
			STATIONS,
			SEARCH_AREAS,
			MERGED_SCENES,
			EXTRA_UNIT_INFO,
			FACILITY_RANGE,
			WATER_BORDER
		}
	}
}
