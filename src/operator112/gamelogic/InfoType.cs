namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// The info panel shown in management. NONE is 0 and the default, meaning no panel is open.
	/// </summary>
	public enum InfoType
	{
		NONE,
		FACILITIES,
		SQUADS,
		GENERAL_STATS,
		INCIDENTS_STATS,
		OBJECTIVES,
		MAIL,
		WEATHER,
		DISTRICTS
	}
}
