/*
 * List row for one unit, showing its squad name, vehicle icon, a dot per member seat, a water bar
 * and a dot per transport seat. Each part appears only when the vehicle type has that capacity.
 * While bound, the row subscribes to the squad's water and seat events so the bar and dots redraw
 * when they change. RemoveUnit, called when the row is despawned, removes those handlers under the
 * same conditions, and clicking the row passes the bound unit to UnitClicked subscribers.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.units;
using com.drarezo.utilities;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.drarezo.utilities.math;
using System.Collections.Generic;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.UI.ingame
{
    public class UnitInfo : ClickableListElement<Unit>
    {

        /// <summary>
        /// Wraps the private delegate, so outside code can only add or remove handlers, while
        /// ButtonAction and IsUnitClickedAssigned read it directly.
        /// </summary>
        public event System.Action<Unit> UnitClicked
        {
            add
            {
                unitClicked += value;
            }

            remove
            {
                unitClicked -= value;
            }
        }

        [SerializeField]
        protected UnitInfoIcons unitInfoIcons;

        [SerializeField]
        protected VehicleIcon vehicleIcon;

        [SerializeField]
        protected TextMeshProUGUI squadName;

        [SerializeField]
        protected Image transportSeatsImage;

        [SerializeField]
        protected Image background;

        [SerializeField]
        protected GameObject seatDotPrefab;

        [SerializeField]
        protected GameObject water;

        [SerializeField]
        protected GameObject transportSeats;

        [SerializeField]
        protected GameObject transportSeatsBar;

        [SerializeField]
        protected GameObject memberSeats;

        [SerializeField]
        protected GameObject memberSeatsBar;

        [SerializeField]
        protected RectTransform waterBarTransform;

        [SerializeField]
        protected RectTransform waterBorderTransform;

        [SerializeField]
        protected RectTransform transportSeatsImageRectTransform;

        [SerializeField]
        protected common.TooltipTrigger tooltipTrigger;

        [SerializeField]
        protected Sprite vehicleBackground;

        [SerializeField]
        protected UnitColors unitColors;

        /// <summary>
        /// The unit bound last; every refresh method reads its squad, and RemoveUnit clears it.
        /// </summary>
        protected Unit selectedUnit;

        private System.Action<Unit> unitClicked;

        protected List<SeatDot> transportSeatDots = new List<SeatDot>();
        protected List<SeatDot> memberSeatDots = new List<SeatDot>();

        protected override void ButtonAction()
        {
            if (unitClicked != null)
            {
                // Passes null if no unit has been bound yet or RemoveUnit has cleared it.
                this.unitClicked(selectedUnit);
            }
        }
        public bool IsUnitClickedAssigned()
        {
            return unitClicked != null;
        }

        protected override void UpdateElementData(Unit element)
        {
            selectedUnit = element;

            Squad squad = element.Squad;

            // A squad with no vehicle type shows only its name, with no events subscribed.
            if (squad.VehicleType == null)
            {
                squadName.text = squad.Name;
                vehicleIcon.gameObject.SetActive(false);
                // Here SetupMemberSeats only clears old dots, since it returns early when there is
                // no vehicle type.
                SetupMemberSeats();
                water.SetActive(false);
                transportSeats.SetActive(false);
                return;
            }

            vehicleIcon.gameObject.SetActive(true);
            vehicleIcon.SetSquad(squad);
            squadName.text = squad.Name;

            SetupMemberSeats();
            // The dots must exist before SetMemberSeats fills them, so the setup call comes first.
            SetMemberSeats();

            if (squad.VehicleType.WaterCapacity > 0)
            {
                water.SetActive(true);
                // Subscribed only when capacity is above zero; RemoveUnit unsubscribes under the
                // same test, so the two must stay alike.
                squad.OnWaterAmountChanged += SetWaterAmount;
                
                // SetupWaterBar sizes the border that SetWaterAmount scales against, so it runs
                // first.
                SetupWaterBar();
                SetWaterAmount();
            }
            else
            {
                water.SetActive(false);
            }

            if (squad.VehicleType.TransportSeats > 0)
            {
                // Only medical, police and army squads get a sprite; any other type keeps whatever
                // sprite the image already had.
                if (element.Squad.Type == ManagementObject.ObjectType.MEDICAL)
                {
                    transportSeatsImage.sprite = unitInfoIcons.medicalTransport;
                    transportSeatsImageRectTransform.sizeDelta = new Vector2(16, 17);
                }
                else if (element.Squad.Type == ManagementObject.ObjectType.POLICE ||
                         element.Squad.Type == ManagementObject.ObjectType.ARMY
                )
                {
                    transportSeatsImage.sprite = unitInfoIcons.policeTransport;
                    transportSeatsImageRectTransform.sizeDelta = new Vector2(16, 15);
                }

                transportSeats.SetActive(true);
                // Paired like the water event: RemoveUnit removes this handler only while
                // TransportSeats is above zero.
                squad.OnTransportSeatChanged += SetTransportSeats;

                SetupTransportSeats();
                SetTransportSeats();
            }
            else
            {
                transportSeats.gameObject.SetActive(false);
            }
        }

        void SetupWaterBar()
        {
            float waterCapacity = selectedUnit.Squad.VehicleType.WaterCapacity;
            // The bar width comes from capacity through MathUtils.Remap, with a source range of 0
            // to 40 and a target range of 0 to 150.
            float desiredWaterSize = MathUtils.Remap(waterCapacity, 0f, 40f, 0f, 150f);
            // Bar and border start at the same width, and the border width then stands for full
            // capacity.
            waterBarTransform.sizeDelta = new Vector2(desiredWaterSize , waterBarTransform.sizeDelta.y);
            waterBorderTransform.sizeDelta = new Vector2(desiredWaterSize, waterBorderTransform.sizeDelta.y);
        }

        protected void SetWaterAmount()
        {
            if (selectedUnit != null)
            {
                float waterAmount = selectedUnit.Squad.WaterAmount;
                float waterCapacity = selectedUnit.Squad.VehicleType.WaterCapacity;
                // Zero capacity gives an empty bar instead of dividing by zero; e.g. 30 of 60
                // water on a border 150 wide gives a bar 75 wide.
                float sizePerc = waterCapacity > 0 ? waterAmount / waterCapacity : 0;

                waterBarTransform.sizeDelta = new Vector2(sizePerc * waterBorderTransform.sizeDelta.x, waterBarTransform.sizeDelta.y);
            }
        }

        void SetupTransportSeats()
        {
            if (transportSeatDots.Count > 0)
            {
                for (int i = transportSeatDots.Count - 1; i >= 0; i--)
                {
                    // Destroy removes the dots at the end of the frame, but the list is cleared at
                    // once, so new dots go into an empty list.
                    Destroy(transportSeatDots[i].gameObject);
                }

                transportSeatDots.Clear();
            }

            // One dot per transport seat, parented to the seats bar in creation order.
            for (int i = 0; i < selectedUnit.Squad.VehicleType.TransportSeats; i++)
            {
                SeatDot seatDot = Instantiate(seatDotPrefab, transportSeatsBar.transform).GetComponent<SeatDot>();

                transportSeatDots.Add(seatDot);
            }
        }

        protected void SetTransportSeats()
        {
            if (selectedUnit != null)
            {
                for (int i = 0; i < transportSeatDots.Count; i++)
                {
                    // The first TransportCount dots are filled, e.g. 4 seats with 1 passenger fill
                    // only the first dot.
                    if (i < selectedUnit.Squad.TransportCount)
                    {
                        transportSeatDots[i].ShowFill();
                    }
                    else
                    {
                        transportSeatDots[i].HideFill();
                    }
                }
            }
        }

        void SetupMemberSeats()
        {
            if (memberSeatDots.Count > 0)
            {
                for (int i = memberSeatDots.Count - 1; i >= 0; i--)
                {
                    Destroy(memberSeatDots[i].gameObject);
                }

                memberSeatDots.Clear();
            }

            // Old dots are cleared before this check, so a squad without a vehicle type ends up
            // with no member dots.
            if (selectedUnit.Squad.VehicleType == null)
            {
                return;
            }

            for (int i = 0; i < selectedUnit.Squad.VehicleType.TeammembersSeats; i++)
            {
                SeatDot seatDot = Instantiate(seatDotPrefab, memberSeatsBar.transform).GetComponent<SeatDot>();

                memberSeatDots.Add(seatDot);
            }
        }

        protected override void OnDespawnElementData() 
        {
            // The base handling runs first, then the squad handlers are removed.
            base.OnDespawnElementData();

            RemoveUnit();
        }

        public void RemoveUnit()
        {
            if (selectedUnit == null)
            {
                return;
            }

            // When the squad is null or has no vehicle, an error is logged and selectedUnit stays
            // set, because the return comes before it is cleared.
            if (selectedUnit.Squad == null)
            {
                Debug.LogErrorFormat("Invalid unit in RemoveUnit() - no squad");
                return;
            }

            if(selectedUnit.Squad.HasVehicle == false)
            {
                Debug.LogErrorFormat("Invalid unit in RemoveUnit() - no vehicle");
                return;
            }

            // Mirrors the subscriptions in UpdateElementData: each handler is removed only under
            // the condition that added it.
            if (selectedUnit.Squad.VehicleType.WaterCapacity > 0)
            {
                selectedUnit.Squad.OnWaterAmountChanged -= SetWaterAmount;
            }
            if (selectedUnit.Squad.VehicleType.TransportSeats > 0)
            {
                selectedUnit.Squad.OnTransportSeatChanged -= SetTransportSeats;
            }

            selectedUnit = null;
        }

        private void SetMemberSeats()
        {
            if (selectedUnit != null)
            {
                for (int i = 0; i < memberSeatDots.Count; i++)
                {
                    // Dots up to members.Count are filled; if there are more members than seats,
                    // every dot is filled.
                    if(i < selectedUnit.Squad.members.Count)
                    {
                        memberSeatDots[i].ShowFill();
                    }
                    else
                    {
                        memberSeatDots[i].HideFill();
                    }
                }
            }
        }
    }
}
