/*
 * Root data element listing incident types. FromString deserializes it from a UTF-8 string, then
 * runs OnRead so that each type's missing scene list becomes an empty array.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using com.drarezo.utilities;

namespace com.drarezo.operator112.gamelogic.incidents
{
    [XmlRoot("data")]
    public class IncidentListData
    {
        public IncidentListData() { }

        [XmlElement("incident")]
        public IncidentType[] items;

        public static IncidentListData FromString(string data, string dataFileName)
        {
            XmlSerializer serializer = Serializer.GetVerboseXmlParser(typeof(IncidentListData), dataFileName);

            MemoryStream response = new MemoryStream(Encoding.UTF8.GetBytes(data));
            // The as cast yields null when the result is not an IncidentListData, and that null is
            // returned without OnRead.
            var obj = serializer.Deserialize(response) as IncidentListData;
            if (obj != null)
            {
                obj.OnRead();
            }
            return obj;
        }

        public string id = null;
        public void OnRead()
        {
            if (items != null)
            {
                foreach (IncidentType it in items)
                {
                    it.OnRead();
                }
            }
        }
    }
}
