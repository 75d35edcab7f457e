/*
 * Fills its own transform with one FacilityLabel per serialized template when it awakes, in list
 * order.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.facilities.UI;
using com.drarezo.utilities.dlc;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.facilities.UI {
    public class FacilityLabelList : MonoBehaviour {
        #region Fields

        [SerializeField] private FacilityLabel facilityLabelPrefab;
        [SerializeField] private List<FacilityLabelTemplate> facilityLabelTemplates;

        #endregion

        #region Unity methods

        private void Awake() {
            foreach (var template in facilityLabelTemplates) {
                // PORT entries are left out unless DLCInfo.WATER is set.
                if (template.poiType == PoiType.PORT && !DLCInfo.WATER) {
                    continue;
                }
                var facilityLabel = Instantiate(facilityLabelPrefab, transform);
                facilityLabel.Initialize(template);
            }
        }

        #endregion
    }
}
