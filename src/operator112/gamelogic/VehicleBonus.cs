namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// Vehicle bonuses. The int values are the keys of VehicleType.Bonuses, and the labels map
	/// keys 0 to 6 to their texts in this order; names are parsed from config with Enum.Parse.
	/// </summary>
	public enum VehicleBonus
	{
		SEARCH,
		INJURED,
		FIRE,
		TECH,
		TALL,
		DYING,
		VB_Stun,
		FIREFIGHTING_TRAINING
	}
}
