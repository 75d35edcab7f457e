/*
 * Mask setting: none (the default zero value), any, or MASK.
 */
namespace com.drarezo.operator112.gamelogic.people
{
	public enum MaskType
	{
		none,
		any,
		MASK
	}
}
