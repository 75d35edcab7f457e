/*
 * Holds a temperature in degrees Celsius as a read-only float.
 */
namespace com.drarezo.worldmaker.data.weather
{
    public struct CelsiusValue
    {
		public readonly float Value;

		public CelsiusValue(float value)
		{
			this.Value = value;
		}
    }
}
