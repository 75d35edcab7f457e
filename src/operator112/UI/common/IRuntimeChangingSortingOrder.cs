using System;

namespace com.drarezo.operator112.UI.common
{
	/// <summary>
	/// A list item whose sort position can change while shown; ListView re-sorts when the event
	/// is raised.
	/// </summary>
	public interface IRuntimeChangingSortingOrder
	{
		event Action SetSortingOrderChange;
	}
}
