namespace com.drarezo.operator112.UI.menu.options
{
	/// <summary>
	/// Graphics quality tiers; the values are the quality level numbers, compared as ints.
	/// </summary>
	public enum DisplayQualityLevel
	{
		LOW = 0,
		MEDIUM = 1,
		HIGH = 2
	}
}
