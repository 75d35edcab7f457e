using UnityEngine;

namespace com.drarezo.operator112.gamelogic
{
	/// <summary>
	/// A cursor tool that takes clicks on the map. Returning true stops the click from reaching the
	/// handlers after it.
	/// </summary>
	public interface IMapClickHandler
	{
		bool OnLeftClick(Vector3 clickPosition);
		bool OnLeftDoubleClick();
		bool OnRightClick(Vector3 clickPosition);
		bool OnRightDoubleClick();
	}
}
