/*
 * Builds one shop entry from a FacilityLabelTemplate, filling in its localized name and tooltip,
 * its sprites and a price line for either a facility object or a point-of-interest type. The
 * entry's button asks LevelDataHelper.Buy for the template. On success it closes the info panel
 * and starts placement in FacilitiesManager; on failure it flashes the price text red. Initialize
 * also subscribes OnMoneyChange to LevelDataHelper.MoneyUpdated, so the label greys out whenever
 * money drops below the stored price; OnDestroy removes that subscription. Hover handlers show the
 * hover image, and OnDisable resets the hover and flash state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.facilities;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu;
using com.drarezo.worldmaker.data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.gamelogic.facilities.UI {
    public class FacilityLabel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        #region Fields

        [SerializeField] private Image image;
        [SerializeField] private Image imageBackground;
        [SerializeField] private TextMeshProUGUI labelName;
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI priceText;
        [SerializeField] private Image onHoverImage;
        [SerializeField] private SwapGradientOnHover swapGradientOnHover;
        [SerializeField] private Material disableMaterial;
        [SerializeField] private Material defaultMaterial;
        [SerializeField] private TooltipTrigger tooltipTrigger;

        /// <summary>
        /// Set by Initialize from the economy config and compared with money in OnMoneyChange; the
        /// buy click itself goes through LevelDataHelper.Buy with the template rather than this
        /// field.
        /// </summary>
        private int price;
        /// <summary>
        /// Non-null while a red flash runs, so that BuyClickNoMony can skip starting a second one.
        /// </summary>
        private Coroutine changeColorTextCorutine;

        #endregion

        #region Public methods

        /// <summary>
        /// Expects the serialized references to be assigned. It must run before the label is used,
        /// because price stays 0 and the money subscription does not exist until it completes.
        /// </summary>
        public void Initialize(FacilityLabelTemplate facilityLabelTemplate) {
            labelName.text = LocalizationEditor.LEManager.Get("text.names." + facilityLabelTemplate.leManagerKey);
            tooltipTrigger.tooltip = new TooltipText(LocalizationEditor.LEManager.Get("text.descriptions." + facilityLabelTemplate.leManagerKey),
                                                     "#FFFFFF", 12, TextAlignmentOptions.Left);
            image.sprite = facilityLabelTemplate.icon;
            imageBackground.sprite = facilityLabelTemplate.iconBackground;
            onHoverImage.sprite = facilityLabelTemplate.onHoverIcon;

            // FACILITY_OBJ entries are placed by object type, and every other poiType is placed as
            // a point of interest; each branch wires its own buy action and price.
            if (facilityLabelTemplate.poiType == PoiType.FACILITY_OBJ) {
                ButtonAssignment.Assign(button, () => {
                        if (LevelDataHelper.Buy(facilityLabelTemplate)) {
                            MonoBehaviourSingleton<ManagementController>.instance.ToggleInfoPanel(null, InfoType.NONE);
                            MonoBehaviourSingleton<GameManager>.instance.FacilitiesManager
                                    .StartPlacingFacilitiesObj(facilityLabelTemplate.facilitiesObjectType);
                        } else {
                            BuyClickNoMony();
                        }
                    }, ClickType.NORMAL, null);

                // An object type without a case here throws, which leaves Initialize before the
                // money subscription below is made.
                switch (facilityLabelTemplate.facilitiesObjectType) {
                    case FacilitiesManager.FacilitiesObjectType.SPEED_CAMERA:
                        price = Config.instance.devConfig.game.economy.facilityEconomy.speedCameraPrice;
                        priceText.text = string.Format("{0} {1}", LocalizationEditor.LEManager.Get("text.descriptions.BUYSpecial"),
                                                        CurrencyCharacters.GetFormattedAmount(price));
                        break;
                    case FacilitiesManager.FacilitiesObjectType.CCTV:
                        price = Config.instance.devConfig.game.economy.facilityEconomy.cctvPrice;
                        priceText.text = string.Format("{0} {1}", LocalizationEditor.LEManager.Get("text.descriptions.BUYSpecial"),
                                                        CurrencyCharacters.GetFormattedAmount(price));
                        break;
                    case FacilitiesManager.FacilitiesObjectType.DRONE:
                        price = Config.instance.devConfig.game.economy.facilityEconomy.dronePrice;
                        priceText.text = string.Format("{0} {1}", LocalizationEditor.LEManager.Get("text.descriptions.BUYSpecial"),
                                                        CurrencyCharacters.GetFormattedAmount(price));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            } else {
                ButtonAssignment.Assign(button, () => {
                        if (LevelDataHelper.Buy(facilityLabelTemplate)) {
                            MonoBehaviourSingleton<ManagementController>.instance.ToggleInfoPanel(null, InfoType.NONE);
                            MonoBehaviourSingleton<GameManager>.instance.FacilitiesManager.StartPlacingPoi(facilityLabelTemplate.poiType);
                        } else {
                            BuyClickNoMony();
                        }
                    }, ClickType.NORMAL, null);

                // Only these four POI types have prices here; any other poiType throws.
                switch (facilityLabelTemplate.poiType) {
                    case PoiType.FIRE_STATION:
                        price = Config.instance.devConfig.game.economy.facilityEconomy.poiFirePrice;
                        priceText.text = string.Format("{0} {1}",LocalizationEditor.LEManager.Get("text.descriptions.BUYSpecial"), CurrencyCharacters.GetFormattedAmount(price));
                        break;
                    case PoiType.HOSPITAL:
                        price = Config.instance.devConfig.game.economy.facilityEconomy.poiMedPrice;
                        priceText.text = string.Format("{0} {1}", LocalizationEditor.LEManager.Get("text.descriptions.BUYSpecial"), CurrencyCharacters.GetFormattedAmount(price));
                        break;
                    case PoiType.POLICE_STATION:
                        price = Config.instance.devConfig.game.economy.facilityEconomy.poiPolPrice;
                        priceText.text = string.Format("{0} {1}", LocalizationEditor.LEManager.Get("text.descriptions.BUYSpecial"), CurrencyCharacters.GetFormattedAmount(price));
                        break;
                    case PoiType.PORT:
                        price = Config.instance.devConfig.game.economy.facilityEconomy.poiPortPrice;
                        priceText.text = string.Format("{0} {1}", LocalizationEditor.LEManager.Get("text.descriptions.BUYSpecial"), CurrencyCharacters.GetFormattedAmount(price));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Subscribing and then applying the current money at once makes the label show the
            // right enabled or disabled look without waiting for the next money change.
            LevelDataHelper.MoneyUpdated += OnMoneyChange;
            OnMoneyChange(LevelDataHelper.GetLevelData().Money);
        }

        #endregion

        #region Private methods

        private void BuyClickNoMony() {
            // Clicks that arrive while a flash is still running are ignored, so the animation
            // never restarts halfway through.
            if (changeColorTextCorutine == null) {
                changeColorTextCorutine = StartCoroutine(ChangeColorText());
            }
        }

        /// <summary>
        /// Runs two 0.4 s phases, black to red and then red back to black, and updates every 0.05
        /// s. For example, 0.2 s into the first phase the lerp factor is 0.5, which gives a colour
        /// halfway to red. The loops stop before the factor reaches 1, so the assignments after
        /// each loop snap to the exact end colour.
        /// </summary>
        private IEnumerator ChangeColorText() {
            var timeStart = Time.time;
            var timeChangeColor = 0.4f;
            while (Time.time - timeStart < timeChangeColor) {
                priceText.color = Color.Lerp(Color.black, Color.red, (Time.time - timeStart) / timeChangeColor);
                yield return new WaitForSeconds(0.05f);
            }

            priceText.color = Color.red;

            timeStart = Time.time;
            while (Time.time - timeStart < timeChangeColor) {
                priceText.color = Color.Lerp(Color.red, Color.black, (Time.time - timeStart) / timeChangeColor);
                yield return new WaitForSeconds(0.05f);
            }

            priceText.color = Color.black;

            // Clearing the handle at the end lets the next failed purchase start a new flash.
            changeColorTextCorutine = null;
        }

        private void OnDestroy() {
            LevelDataHelper.MoneyUpdated -= OnMoneyChange;
        }

        /// <summary>
        /// Deactivating the GameObject stops running coroutines, so this puts the colour back to
        /// black and clears the handle; otherwise the guard in BuyClickNoMony would block every
        /// later flash.
        /// </summary>
        private void OnDisable() {
            onHoverImage.gameObject.SetActive(false);
            priceText.color = Color.black;
            changeColorTextCorutine = null;
        }

        #endregion

        #region IPointerEnterHandler, IPointerExitHandler methods

        public void OnPointerEnter(PointerEventData eventData) {
            onHoverImage.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData) {
            onHoverImage.gameObject.SetActive(false);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Only the look changes here: the button stays wired, and whether a click buys is still
        /// decided by LevelDataHelper.Buy. With a price of 500, money of 499 gives the disabled
        /// material and turns off the hover gradient, while 500 restores both.
        /// </summary>
        private void OnMoneyChange(int moneyAmount) {
            if (moneyAmount < price) {
                swapGradientOnHover.enabled = false;
                button.image.material = disableMaterial;
            } else {
                swapGradientOnHover.enabled = true;
                button.image.material = defaultMaterial;
            }
        }

        #endregion
    }
}
