/*
 * Loading stages with explicit values that rise from 20 to 99 in declaration order.
 */
namespace com.drarezo.utilities.SceneLoader {
	public enum LoadingStage {
		START = 20,
		TILES_LOADED = 50,
        SHAPES = 60,
		AREAS = 75,
		ROUTING = 90,
		WATER = 91,
		WEATHER = 92,
		INCIDENTS = 94,
		FINISH = 96,
		SQUADS = 98,
		GRIDS = 99
	}
}
