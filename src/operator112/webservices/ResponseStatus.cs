/*
 * Response outcome: OK (the default zero value), NOT_FOUND or ERROR.
 */
namespace com.drarezo.operator112.webservices {
	public enum ResponseStatus {
		OK,
		NOT_FOUND,
		ERROR
	}
}
