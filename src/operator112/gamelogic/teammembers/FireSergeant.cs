/*
 * Makes a Fireman who gets the fire sergeant hat when none is set, and otherwise behaves exactly
 * like a fireman.
 */
using com.drarezo.operator112.gamelogic.people;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.teammembers
{
	public class FireSergeant : Fireman
	{
		public FireSergeant()
		{
		}
		public override string OccupationName { get { return "FIRE SERGEANT"; } }

		public override void InitNew(PersonDetails.Builder personDetailsBuilder)
		{
			personDetailsBuilder.SetHatIfNull(HatType.FIRE_SERGEANT);
			base.InitNew(personDetailsBuilder);
		}
	}
}
