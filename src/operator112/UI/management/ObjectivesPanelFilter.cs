namespace com.drarezo.operator112.UI.management
{
	/// <summary>
	/// Which objectives the objectives panel lists.
	/// </summary>
	public enum ObjectivesPanelFilter
	{
		ALL,
		CURRENT,
		COMPLETED
	}
}
