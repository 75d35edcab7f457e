/*
 * Shop variant of the vehicle label that adds the formatted price and sends clicks to the
 * controller's Buy instead of Assign.
 */
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.utils;


namespace com.drarezo.operator112.UI.management {
    public class VehicleShopLabel : VehicleLabel {

        public Text vehiclePrice;

        protected override void Start() {
            base.Start();
            // Reassigns the inherited button with the BUY click type after the base setup.
            ButtonAssignment.Assign(button, ButtonAction, ClickType.BUY);
        }

        protected override void ButtonAction() {
             // open BUY window
            MonoBehaviourSingleton<ManagementController>.instance.Buy(Element);
        }

        public override void UpdateContents() {
            base.UpdateContents();
            vehiclePrice.text = CurrencyCharacters.GetFormattedAmount(Element.VehicleType.Price);
        }
    }
}
