namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// What kind of object is selected in management.
	/// </summary>
	public enum SelectionType
	{
		SQUAD,
		VEHICLE,
		TEAMMEMBER,
		GEAR
	}
}
