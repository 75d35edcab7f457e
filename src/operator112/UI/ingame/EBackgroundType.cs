namespace com.drarezo.operator112.UI.ingame
{
	/// <summary>
	/// Size of a scene icon's background. The order counts: a scene shows (int)value + 1 hint
	/// symbols.
	/// </summary>
	public enum EBackgroundType
	{
		one,
		two,
		three
	}
}
