namespace com.drarezo.operator112.gamelogic.calls
{
	/// <summary>
	/// Picks the id of the next call to play.
	/// </summary>
	public interface ScenarioConversationsGenerationStrategy
	{
		string GetNextCallId();
	}
}
