/*
 * Transport to a hospital: on arrival the squad drops off what it carries, and it returns to the
 * scene only if the scene's onsite part still requires medical work; a null scene means no return.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.units;

namespace com.drarezo.operator112.gamelogic.tasks
{
    public class TransportToHospitalTask : TransportToPOITask
    {
        public TransportToHospitalTask(Unit unit, Scene scene)
			: base(unit, scene, worldmaker.data.PoiType.HOSPITAL)
        {
        }

        protected sealed override IEnumerator ActionOnArrival()
        {
            unit.Squad.DropOffTransported();
            yield return null;
        }

        protected sealed override bool DecideReturnWhenInBase()
        {
            if (scene == null)
                return false;

            bool requiresMedical = OnsiteLogic.RequiresMedical(scene.Onsite);
            return requiresMedical;
        }
    }
}
