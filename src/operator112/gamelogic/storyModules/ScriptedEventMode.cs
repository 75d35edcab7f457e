/*
 * Modes for a scripted event; NEXT_DUTY is the default zero value.
 */
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic.storyModules
{
	public enum ScriptedEventMode
	{
		NEXT_DUTY,
		LOAD_FINISH,
		MANAGEMENT
	}
}
