/*
 * A Policeman variant that differs only in occupation name and hat; skills, tables, gear and the
 * accuracy roll come from Policeman.
 */
using System;
using com.drarezo.operator112.gamelogic.people;

namespace com.drarezo.operator112.gamelogic.teammembers
{
    [Serializable]
    public class PoliceSergeant : Policeman
    {
        public override string OccupationName
        {
            get { return "POLICE SERGEANT"; }
        }

        public override void InitNew(PersonDetails.Builder personDetailsBuilder)
        {
            personDetailsBuilder.SetHatIfNull(HatType.POLICE_SERGEANT);
            base.InitNew(personDetailsBuilder);
        }
    }
}
