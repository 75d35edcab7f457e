/*
 * Click kinds, with NONE as the default zero value.
 */
namespace com.drarezo.operator112.utils {
	public enum ClickType {
		NONE,
		NORMAL,
		SHOW,
		HIDE,
		BUY
	}
}
