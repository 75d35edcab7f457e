namespace com.drarezo.operator112.UI.menu.districtsView
{
	/// <summary>
	/// A district on the districts view: it can be picked (Enabled), cannot (Disabled), or has
	/// been picked (Chosen).
	/// </summary>
	public enum DistrictTagState
	{
		Enabled,
		Disabled,
		Chosen
	}
}
