/*
 * Shows one district's name on a label and wires its button so that a click centers the viewport
 * camera on that district's polygon points.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI
{
    public class AreaLabel : MonoBehaviour
    {
        [SerializeField] private Button         button   = null;
        [SerializeField] private TextMeshProUGUI nameText = null;

        /// <summary>
        /// Reads back whatever text Initialize last wrote into nameText.
        /// </summary>
        public string AreaName
        {
            get { return nameText.text; }
        }

        public void Initialize(DistrictDataTag districtDataTag)
        {
            nameText.text = districtDataTag.GetNameText();

            ButtonAssignment.Assign(button,
            () => { MonoBehaviourSingleton<CameraManager>.instance.ViewportCamera.CenterOnGeometry(districtDataTag.Polygon.points); });
        }
    }
}
