/*
 * Dialog section of an incident: repeated dialogOption and dialogTimer elements are collected into
 * arrays.
 */
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class IncidentDialogTemplate
	{
		[XmlElement("dialogOption")]
		public IncidentDialogOptionTemplate[] options;

		[XmlElement("dialogTimer")]
		public DialogTimer[] dialogTimers;
	}
}
