/*
 * Map tile styles; the first member is the default zero value.
 */
namespace com.drarezo.worldmaker {
	public enum TileStyle {
		Operator112,
		Operator112_Shader,
		StamenWatercolor,
		OSM,
		SRTM
	}
}
