/*
 * Three options for handling calls; NO_CHANGES is the default zero value.
 */
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic.storyModules
{
	public enum DontAnswerCalls
	{
		NO_CHANGES,
		REMOVE_CALLS,
		DONT_GENERATE
	}
}
