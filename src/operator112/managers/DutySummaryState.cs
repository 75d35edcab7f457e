namespace com.drarezo.operator112.managers
{
	/// <summary>
	/// How the summary after a duty ends: a regular duty, game over, or the congratulations of a
	/// finished campaign. NONE is 0 and the default, before any duty has ended.
	/// </summary>
	public enum DutySummaryState
	{
		NONE,
		REGULAR,
		GAMEOVER,
		CONGRATS
	}
}
