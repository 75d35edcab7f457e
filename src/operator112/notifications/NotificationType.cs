/*
 * Notification kinds: INFO (the default zero value), SUCCESS or FAILURE.
 */
namespace com.drarezo.operator112.notifications {
	public enum NotificationType {
		INFO,
		SUCCESS,
		FAILURE
	}
}
