namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// A clickable that can be dragged: held while the left button is down, then released over
	/// the object under the cursor (null when there is none).
	/// </summary>
	public interface IHoldable
	{
		void LeftMouseButtonHeld();
		void LeftMouseButtonReleased(IClickable underCursorObject);
	}
}
