/*
 * Mod content categories; LANGUAGES is the default zero value.
 */
namespace com.drarezo.utilities.workshop.mods {
	public enum ModType {
		LANGUAGES,
		POPULARITIES,
		VEHICLES,
		INCIDENTS,
		FACES,
		HATS,
		CALLS,
		SCENARIOS,
		MAPS
	}
}
