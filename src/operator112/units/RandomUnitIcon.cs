/*
 * On start, picks a random vehicle whose type matches Type while skipping four listed ids, then
 * shows its icon and records its Id in Name.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.utilities.extensions;
using UnityEngine;
using UnityEngine.UI;
namespace com.drarezo.operator112.units
{
    [RequireComponent(typeof(Image))]
    public class RandomUnitIcon : MonoBehaviour
    {
        public gamelogic.ManagementObject.ObjectType Type;

        public string Name;

        private void Start()
        {
            Image component = GetComponent<Image>();
            List<gamelogic.VehicleType> allVehicles = Singleton<GameContent>.instance.GetAllVehicles();
            int num = 20;
            gamelogic.VehicleType vehicleType;
            while(true)
            {
                vehicleType = allVehicles.RandomElement();
                // With num starting at 20, 21 picks are checked. If all 21 fail, a 22nd pick is
                // made and used unchecked after a warning, so its type may not match Type.
                if(num-- < 0)
                {
                    UnityEngine.Debug.LogWarningFormat("Failed to find suitable vehicle {0}", Type);
                    break;
                }
                if(vehicleType.Id != "ve_prisont" && vehicleType.Id != "ve_fireplane" && vehicleType.Id != "ve_searchheli" && vehicleType.Id != "ve_policevan" && vehicleType.Type == Type)
                {
                    break;
                }
            }
            component.sprite = vehicleType.VehicleIcon;
            Name = vehicleType.Id;
        }
    }
}
