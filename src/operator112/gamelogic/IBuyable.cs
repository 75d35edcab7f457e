namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// Anything sold in the shops; LevelDataHelper checks and subtracts the price.
	/// </summary>
	public interface IBuyable
	{
		int Price { get; }
	}
}
