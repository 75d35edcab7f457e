/*
 * Base template for incident elements. The three expressions are stored as ExprParsedOrRaw but are
 * read and written by XML and FullSerializer through string wrapper properties, whose setters
 * rebuild the expression from text.
 */
using System.Xml.Serialization;
using FullSerializer;
using com.drarezo.operator112.gamelogic.expressions;

namespace com.drarezo.operator112.gamelogic.incidents
{
	public class GenericIncidentElementTemplate
	{
		public GenericIncidentElementTemplate() {}
		public GenericIncidentElementTemplate(string id, string properties = null)
		{
			this.id = id;
            // Properties begin with isActive=1; and any given text is appended, so x=2; yields
            // isActive=1;x=2;.
            this.properties = (ExprParsedOrRaw)"isActive=1;";
			if (properties != null)
				this.properties += properties;
			this.actionOnEnd = (ExprParsedOrRaw)string.Empty;
			this.actionOnIgnore = (ExprParsedOrRaw)string.Empty;
		}

		[XmlAttribute]
		public string id;

		[fsProperty("properties"), XmlAttribute("properties")]
		public string propertiesXml {
			get { return properties.raw; }
			// The getter returns the raw text, and the setter reparses it via Make using the
			// element's current id.
			set { properties = ExprParsedOrRaw.Make(id, value); }
		}

		[fsProperty("actionOnEnd"), XmlAttribute("actionOnEnd")]
		public string actionOnEndXml {
			get { return actionOnEnd.raw; }
			set { actionOnEnd = ExprParsedOrRaw.Make(id, value); }
		}

		[fsProperty("actionOnIgnore"), XmlAttribute("actionOnIgnore")]
		public string actionOnIgnoreXml {
			get { return actionOnIgnore.raw; }
			set { actionOnIgnore = ExprParsedOrRaw.Make(id, value); }
		}

		[XmlIgnore, fsIgnore] public ExprParsedOrRaw properties;
		[XmlIgnore, fsIgnore] public ExprParsedOrRaw actionOnEnd;
		[XmlIgnore, fsIgnore] public ExprParsedOrRaw actionOnIgnore;
	}
}
