namespace com.drarezo.operator112.gamelogic.onsite
{
	/// <summary>
	/// Marks the objects that live in an on-site scene.
	/// </summary>
	public interface IOnsiteObject
	{
	}
}
