namespace com.drarezo.worldmaker.data
{
	/// <summary>
	/// A district on land, as opposed to a WaterDistrict; its points of interest are an AreaPOI,
	/// given here as the POI base class.
	/// </summary>
	public class AreaDistrict : District
	{
		public new POI POI => base.POI as POI;
	}
}
