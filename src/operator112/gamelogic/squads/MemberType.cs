/*
 * Kinds of squad member, with POLICEMAN as the default zero value.
 */
namespace com.drarezo.operator112.gamelogic.squads {
	public enum MemberType {
		POLICEMAN,
		FIREMAN,
		MEDIC,
		POLICE_SERGEANT,
		FIRE_SERGEANT,
		DOCTOR,
		DOG,
		ROBOT,
		ARMY
	}
}
