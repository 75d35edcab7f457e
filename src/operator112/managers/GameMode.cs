/*
 * Game mode: UNSET by default, otherwise MANAGEMENT or DUTY.
 */
namespace com.drarezo.operator112.managers {
	public enum GameMode {
		UNSET,
		MANAGEMENT,
		DUTY
	}
}
