/*
 * XML root listing incident types. OnRead forwards to each item so missing scene arrays become
 * empty, and it does nothing when no items were read.
 */
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic.incidents
{
	[XmlRoot("incidentTypes")]
	public class IncidentTypeList
	{
		public IncidentTypeList() {}
		[XmlAttribute]
		public string id = null;
		public bool active = true;
		[XmlAttribute]
		public string properties = null;

		[XmlElement("incident")]
		public IncidentType[] items;
		public void OnRead()
		{
			if(items != null)
			{
				foreach(IncidentType it in items)
				{
					it.OnRead();
				}
			}
		}
	}
}
