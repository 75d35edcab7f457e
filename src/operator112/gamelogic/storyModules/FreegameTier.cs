/*
 * Tier levels from CONTROL to NOT_ACTIONABLE, valued 0 to 5 in order.
 */
namespace com.drarezo.operator112.gamelogic.storyModules
{
	public enum FreegameTier
	{
		CONTROL,
		PRIMARY,
		SECONDARY,
		TERTIARY,
		SIDE_MISSION,
		NOT_ACTIONABLE
	}
}
