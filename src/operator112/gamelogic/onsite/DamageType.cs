namespace com.drarezo.operator112.gamelogic.onsite
{
	/// <summary>
	/// What caused damage taken on site.
	/// </summary>
	public enum DamageType
	{
		EXPLOSION,
		DEBUG_PUNISHMENT,
		FIGHT,
		FIRE,
		CHEM
	}
}
