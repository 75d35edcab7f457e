/*
 * Tile mode, either SIMPLE (the default zero value) or EXTENDED.
 */
namespace com.drarezo.worldmaker{
	public enum TileMode {
		SIMPLE,
		EXTENDED
	}
}
