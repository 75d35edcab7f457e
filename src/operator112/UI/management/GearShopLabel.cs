/*
 * Extends GearLabel for the shop: the main button buys, and extra buttons edit, duplicate or hide
 * custom gear. Whether the buy button is clickable follows the player's money through
 * MoneyUpdated. The handler is added when an element is set up and removed when it is despawned.
 * The stock count logic of the base class is turned off. Gear flagged as hidden in the shop
 * deactivates its own label.
 */
using com.drarezo.operator112.gamelogic;
using static com.drarezo.operator112.gamelogic.ManagementObject;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using com.drarezo.operator112.gamelogic.equipment; 

namespace com.drarezo.operator112.UI.management
{
    public class GearShopLabel : GearLabel
    {
        public TextMeshProUGUI price;
        public GameObject unavailable;
        public Button editBtn;
        /// <summary>
        /// Data saved under the field name editBtn is loaded into this field.
        /// </summary>
        [FormerlySerializedAs("editBtn")]
        public Button duplicateBtn;
        public Button removeBtn;

        protected override void Start()
        {
            base.Start();

            // Replaces the base click with a BUY click that is checked against CanBuyGear.
            ButtonAssignment.Assign(button, ButtonAction, ClickType.BUY, CanBuyGear);
            ButtonAssignment.Assign(editBtn, EditBtnAction);
            ButtonAssignment.Assign(removeBtn, DeleteBtnAction);
            ButtonAssignment.Assign(duplicateBtn, DuplicateBtnAction);

            SetCustomGearButtonsState();
        }

        public override void CustomOnEnable()
        {
            base.CustomOnEnable();

            // Runs on every enable, so a label for hidden gear turns itself off again if it is
            // enabled.
            if (Element != null && Element.HiddenInShop)
            {
                gameObject.SetActive(false);
            }
        }

        private void SetCustomGearButtonsState()
        {
            // Gear of type NONE has no edit, duplicate or remove buttons. Every other type shows
            // all three.
            if (Element != null && Element.Type == ObjectType.NONE)
            {
                editBtn.gameObject.SetActive(false);
                duplicateBtn.gameObject.SetActive(false);
                removeBtn.gameObject.SetActive(false);
            }
            else
            {
                editBtn.gameObject.SetActive(true);
                duplicateBtn.gameObject.SetActive(true);
                removeBtn.gameObject.SetActive(true);
            }
        }


        public bool CanBuyGear()
        {
            return Element != null && LevelDataHelper.CanBuy(Element);
        }            

        protected override void OnSetupElementData()
        {
            LevelDataHelper.MoneyUpdated += MoneyOrElementChanged;
        }
        protected override void OnDespawnElementData()
        {
            LevelDataHelper.MoneyUpdated -= MoneyOrElementChanged;
        }

        protected override void ButtonAction()
        {
            ManagementController.instance.Buy(Element);
        }

        void DuplicateBtnAction()
        {
            // Passing true opens the editor to duplicate the gear instead of editing it in place.
            ManagementController.instance.OpenGearEditor(Element, true);
        }
        void EditBtnAction()
        {
            ManagementController.instance.OpenGearEditor(Element);
        }
        void DeleteBtnAction()
        {
            // Removing only hides the custom gear through ProgressData.
            LevelDataHelper.GetProgressData().HideCustomGear(Element);
        }

        protected override void UpdateElementData(GearType gear)
        {
            // The base call builds the name, icon and tooltip before the shop-specific fields are
            // set.
            base.UpdateElementData(gear);

            if (gear != null && gear.HiddenInShop)
            {
                gameObject.SetActive(false);
            }

            price.text = CurrencyCharacters.GetFormattedAmount(gear.Price);
            SetGearCount(LevelDataHelper.UnassignedGearCount(gear));
            // Calls the money handler with the current money so the buy button state is right
            // before any money change arrives.
            MoneyOrElementChanged(GameManager.instance.levelData.Money);
            SetCustomGearButtonsState();
            // The unavailable overlay mirrors the level's lockEquipment flag. SetActive is only
            // called when the state actually changes.
            if (LevelDataHelper.GetLevelData().lockEquipment != unavailable.activeSelf)
            {
                unavailable.SetActive(LevelDataHelper.GetLevelData().lockEquipment);
            }
        }

        void MoneyOrElementChanged(int data)
        {
            if(Element != null)
            {
                // Blocking is set under the money reason, so it sits alongside other blocking
                // reasons on the same button.
                bool isBlocking = !LevelDataHelper.CanBuy(Element);
                buttonInteractableChange.SetBlocking(isBlocking, EButtonInteractableReson.ReasonMoney);
            }
        }

        /// <summary>
        /// Shop labels ignore reserve count events.
        /// </summary>
        protected override void UpdateGearCount(GearType gearType, int count)
        {
            // Override, blank
        }

        /// <summary>
        /// Kept empty so the base version cannot disable the buy button when the reserve count is
        /// zero.
        /// </summary>
        public override void SetGearCount(int count)
        {
            // Override, blank
        }
    }
}
