/*
 * Runs one city button in the campaign play menu. Init finds the parent campaign panel and the
 * districts view, loads this city's district data from StreamingAssets, and connects the click.
 * Init must run before any pointer event, because the handlers use the parent panel it finds.
 * Hovering previews the city through ChooseArea, and leaving returns the panel to EarthIdle. A
 * click shows the city's districts and records the city file name on both the play menu and the
 * districts view.
 */
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class CampaignButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private string cityName;
        [SerializeField]
        private string cityFileName;

        private PlayMenuPanelCampaign parentPanel;
        private DistrictsData districtsData;

        private DistrictsViewPanel districtsViewPanel;

        public void Init()
        {
            parentPanel = GetComponentInParent<PlayMenuPanelCampaign>();
            // The districts view is searched for among the play menu's children, not this
            // button's.
            districtsViewPanel = parentPanel.playMenu.GetComponentInChildren<DistrictsViewPanel>();
            string filePath = string.Format("{0}/BuiltinMaps/DistrictsData/{1}.json", Application.streamingAssetsPath, cityFileName);
            // The path is StreamingAssets/BuiltinMaps/DistrictsData/<cityFileName>.json.
            // ReadAllText throws if that file is missing, which stops Init before the click is
            // connected.
            var fileContent = File.ReadAllText(filePath);
            districtsData = Serializer.ParseJsonFast<DistrictsData>(fileContent);
            Button b = GetComponent<Button>();
            ButtonAssignment.Assign(b, ShowDistricts);
        }

        public void ChooseThisCity()
        {
            parentPanel.ChooseArea(districtsData);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            ChooseThisCity();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            parentPanel.EarthIdle();
        }

        private void ShowDistricts()
        {
            ChooseThisCity();
            // Selects the city first so the area shown matches the districts being opened.
            parentPanel.ShowDistricts(districtsData);
            parentPanel.playMenu.cityFileName = cityFileName;
            districtsViewPanel.cityFileName = cityFileName;
        }
    }
}
