/*
 * Serialized asset that describes one buyable facility entry, giving its placement type, sprites,
 * localization key and range. Its Price comes from FacilitiesManager rather than from a stored
 * field.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.facilities.UI {
    [CreateAssetMenu(fileName = "facilityLabelTemplate", menuName = "ScriptableObjects/Facility/FacilityLabelTamplate")]
    public class FacilityLabelTemplate : ScriptableObject, IBuyable {
        #region Fields

        public PoiType poiType;
        public FacilitiesManager.FacilitiesObjectType facilitiesObjectType;
        public Sprite icon;
        public Sprite iconBackground;
        public Sprite onHoverIcon;
        public string leManagerKey;
        public int range;

        #endregion
        public int Price {
            get {
                // FACILITY_OBJ is priced by facilitiesObjectType; any other poiType is priced per
                // POI type.
                switch (poiType) {
                    case PoiType.FACILITY_OBJ:
                        return FacilitiesManager.GetFacilityObjPrice(facilitiesObjectType);
                    default:
                        return FacilitiesManager.GetFacilityPoiPrice(poiType);
                }
            }
        }
    }
}
