namespace com.drarezo.operator112.gamelogic.calls
{
	/// <summary>
	/// Anything that brings calls into a duty (the level's story modules, scenario events and
	/// their actions); the call window spaces a duty's calls by their sum.
	/// </summary>
	public interface ICallSource
	{
		int GetCallCount();
	}
}
