/*
 * Placement cursor for a facility object. Initialize spawns a preview, highlights it, and shows
 * the facility-range layer if the player had it hidden. CustomUpdate then keeps the preview under
 * the mouse and activates it only on a valid spot. A valid left click gives it a new Guid, builds
 * its instance and adds it to the level's facility list; a right click credits its Price through
 * LevelDataHelper.AddMoney and despawns it. Both paths unregister the cursor and restore the
 * layer, and Initialize must run before a left click, since that path reads facilitiesObj.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.updates;
using com.drarezo.utilities;
using com.drarezo.operator112.gamelogic;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.utils.cursors
{
	public class FacilitiesObjectCursor : IMapClickHandler, IUpdatable
	{
		private FacilityObject facilitiesObj;
		private FacilitiesManager.FacilitiesObjectType facilitiesObjectType;

		private bool objSpawned;
		/// <summary>
		/// This is true only when this cursor turned the facility-range layer on, so RestoreLayer
		/// hides it again only in that case.
		/// </summary>
		private bool wasLayerDisabled;

		public void Initialize(Transform objParent, FacilitiesManager.FacilitiesObjectType facObjType)
		{
			facilitiesObjectType = facObjType;
			facilitiesObj = FacilitiesManager.SpawnFacilityObj(facilitiesObjectType);
			facilitiesObj.transform.SetParent(objParent);
			facilitiesObj.facilityObjHighlighter.ShowHighlightObj(this);
			facilitiesObj.SetScale();
			objSpawned = true;
			if (!Config.instance.playerConfig.display.facilityRange)
			{
				wasLayerDisabled = true;
				UI.ViewData.ChangeLayerVisibility(UI.MapLayer.FACILITY_RANGE, true);
			}
			else
			{
				wasLayerDisabled = false;
			}
		}

		public bool OnRightClick(Vector3 clickPosition)
		{
			if (GameManager.instance.userInput.ClickHandlers.Contains(this))
			{
				GameManager.instance.userInput.ClickHandlers.Remove(this);
			}
			if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
			{
				ManagementController.instance.ShowFacilityPanel();
			}
			objSpawned = false;
			if (facilitiesObj != null)
			{
				LevelDataHelper.AddMoney(facilitiesObj.Price);
				PrefabsDatabase.Despawn(facilitiesObj.gameObject);
			}
			RestoreLayer();
			return true;
		}

		public bool OnRightDoubleClick()
		{
			return true;
		}

		public bool OnLeftClick(Vector3 clickPosition)
		{
			if (!CanBeSpawned())
			{
				// On an invalid spot, the cursor stays registered and the preview keeps following
				// the mouse.
				return false;
			}
			if (GameManager.instance.userInput.ClickHandlers.Contains(this))
			{
				GameManager.instance.userInput.ClickHandlers.Remove(this);
			}
			objSpawned = false;
			facilitiesObj.facilityObjHighlighter.HideHighlightObj(this);
			facilitiesObj.SetId(Guid.NewGuid());
			facilitiesObj.instance = facilitiesObj.GetObjectConstructor()(facilitiesObjectType, facilitiesObj.transform.position, facilitiesObj.Id);
			facilitiesObj.Init(facilitiesObj.instance);
			LevelDataHelper.GetLevelData().FacilityInstances.Add(facilitiesObj.instance);
			if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
			{
				ManagementController.instance.ShowFacilityPanel();
			}
			RestoreLayer();
			return true;
		}

		public bool OnLeftDoubleClick()
		{
			return true;
		}

		public void CustomUpdate()
		{
			if (!objSpawned)
			{
				return;
			}
			// The position is updated first so the validity check uses this frame's mouse point.
			facilitiesObj.transform.position = CameraManager.instance.GameCamera.GetMousePositionWithoutY();
			if (CanBeSpawned())
			{
				facilitiesObj.Activate();
			}
			else
			{
				facilitiesObj.Deactivate();
			}
		}

		private void RestoreLayer()
		{
			if (wasLayerDisabled)
			{
				UI.ViewData.ChangeLayerVisibility(UI.MapLayer.FACILITY_RANGE, false);
			}
		}

		/// <summary>
		/// Maps the preview's position, ignoring height, to a fire-grid cell; water cells block
		/// every type except DRONE.
		/// </summary>
		private bool CanBeSpawned()
		{
			Vector2Int cellIndex = GameManager.instance.GridsParent.FireGrid.VectorToGridIndex(facilitiesObj.transform.position.ToVector2WithoutY());
			if (facilitiesObjectType != FacilitiesManager.FacilitiesObjectType.DRONE && GameManager.instance.GridsParent.FireGrid.IsInWater(cellIndex))
			{
				return false;
			}

			return true;
		}

		public UpdateCategory GetUpdateCategory()
		{
			return UpdateCategory.MAP_UNITS;
		}
	}
}
