/*
 * Update categories, from TUTORIAL at zero to NEVER, which is last at 6.
 */
namespace com.drarezo.operator112.updates {
	public enum UpdateCategory {
		TUTORIAL,
		NOTIFICATION,
		MAP_UNITS,
		ONSITE_SCENE,
		ONSITE_UNITS,
		LARGE_AREA_SIMULATION,
		NEVER
	}
}
