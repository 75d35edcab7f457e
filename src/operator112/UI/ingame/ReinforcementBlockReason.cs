using System;

namespace com.drarezo.operator112.UI.ingame
{
	/// <summary>
	/// Why reinforcements cannot be called, combined as flags; None (0) means they can.
	/// </summary>
	[Flags]
	public enum ReinforcementBlockReason
	{
		None = 0,
		Weather = 1,
		Money = 2
	}
}
