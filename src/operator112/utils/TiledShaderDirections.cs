/*
 * Nine direction values for a tiled shader; V is first and has value zero.
 */
namespace com.drarezo.operator112.utils {
	public enum TiledShaderDirections {
		V,
		V_N,
		V_E,
		V_W,
		V_S,
		V_NE,
		V_NW,
		V_SE,
		V_SW
	}
}
