/*
 * Drives the management screen from static ManagementController events. Shop events show one
 * right-side shop panel, info events show one left-side info panel, and UI events fade the whole
 * canvas group in or out. Each side keeps at most one panel open by hiding all of its panels
 * before activating the chosen one, and its close button is visible only while a panel is open.
 * Subscriptions made in Awake are removed in OnDestroy, and the districts panel is initialised and
 * destroyed alongside them.
 */
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using com.drarezo.worldmaker;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class ManagementUI : MonoBehaviourSingleton<ManagementUI>
    {
        /// <summary>
        /// Holds the info type from the most recent ToggleInfo call. ToggleInfo reads the old value
        /// before overwriting it.
        /// </summary>
        public InfoType CurrentInfo { get; private set; }

        [Header("Elements")]
        public Canvas managementCanvas;
        public CanvasGroup managementGroup;

        public GameObject vehicleShopPanel;
        public GameObject teamMemberShopPanel;
        public GameObject gearShopPanel;
        public GameObject customGearShopPanel;
        public GameObject predefinedSquadsPanel;

        public Animator ManagmentUIAnimator;

        [Header("Info panels")]
        public GameObject squadsPanel;
        public GameObject objectivesPanel;
        public GameObject mailPanel;
        public GameObject weatherPanel;
        public GameObject incidentStatsPanel;
        public GameObject generalStatsPanel;
        public GameObject districtsPanel;
        public GameObject facilityPanel;

        /// <summary>
        /// Not serialized, so it is never set in the inspector. Awake fetches it from the
        /// districtsPanel GameObject.
        /// </summary>
        [NonSerialized]
        public DistrictsPanel DistrictsPanel;

        [Header("Other")]
        public CityTileMap map;
        private ManagementViewportCamera mapCamera;

        public TextMeshProUGUI careerPointsText;

        public DateTimePanel dateTimePanel;

        public Button closeLeftPanelBtn;
        public Button closeRightPanelBtn;

        protected override void Awake()
        {
            base.Awake();
            // These are static events, so each subscription made here needs the matching
            // unsubscribe in OnDestroy. Otherwise a destroyed instance would stay referenced and
            // still receive calls.
            ManagementController.ShopToggled += ToggleShop;
            ManagementController.InfoToggled += ToggleInfo;
            ManagementController.UIToggled += ToggleManagementUI;
            ButtonAssignment.Assign(closeLeftPanelBtn, SetInfoTypeToNone);
            ButtonAssignment.Assign(closeRightPanelBtn, HideAllShops);
            ProgressData.UnlockedFeatures += LockByFeatures;
            // Called once directly so that the current progress is applied at startup, without
            // waiting for the event to fire.
            LockByFeatures(LevelDataHelper.GetProgressData());
            this.DistrictsPanel = this.districtsPanel.GetComponent<DistrictsPanel>();
            DistrictsPanel.Init();
        }

        private void Start()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Pairs with the Init call in Awake.
            this.DistrictsPanel.DestroyPanel();
            // Only the right close button has its listeners cleared here.
            this.closeRightPanelBtn.onClick.RemoveAllListeners();
            ManagementController.ShopToggled -= ToggleShop;
            ManagementController.InfoToggled -= ToggleInfo;
            ManagementController.UIToggled -= ToggleManagementUI;
            ProgressData.UnlockedFeatures -= LockByFeatures;
        }

        public void SetCamera(Camera cam)
        {
            Canvas canvas = managementCanvas;
            // A non-null camera makes the canvas render through that camera. Null switches to
            // overlay mode, which draws on top of the screen without any camera.
            if (cam != null)
            {
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = cam;
            }
            else
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            }
        }

        /// <summary>
        /// Fade callback used only when hiding. It refreshes the controller's blocking object after
        /// the canvas has fully faded out.
        /// </summary>
        void OnEndFade()
        {
            MonoBehaviourSingleton<ManagementController>.instance.RefreshBlockingameObject();

        }

        private void ToggleManagementUI(bool active)
        {
            // Showing refreshes the blocking object at once and plays the show animation. Hiding
            // defers the refresh to OnEndFade at the end of the fade. The target alpha is 1 for
            // showing and 0 for hiding.
            if (active)
            {
                MonoBehaviourSingleton<ManagementController>.instance.RefreshBlockingameObject();
                StartCoroutine(FadeCanvasGroup.Fade(managementGroup, (active) ? 1 : 0, 10));
                ManagmentUIAnimator.Play("Management_show");
            }
            else
                StartCoroutine(FadeCanvasGroup.Fade(managementGroup, (active) ? 1 : 0, 10, OnEndFade)); 
            

            // Input is switched on or off immediately rather than after the fade, so a canvas that
            // is hiding stops taking clicks while it is still fading out.
            managementGroup.blocksRaycasts = active;
            managementGroup.interactable = active;
        }

        private void SpawnMapCamera(CityTileMap cityTileMap)
        {
        }

        private MapCamera MapCameraFollow()
        {
            return mapCamera;
        }

        public void SetDateTimePanel(int dutyNumber)
        {
            // Passes the duty number straight to the date/time panel.
            dateTimePanel.OnManagementStarted(dutyNumber);
        }

        private void DestroyMapCamera()
        {
            if (mapCamera != null)
            {
                Destroy(mapCamera.gameObject);
            }
        }

        /// <summary>
        /// Maps each ShopType to its panel. Any value not listed falls into the NONE branch and
        /// hides every shop.
        /// </summary>
        private void ToggleShop(ShopType shopType)
        {
            switch (shopType)
            {
                case ShopType.VEHICLES:
                    ShowShop(vehicleShopPanel);
                    break;
                case ShopType.TEAMMEMBERS:
                    ShowShop(teamMemberShopPanel);
                    break;
                case ShopType.GEARS:
                    ShowShop(gearShopPanel);
                    break;
                case ShopType.GEAR_EDITOR:
                    ShowShop(customGearShopPanel);
                    break;
                case ShopType.PREDEFINED_SQUADS:
                    ShowShop(predefinedSquadsPanel);
                    break;
                default:
                case ShopType.NONE:
                    HideAllShops();
                    break;
            }
        }

        private void ShowShop(GameObject shopObject)
        {
            // Hiding first keeps at most one shop open. The close button is enabled afterwards
            // because HideAllShops turns it off.
            HideAllShops();
            closeRightPanelBtn.gameObject.SetActive(true);
            shopObject.SetActive(true);
        }

        public void HideAllShops()
        {
            vehicleShopPanel.SetActive(false);
            teamMemberShopPanel.SetActive(false);
            gearShopPanel.SetActive(false);
            customGearShopPanel.SetActive(false);
            predefinedSquadsPanel.SetActive(false);
            // The right close button is hidden together with the shops, so it only shows while a
            // shop is open.
            closeRightPanelBtn.gameObject.SetActive(false);
        }

        private void ToggleInfo(InfoType infoType)
        {
            // Despite its name, this is true when the info type being replaced was neither
            // DISTRICTS nor INCIDENTS_STATS. For example, going from MAIL to DISTRICTS hides the
            // shops, while going from DISTRICTS to MAIL leaves them open.
            var newInfoWasDistrictsOrStats = !(CurrentInfo == InfoType.DISTRICTS || CurrentInfo == InfoType.INCIDENTS_STATS);
            // Updated before the switch so that CurrentInfo already reflects the new type while
            // the panels change.
            this.CurrentInfo = infoType;
            switch (infoType)
            {
                case InfoType.OBJECTIVES:
                    ShowInfoPanel(objectivesPanel);
                    break;
                case InfoType.MAIL:
                    ShowInfoPanel(mailPanel);
                    break;
                case InfoType.WEATHER:
                    ShowInfoPanel(weatherPanel);
                    break;
                case InfoType.SQUADS:
                    ShowInfoPanel(squadsPanel);
                    break;
                case InfoType.GENERAL_STATS:
                    ShowInfoPanel(generalStatsPanel);
                    break;
                case InfoType.INCIDENTS_STATS:
                    ShowInfoPanel(incidentStatsPanel);
                    break;
                case InfoType.DISTRICTS:
                    ShowInfoPanel(districtsPanel);
                    break;
                case InfoType.FACILITIES:
                    ShowInfoPanel(facilityPanel);
                    break;
                // Unknown values fall through to NONE, which closes every info panel.
                default:
                case InfoType.NONE:
                    HideAllInfoPanels();
                    break;
            }

            if (newInfoWasDistrictsOrStats)
            {
                HideAllShops();
            }
        }

        private void SetInfoTypeToNone()
        {
            // The left close button goes through the controller with NONE rather than hiding the
            // panels here directly.
            MonoBehaviourSingleton<ManagementController>.instance.ToggleInfoPanel(null, InfoType.NONE);
        }

        private void ShowInfoPanel(GameObject infoPanel)
        {
            // Hiding all panels first keeps exactly one info panel visible. The close button is
            // re-enabled after HideAllInfoPanels turns it off.
            HideAllInfoPanels();
            infoPanel.SetActive(true);
            closeLeftPanelBtn.gameObject.SetActive(true);
        }

        private void HideAllInfoPanels()
        {
            squadsPanel.SetActive(false);
            objectivesPanel.SetActive(false);
            mailPanel.SetActive(false);
            weatherPanel.SetActive(false);
            incidentStatsPanel.SetActive(false);
            generalStatsPanel.SetActive(false);
            districtsPanel.SetActive(false);
            facilityPanel.SetActive(false);
            // The left close button is hidden along with the panels, so it appears only while an
            // info panel is open.
            closeLeftPanelBtn.gameObject.SetActive(false);
        }

        private void LockByFeatures(ProgressData progressData)
        {
        }
    }
}
