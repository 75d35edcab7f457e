/*
 * Two usages: PARAMETERS, the default zero value, and DIRECTORY.
 */
namespace com.drarezo.operator112.webservices {
	public enum WebServiceManagerSpecUsage {
		PARAMETERS,
		DIRECTORY
	}
}
