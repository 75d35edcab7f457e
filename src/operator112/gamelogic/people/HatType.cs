/*
 * Hat kinds for people, with NONE as the default zero value.
 */
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic.people {
	public enum HatType
	{
		NONE,
		MEDIC,
		POLICE,
		POLICE_SERGEANT,
		FIRE,
		HEAVY_FIRE,
		FIRE_SERGEANT,
		ARMY,
		MEDIC_DOCTOR,
		CIVIL,
		DISPATCHER,
		SWAT,
		RIOT,
		BOMB,
		RADIOACTIVE,
		PANDEMIC
	}
}
