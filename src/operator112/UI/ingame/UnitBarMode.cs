namespace com.drarezo.operator112.UI.ingame
{
	/// <summary>
	/// What a unit's bar shows: its seats or its water.
	/// </summary>
	public enum UnitBarMode
	{
		SEATS,
		WATER
	}
}
