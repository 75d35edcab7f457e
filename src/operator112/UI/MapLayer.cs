namespace com.drarezo.operator112.UI
{
	/// <summary>
	/// Map layers the player can show or hide; the keys of ViewData.layerVisibility.
	/// </summary>
	public enum MapLayer
	{
		FIRE,
		POIS,
		FACILITY_RANGE,
		BUILDINGS,
		SEARCH_AREAS,
		MERGED_SCENES,
		EXTRA_UNIT_INFO,
		WATER_BORDER,
		TRAFFIC,
		HIGHWAY
	}
}
