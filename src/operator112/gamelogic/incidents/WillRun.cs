/*
 * Three-way setting: DEFAULT (value zero), NEVER or ALWAYS.
 */
namespace com.drarezo.operator112.gamelogic.incidents
{
	public enum WillRun
	{
		DEFAULT,
		NEVER,
		ALWAYS
	}
}
