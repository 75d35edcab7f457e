namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// Features unlocked as the game progresses. Names are parsed with Enum.Parse by the console.
	/// Nothing unlocks no feature and only raises the unlock event.
	/// </summary>
	public enum ProgressUnlocks
	{
		Nothing,
		TeamMemberSwap,
		GearSwap,
		VehicleSwap,
		NewSquad,
		PredefinedSquad,
		Dispatchers,
		Reinforcements,
		AreaFire,
		AdvancedMembers,
		Dog,
		Robot
	}
}
