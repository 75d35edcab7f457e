namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// The shop open in management. NONE is 0, which the camera blur reads as "no shop open".
	/// </summary>
	public enum ShopType
	{
		NONE,
		GEAR_EDITOR,
		PREDEFINED_SQUADS,
		VEHICLES,
		TEAMMEMBERS,
		GEARS
	}
}
