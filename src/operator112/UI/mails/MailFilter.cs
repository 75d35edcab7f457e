namespace com.drarezo.operator112.UI.mails
{
	/// <summary>
	/// Which mails the mail panel lists.
	/// </summary>
	public enum MailFilter
	{
		ALL,
		READ,
		UNREAD
	}
}
