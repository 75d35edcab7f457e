using System;

namespace com.drarezo.operator112.UI.common
{
	/// <summary>
	/// Reasons a button is blocked, combined as flags; None (0) means not blocked.
	/// </summary>
	[Flags]
	public enum EButtonInteractableReson
	{
		None = 0,
		ReasonProgresData = 1,
		ReasonOnlyView = 2,
		Reason3 = 4,
		ReasonMoney = 8
	}
}
