/*
 * Ways to render road congestion; NONE is the default zero value.
 */
namespace com.drarezo.worldmaker {
	public enum WayCongestionDisplayMode {
		NONE,
		REVEAL,
		WORLD_BOUNDARY,
		CELL_BOUNDARY,
		WAVES,
		WAVES_LIT,
		LIGHTS,
		LIGHTS_MAX,
		DEBUG,
		TEXTURE,
		ROAD_CLASS,
        BACKBONE_ADJACENT,
		LIT_JAMS
	}
}
