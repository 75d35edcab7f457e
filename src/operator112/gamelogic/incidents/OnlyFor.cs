/*
 * Either All, the default zero value, or one of three named services.
 */
namespace com.drarezo.operator112.gamelogic.incidents {
	public enum OnlyFor {
		All,
		POLICE,
		MEDIC,
		FIREFIGHTERS
	}
}
