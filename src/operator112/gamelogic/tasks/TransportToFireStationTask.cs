/*
 * Fire-squad transport to a fire station that refills water on arrival and goes back to the scene
 * only while its onsite part still requires fire work. Each frame of ActionOnArrival adds
 * waterRefillAmount times the game time delta until the tank reaches the vehicle type's capacity;
 * for example a rate of 10 and a delta of 0.5 add 5 per frame. A null scene means no return.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class TransportToFireStationTask : TransportToPOITask
    {
        private float waterRefillAmount;
        
        public TransportToFireStationTask(Unit unit, Scene scene, bool outsideCity = false)
			: base(unit, scene, worldmaker.data.PoiType.FIRE_STATION, outsideCity)
        {
            waterRefillAmount = Singleton<Config>.instance.devConfig.fireParameters.waterRefillAmount;
        }

        protected sealed override IEnumerator ActionOnArrival()
        {
            var firesquad = unit.Squad;
            VehicleType vehicleType = Singleton<GameContent>.instance.GetVehicleTypeById(unit.Squad.vehicle.ofTypeId);
            while (firesquad.WaterAmount < vehicleType.WaterCapacity)
            {
                firesquad.AddWater(waterRefillAmount * TimeController.GameTimeDelta);
                yield return null;
            }
        }

        protected sealed override bool DecideReturnWhenInBase()
        {
            if (scene == null)
                return false;

            bool requiresFire = OnsiteLogic.RequiresFire(scene.Onsite);
            return requiresFire;
        }
    }
}
