/*
 * XML template for one dialog option, adding option texts, the operator and English text to the
 * base attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class IncidentDialogOptionTemplate : GenericIncidentElementTemplate
	{
		/// <summary>
		/// The XML attribute named default fills option1.
		/// </summary>
		[XmlAttribute("default")]
		public string option1 = null;
		[XmlAttribute("option2")]
		public string option2 = null;
		[XmlAttribute("option3")]
		public string option3 = null;
		[XmlAttribute("operator")]
		public string callOperator = null;
		[XmlAttribute("texten")]
		public string texten;

		/// <summary>
		/// These fields have no XML attribute, so they are read as child elements.
		/// </summary>
		public bool possibilityToUse911 = false;
		public bool possibilityToUse112 = false;
		public bool isActive = true;
		public List<string> options = new List<string>();
	}
}
