/*
 * Label row for one squad holding its vehicle icon, texts and member area. Start wires the row's
 * own button and the unassign-vehicle button and shows the squad's vehicle icon. ChangeVehicleIcon
 * and SetWarningMessage update the icon and the warning text later.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class SquadLabel : Label
    {
        /// <summary>
        /// Must be assigned before Start runs, since Start reads its VehicleIcon.
        /// </summary>
        public Squad squad;
        public Image vehicleHolder;
        public Text squadNo;
        public Text maxNumberOfMembers;
        public Text memberCount;
        public Text warningText;
        public Button unassignVehicleButton;
        public Transform teamMembersTransform;

        protected override void Start()
        {
            base.Start();
            ButtonAssignment.Assign(GetComponent<Button>(), Assign);
            ButtonAssignment.Assign(unassignVehicleButton, UnassignVehicle);
            vehicleHolder.sprite = squad.VehicleIcon;
        }

        private void Assign()
        {
           
        }

        protected override void ButtonAction()
        {

        }

        public void ChangeVehicleIcon(Sprite icon)
        {
            vehicleHolder.sprite = icon;
        }

        public void SetWarningMessage(string message)
        {
            warningText.text = message;
        }

        public void UnassignVehicle()
        {
        }
    }
}
