namespace com.drarezo.operator112.gamelogic.objectives
{
	/// <summary>
	/// NOT_YET is 0, the state of an objective that has not been activated.
	/// WILL_FINISH_WITH_SUCCESS makes the next check complete the objective.
	/// </summary>
	public enum ObjectiveCompletionState
	{
		NOT_YET,
		IN_PROGRESS,
		WILL_FINISH_WITH_SUCCESS,
		COMPLETED,
		FAILED,
		UNKNOWN
	}
}
