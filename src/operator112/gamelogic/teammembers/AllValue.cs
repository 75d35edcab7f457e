namespace com.drarezo.operator112.gamelogic.teammembers
{
	/// <summary>
	/// Round values used in money sums.
	/// </summary>
	public static class AllValue
	{
		public const int TEN = 10;
	}
}
