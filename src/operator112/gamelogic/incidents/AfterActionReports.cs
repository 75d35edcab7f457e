/*
 * XML model where each reportElement child becomes an IncidentElement carrying only an id
 * attribute.
 */
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class IncidentElement
    {
        [XmlAttribute]
        public string id;
    }
    
    public class AfterActionReports
    {
        public AfterActionReports() { }

        [XmlElement("reportElement")]
        public IncidentElement[] items;
    }
}
