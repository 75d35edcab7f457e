/*
 * Supplies no calls: GetNextCallId always returns an empty string.
 */
namespace com.drarezo.operator112.gamelogic.calls
{
	public class ScenarioConversationsGenerationStrategy_None : ScenarioConversationsGenerationStrategy
	{
		public string GetNextCallId()
		{
			return string.Empty;
		}
	}
}
