/*
 * A shop row that adds a recruit price and a buy button to the member label. Availability on click
 * is checked by CanBuyMember, and the money-based blocking of the button is refreshed on each
 * money change for as long as the label holds element data.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class TeamMemberShopLabel : TeamMemberLabel
    {
        public TextMeshProUGUI price;

        /// <summary>
        /// Paired with the removal in OnDespawnElementData, so a label tracks money only while it
        /// shows a member.
        /// </summary>
        protected override void OnSetupElementData()
        {
            LevelDataHelper.MoneyUpdated += MoneyOrElementChanged;
        }

        protected override void OnDespawnElementData()
        {
            LevelDataHelper.MoneyUpdated -= MoneyOrElementChanged;
        }

        protected override void Start()
        {
            base.Start();
            ButtonAssignment.Assign(button, ButtonAction, ClickType.BUY, CanBuyMember);
        }

        protected override void ButtonAction()
        {
            ManagementController.instance.Buy(member);
        }

        private bool CanBuyMember()
        {
            // Dispatchers can be bought even when the unit is full; every other member is refused
            // while it is full.
            if (member is Dispatcher == false
                && LevelDataHelper.UnitIsFull())
            {
                return false;
            }

            return Element == null || LevelDataHelper.CanBuy(Element);
        }

        protected override void UpdateElementData(PersonResource member)
        {
            base.UpdateElementData(member);
            price.text = LEManager.Get("text.descriptions.RECRUIT") + CurrencyCharacters.GetFormattedAmountWithSpace(member.Price);

            if (member is TeamMember)
            {
                (member as TeamMember).AssignDefaultGear();
            }
            // Set the blocking at once, because the money event fires only on later changes.
            MoneyOrElementChanged(GameManager.instance.levelData.Money);
        }

        private void MoneyOrElementChanged(int money)
        {
            if (Element != null)
            {
                // True when the element cannot be bought, which blocks the button under the money
                // reason.
                bool _canBuy = !LevelDataHelper.CanBuy(Element);
                buttonInteractableChange.SetBlocking(_canBuy, EButtonInteractableReson.ReasonMoney);
            }
        }
    }
}
