/*
 * Shows a unit's vehicle sprite on an icon and tints the icon's background by the unit's service
 * type. The four setters take different sources: a squad, a predefined squad, a vehicle instance
 * or a vehicle type. Each copies its icon sprite and passes its type to SetBackground, which picks
 * a color from the shared UnitColors asset.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.squads;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class VehicleIcon : MonoBehaviour
    {
        public Image Icon;
        public Image Background;
        public Color color;

        public UnitColors unitColors;

        public void SetSquad(Squad squad)
        {
            Icon.sprite = squad.VehicleIcon;
            SetBackground(squad.Type);
        }

        public void SetPredefinedSquad(PredefinedSquad element)
        {
            // Here the sprite comes from the static lookup on VehicleType, using the element's
            // vehicleType, rather than from the element itself.
            Icon.sprite = VehicleType.GetVehicleIcon(element.vehicleType);
            SetBackground(element.type);
        }

        public void SetVehicle(VehicleInstance vehicle)
        {
            Icon.sprite = vehicle.VehicleIcon;
            SetBackground(vehicle.Type);
        }

        public void SetVehicle(VehicleType vehicle)
        {
            Icon.sprite = vehicle.VehicleIcon;
            SetBackground(vehicle.Type);
        }

        private void SetBackground(ManagementObject.ObjectType type)
        {
            // A type outside these four cases leaves color unchanged, so the background keeps the
            // last color set or the inspector value.
            switch (type)
            {
                case ManagementObject.ObjectType.POLICE:
                    color = unitColors.policeColor;
                    break;
                case ManagementObject.ObjectType.FIRE:
                    color = unitColors.fireColor;
                    break;
                case ManagementObject.ObjectType.MEDICAL:
                    color = unitColors.medicalColor;
                    break;
                case ManagementObject.ObjectType.ARMY:
                    color = unitColors.armyColor;
                    break;
            }

            Background.color = color;
        }
    }
}
