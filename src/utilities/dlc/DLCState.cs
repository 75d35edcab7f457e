/*
 * DLC state; COMMING_SOON is the default zero value.
 */
namespace com.drarezo.utilities.dlc {
	public enum DLCState {
		COMMING_SOON,
		NOT_INSTALLED,
		ACTIVE
	}
}
