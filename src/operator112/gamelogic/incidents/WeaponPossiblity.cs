/*
 * Three weapon states, from NO_WEAPON (the default zero value) up to ARMED.
 */
namespace com.drarezo.operator112.gamelogic.incidents
{
	public enum WeaponPossiblity
	{
		NO_WEAPON,
		POSSIBLE,
		ARMED
	}
}
