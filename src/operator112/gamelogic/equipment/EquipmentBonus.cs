/*
 * Kinds of bonus an equipment item can carry; NONE is the default zero value.
 */
namespace com.drarezo.operator112.gamelogic.equipment {
	public enum EquipmentBonus {
		NONE,
		CRIMINAL,
		HANDCUFFS,
		STUN,
		INJURED,
		INJURED_HEAVY,
		BOMB,
		FIRE,
		TECH,
		SEARCH,
		ARMOR,
		ARMOR_LIGHT,
		ARMOR_BOMB,
		ARMOR_FIRE,
		ARMOR_CHEM,
		DYING,
		RELOAD_RATE,
		ARMOR_SICKNESS
	}
}
