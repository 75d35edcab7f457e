/*
 * Shows a facility icon that follows the mouse and places a point of interest of a chosen type
 * where the player left-clicks, or cancels it on right-click. Initialize must run first: it spawns
 * the icon prefab for the type and sets the flag that CustomUpdate and both click handlers check.
 * Each update moves the icon and tints it by CanSpawnPoi, which also stores the district it finds
 * for CreatePoi and GetPoiPosition to use. Ports need a suitable point in a water district, while
 * other types need a road cell that is not in water and belongs to a district.
 */
using System;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.updates;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using JetBrains.Annotations;
using UnityEngine;

namespace com.drarezo.operator112.utils.cursors
{
	public class PoiCreatorCursor : IMapClickHandler, IUpdatable
	{
		/// <summary>
		/// Set true only by Initialize and cleared once the icon is placed or cancelled, so later
		/// updates do nothing and later clicks return false.
		/// </summary>
		private bool cursorInitialized = false;
		private PoiCursor cursorIcon;
		private PoiType poiType;
		/// <summary>
		/// Overwritten by every CanSpawnPoi call, so it always holds the district from the most
		/// recent check; for ports it comes from the water district lookup.
		/// </summary>
		private District district;

		public void Initialize(PoiType type)
		{
			// Each supported type spawns its own cursor prefab; any other type throws before the
			// flag is set, leaving the cursor inactive.
			switch (type)
			{
				case PoiType.HOSPITAL:
					cursorIcon = PrefabsDatabase.instance.Spawn("HospitalPoiCursor").GetComponent<PoiCursor>();
					poiType = type;
					break;
				case PoiType.FIRE_STATION:
					cursorIcon = PrefabsDatabase.instance.Spawn("FireStationPoiCursor").GetComponent<PoiCursor>();
					poiType = type;
					break;
				case PoiType.POLICE_STATION:
					cursorIcon = PrefabsDatabase.instance.Spawn("PoliceStationPoiCursor").GetComponent<PoiCursor>();
					poiType = type;
					break;
				case PoiType.PORT:
					cursorIcon = PrefabsDatabase.instance.Spawn("PortPoiCursor").GetComponent<PoiCursor>();
					poiType = type;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}

			cursorIcon.transform.SetParent(cursorIcon.transform.root);
			cursorInitialized = true;
		}

		public bool OnRightClick(Vector3 clickPosition)
		{
			if (!cursorInitialized)
				return false;
			
			// stop updates
			cursorInitialized = false;

			// remove click listener for spawning pois
			if (GameManager.instance.userInput.ClickHandlers.Contains(this))
			{
				GameManager.instance.userInput.ClickHandlers.Remove(this);
			}

			// show ui again
			if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
			{
				ManagementController.instance.ShowFacilityPanel();
			}

			// give money back
			LevelDataHelper.AddMoney(FacilitiesManager.GetFacilityPoiPrice(poiType));

			// remove game object
			PrefabsDatabase.Despawn(cursorIcon.gameObject);
			
			return true;
		}

		private bool CreatePoi()
		{
			// The check is run again at click time against the icon's current position, which also
			// refreshes district before it is used below.
			if (!CanSpawnPoi())
				return false;
			
			// remove click listener for spawning pois
			if (GameManager.instance.userInput.ClickHandlers.Contains(this))
			{
				GameManager.instance.userInput.ClickHandlers.Remove(this);
			}

			// remove game object
			PrefabsDatabase.Despawn(cursorIcon.gameObject);

			// save poi
			var poi = district.POI.AddCustomPoi(GetPoiPosition(), poiType, district);
			// Records the new poi in level data under the id of the district's bounds.
			LevelDataHelper.GetLevelData().spawnedPois.AddPoi(district.DistrictBounds.id, poi, poiType, true);
			
			return true;
		}
		
		/// <summary>
		/// Double clicks are reported as handled but change nothing.
		/// </summary>
		public bool OnRightDoubleClick()
		{
			return true;
		}

		public Vector3 GetPoiPosition()
		{
			if (poiType == PoiType.PORT)
			{
				// Relies on district having been set by CanSpawnPort, so the cast sees the water
				// district; the icon position is replaced by the point its polygons give for a
				// port.
				return ((WaterDistrict)district).WaterPolygons.GetPointForPort(cursorIcon.transform.position.ToVector2WithoutY()).ToVector3WithoutY();
			}
			return cursorIcon.transform.position;
		}
		
		public bool OnLeftClick(Vector3 clickPosition)
		{
			if (!cursorInitialized)
				return false;

			// If the position fails the check nothing changes and the cursor stays active for
			// another click.
			var canSpawn = CreatePoi();

			if (!canSpawn)
				return false;
			
			// stop updates
			cursorInitialized = false;
			
			if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
			{
				// spawn ui
				ManagementController.instance.ShowFacilityPanel();
			}
			
			return true;
		}

		public bool OnLeftDoubleClick()
		{
			return true;
		}

		public void CustomUpdate()
		{
			if (!cursorInitialized)
				return;
			
			// The icon is moved before the check so the tint matches the spot a click would use.
			cursorIcon.transform.position = CameraManager.instance.GameCamera.GetMousePositionWithoutY();

			if (CanSpawnPoi())
			{
				cursorIcon.Activate();
			}
			else
			{
				cursorIcon.Deactivate();
			}
		}

		/**
		 * Poi can't be spawned outside of road paths and property areas
		 */
		private bool CanSpawnPoi()
		{
			if (poiType == PoiType.PORT)
				return CanSpawnPort();
			
			// The fire grid cell under the icon must contain road and must not be water.
			var fireGridPosition = GameManager.instance.GridsParent.FireGrid.VectorToGridIndex(cursorIcon.transform.position.ToVector2WithoutY());
			if (!GameManager.instance.GridsParent.FireGrid.HasRoad(fireGridPosition))
				return false;
			
			if (GameManager.instance.GridsParent.FireGrid.IsInWater(fireGridPosition))
				return false;
			
			var cityLocationProvider = new CityLocationProvider(GameManager.instance.CityArea, null);
			District districtForRoad;
			// The district is taken from the road at the icon position; a null district means the
			// spot is outside every district.
			var nearestRoad = cityLocationProvider.GetRoadAtPosition(cursorIcon.transform.position);
			districtForRoad = GameManager.instance.CityArea.GetDistrictForRoad(nearestRoad);
			// can't be spawned outside playable areas
			district = districtForRoad;
			if (district == null)
				return false;
			
			return true;
		}

		private bool CanSpawnPort()
		{
			Vector2 cursorPosition2D = cursorIcon.transform.position.ToVector2WithoutY();
			
			district = GameManager.instance.CityArea.GetWaterDistrictForPoint(cursorPosition2D);
			if (district == null)
				return false;
			
			// A port also needs the water district's polygons to accept the exact cursor point.
			return ((WaterDistrict)district).WaterPolygons.IsGoodPointForPort(cursorPosition2D);
		}
		
		public UpdateCategory GetUpdateCategory()
		{
			return UpdateCategory.MAP_UNITS;
		}
	}
}
