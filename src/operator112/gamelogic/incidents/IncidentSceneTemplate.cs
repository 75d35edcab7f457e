/*
 * XML template for one incident scene. Each repeated child element kind, such as suspect, injured
 * or waypoint, is gathered into its own array of generic element templates. The poi and background
 * attributes are kept as plain strings.
 */
using System.Xml.Serialization;
using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class IncidentSceneTemplate : GenericIncidentElementTemplate
	{
		[XmlElement("suspect")]
		public GenericIncidentElementTemplate[] suspects;

		[XmlElement("injured")]
		public GenericIncidentElementTemplate[] injured;

		[XmlElement("dead")]
		public GenericIncidentElementTemplate[] dead;

		[XmlElement("techWork")]
		public GenericIncidentElementTemplate[] techWork;

		[XmlElement("fireWork")]
		public GenericIncidentElementTemplate[] fireWork;

		[XmlElement("policeWork")]
		public GenericIncidentElementTemplate[] policeWork;

		[XmlElement("medicalWork")]
		public GenericIncidentElementTemplate[] medicalWork;

		[XmlElement("waypoint")]
		public GenericIncidentElementTemplate[] waypoints;

		[XmlElement("timer")]
		public GenericIncidentElementTemplate[] timers;

		[XmlElement("searchWork")]
		public GenericIncidentElementTemplate[] searchWork;

		[XmlElement("squad")]
		public GenericIncidentElementTemplate[] squad;

		/// <summary>
		/// The XML element is named defusalBombWork although the field is defuseBombWork.
		/// </summary>
		[XmlElement("defusalBombWork")]
		public GenericIncidentElementTemplate[] defuseBombWork;

		[XmlElement("init")]
		public GenericIncidentElementTemplate[] initializers;

		[XmlElement("zombie")]
		public GenericIncidentElementTemplate[] zombies;

		/// <summary>
		/// IncidentType.GetPOIRequired turns this into a PoiType, treating an empty value as ROAD.
		/// </summary>
		[XmlAttribute("poi")]
		public string poiType;

		[XmlAttribute("background")]
		public string onsiteBackgroundId;
	}
}
