/*
 * Weather condition kinds: Storm, the default zero value, and Heat.
 */
namespace com.drarezo.worldmaker.data.weather {
	public enum WeatherConditionType {
		Storm,
		Heat,
	}
}
