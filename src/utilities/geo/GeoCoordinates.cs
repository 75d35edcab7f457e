namespace com.drarezo.utilities.geo
{
	/// <summary>
	/// Immutable pair of latitude and longitude in degrees.
	/// </summary>
	public class GeoCoordinates
	{
		public GeoCoordinates(float latitude, float longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public float Latitude { get; private set; }
		public float Longitude { get; private set; }
	}
}
