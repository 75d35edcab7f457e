/*
 * Sets up a demo unit. Its icon and background colour come from a vehicle type, and it can be sent
 * on a patrol within its district. SetDistrict and SetTaskExecuter must both be called before
 * EnqueuePatrol, because that method reads both fields to build the DemoPatrolTask.
 */
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.UI.ingame;
using System;
using UnityEngine;
namespace com.drarezo.operator112.units
{
    public class DemoUnit : MonoBehaviour
    {
        /// <summary>
        /// These range bounds go to DemoPatrolTask with the maximum first and the minimum second.
        /// </summary>
        public const float MIN_PATROL_RANGE = 0.6f;

        public const float MAX_PATROL_RANGE = 0.9f;

        public SpriteRenderer vehicleSprite;

        public SpriteRenderer backgroundSprite;

        public UnitColors unitColors;

        public worldmaker.data.District district;

        public TaskExecuter taskExecuter;

        public void SetVehicle(string vehicleTypeId)
        {
            gamelogic.VehicleType vehicleTypeById = Singleton<GameContent>.instance.GetVehicleTypeById(vehicleTypeId);
            vehicleSprite.sprite = vehicleTypeById.VehicleIcon;
            Color color;
            // The background colour follows the vehicle's management type. Any type other than
            // POLICE, MEDICAL, FIRE or ARMY throws, and the sprite has already been changed by
            // then.
            switch(vehicleTypeById.Type)
            {
            case gamelogic.ManagementObject.ObjectType.POLICE:
                color = unitColors.policeColor;
                break;
            case gamelogic.ManagementObject.ObjectType.MEDICAL:
                color = unitColors.medicalColor;
                break;
            case gamelogic.ManagementObject.ObjectType.FIRE:
                color = unitColors.fireColor;
                break;
            case gamelogic.ManagementObject.ObjectType.ARMY:
                color = unitColors.armyColor;
                break;
            default:
                throw new ArgumentOutOfRangeException();
            }
            backgroundSprite.color = color;
        }

        public void SetDistrict(worldmaker.data.District district)
        {
            this.district = district;
        }

        public void SetTaskExecuter(TaskExecuter taskExecuter)
        {
            this.taskExecuter = taskExecuter;
        }

        public void EnqueuePatrol()
        {
            taskExecuter.EnqueueTask(new DemoPatrolTask(taskExecuter, district, MAX_PATROL_RANGE, MIN_PATROL_RANGE));
        }
    }
}
