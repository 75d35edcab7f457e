namespace com.drarezo.worldmaker.data
{
	/// <summary>
	/// Which traffic figure a way's debug view shows.
	/// </summary>
	public enum WayDebugDisplayMode
	{
		NONE,
		CONGESTION,
		EMISSION,
		ATTRACTION
	}
}
