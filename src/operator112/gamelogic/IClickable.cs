namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// An object on the map that UserInput can click. Among several under the cursor, the one with
	/// the lowest GetOrder value wins.
	/// </summary>
	public interface IClickable
	{
		void LeftMouseButtonClick();
		void RightMouseButtonClick();
		void MouseOver();
		void MouseOut();
		float GetOrder();
	}
}
