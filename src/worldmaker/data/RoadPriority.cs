namespace com.drarezo.worldmaker.data
{
	/// <summary>
	/// Thresholds of a road's class, where lower classes are more important: highways are below
	/// 20 and main streets below 30. Roads below BackBone carry the through traffic.
	/// </summary>
	public enum RoadPriority
	{
		BackBone = 30
	}
}
