/*
 * Displays a vehicle in management lists: icon, localized type name, top speed, transport seats
 * and one active seat marker per team member seat; clicking asks the ManagementController to
 * assign it.
 */
using UnityEngine;
using UnityEngine.UI;

using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;

namespace com.drarezo.operator112.UI.management {
    public class VehicleLabel : ClickableListElement<VehicleInstance> {

        public Image vehicleIcon;
        public Text vehicleType;
        public Text speed;
        public Text transportPlaces;
        public GameObject[] memberSeats;

        protected override void Start() {
            base.Start();
        }

        /// <summary>
        /// Ignores the argument and redraws from Element.
        /// </summary>
        protected override void UpdateElementData(VehicleInstance vehicle) {
            UpdateContents();
        }



        protected override void ButtonAction()
        {
            MonoBehaviourSingleton<ManagementController>.instance.Assign(Element, false);
        }

        public virtual void UpdateContents() {
            vehicleIcon.sprite   = Element.VehicleIcon;
            vehicleType.text     = LocalizationEditor.LEManager.Get( $"management.vehicle.name.{Element.ofTypeId}");
            speed.text           = Element.VehicleType.MaxSpeed.ToString() + " KM/H";
            transportPlaces.text = Element.VehicleType.TransportSeats.ToString();
            foreach (GameObject memberSeat in memberSeats) {
                memberSeat.SetActive(false);
            }
            // Every marker is turned off, then the first TeammembersSeats are turned back on; with
            // 6 markers and 4 seats, indices 0 to 3 are on. More seats than markers throws
            // IndexOutOfRangeException.
            for (int i = 0; i < Element.VehicleType.TeammembersSeats; i++) {
                memberSeats[i].SetActive(true);
            }
        }
    }
}
