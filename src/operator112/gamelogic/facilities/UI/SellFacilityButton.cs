/*
 * World-space sell control on a placed facility object or point of interest; it starts hidden and
 * is shown only while the FACILITIES info panel is active. A left click sells the facility object
 * through LevelDataHelper and despawns it. Without a facility object it refunds half the POI
 * price, removes the POI from its district and from the level's spawned POIs, and destroys it.
 * Hovering swaps the sprite.
 */
using System.Linq;
using com.drarezo.operator112.gamelogic.facilities.UI;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.menu;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.facilities.UI {
	[RequireComponent(typeof(BoxCollider))]
	public class SellFacilityButton : MonoBehaviour, IClickable {
		[SerializeField] private POIObject poiObject;
		[SerializeField] private FacilityObject facilityObject;
		[SerializeField] private SpriteRenderer spriteRenderer;
		[SerializeField] private Sprite onHoverSprite;
		private Sprite defaultSprite;
		private Sprite defaultDollarSprite;

		#region Unity methods

		private void Awake() {
			defaultSprite = spriteRenderer.sprite;
			// The handler is subscribed before the object deactivates itself, so it still receives
			// toggles while hidden.
			ManagementController.InfoToggled += ToggleSellButton;
			gameObject.SetActive(false);
		}

		private void OnDestroy() {
			ManagementController.InfoToggled -= ToggleSellButton;
		}

		#endregion


		public void ToggleSellButton(InfoType infoType) {
			gameObject.SetActive(infoType == InfoType.FACILITIES);
		}

		#region IClickable methods

		public void LeftMouseButtonClick() {
			// facilityObject takes precedence, and poiObject is used only when no facility object
			// is assigned.
			if (facilityObject != null) {
				LevelDataHelper.Sell(facilityObject);
				PrefabsDatabase.Despawn(facilityObject.gameObject);
			} else {
				// The refund uses integer division, so a price of 1001 returns 500.
				LevelDataHelper.AddMoney(FacilitiesManager.GetFacilityPoiPrice(poiObject.GetPoiType()) / 2);
				RemovePoi();
			}

			if (MonoBehaviourSingleton<MenuAudio>.instance != null) {
				MonoBehaviourSingleton<MenuAudio>.instance.BuyClick(null);
			}
		}

		/// <summary>
		/// The district lookup has to come first, because RemoveCustomPoi needs the district and
		/// returns the map object that spawnedPois then drops; the GameObject is destroyed last.
		/// </summary>
		public void RemovePoi() {
			var district = GetDistrict(poiObject.transform.position.ToVector2WithoutY());
			var iObjectOnMap = district.POI.RemoveCustomPoi(poiObject.transform.position, poiObject.GetPoiType(), district);
			LevelDataHelper.GetLevelData().spawnedPois.RemovePoi(iObjectOnMap as OsmPOI, true, poiObject.GetPoiType());
			Destroy(poiObject.gameObject);
		}

		public void RightMouseButtonClick() {
		}

		public void MouseOver() {
			spriteRenderer.sprite = onHoverSprite;
		}

		public void MouseOut() {
			spriteRenderer.sprite = defaultSprite;
		}

		public float GetOrder() {
			return 200;
		}
		#endregion

		/// <summary>
		/// PORT positions are matched against water districts and fall back to the first one when
		/// no water district contains the point, and First throws if there are none. All other
		/// types use the land district lookup.
		/// </summary>
		public District GetDistrict (Vector2 pos) {
			if (poiObject.GetPoiType() == PoiType.PORT) {
				District district = GameManager.instance.CityArea.GetWaterDistrictForPoint(pos);
				if (district == null) {
					district = GameManager.instance.CityArea.WaterDistricts.First();
				}
				return district;
			} else {
				return GameManager.instance.CityArea.GetDistrictForPoint(pos);
			}
		}
	}
}
