using System;

namespace com.drarezo.operator112.UI.mails
{
	/// <summary>
	/// Highlight flags of a mail headline; selection wins over mouse-over when both are set.
	/// </summary>
	[Flags]
	public enum MailHedlineHighlightState
	{
		NONE = 0,
		MOUSEOVER = 1,
		SELECTED = 2
	}
}
