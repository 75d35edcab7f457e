namespace com.drarezo.operator112.UI.ingame
{
	/// <summary>
	/// The kind of work shown on an on-site work icon; it picks the icon, tooltip and colour.
	/// </summary>
	public enum WorkType
	{
		FIRE,
		HANDCUFF,
		MEDICAL,
		TECH,
		POLICE,
		SEARCH,
		ONSITE_SEARCH,
		BOMB,
		TICKET,
		REPRIMAND,
		DEAD,
		DYING,
		FIRST_AID,
		FIRST_AID_UNSTABLE
	}
}
