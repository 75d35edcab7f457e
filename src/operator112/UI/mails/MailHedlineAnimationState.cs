namespace com.drarezo.operator112.UI.mails
{
	/// <summary>
	/// The state number a mail headline's animator is given.
	/// </summary>
	public enum MailHedlineAnimationState
	{
		IDLE,
		MOUSEOVER,
		SELECTED
	}
}
