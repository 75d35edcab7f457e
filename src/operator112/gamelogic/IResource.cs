namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// A resource that names the type it was made from, so a dragged tag can build a new instance.
	/// </summary>
	public interface IResource
	{
		string GetObjectTypeId();
	}
}
