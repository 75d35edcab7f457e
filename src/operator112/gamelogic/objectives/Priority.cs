namespace com.drarezo.operator112.gamelogic.objectives
{
	/// <summary>
	/// Read from the XML priority attribute. SIDE is 0 and the default; a failed MAIN story module
	/// ends the game.
	/// </summary>
	public enum Priority
	{
		SIDE,
		MAIN
	}
}
