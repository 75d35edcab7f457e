/*
 * XML-mapped table of per-incident multipliers, one for each district type. Load reads
 * districtTypes.xml from the config export path into an array of
 * IncidentWithDistrictTypesMultiplier. GetMultiplier then picks the attribute that matches a
 * district type string, using the string constants declared on DistrictTypeListData.
 */
using com.drarezo.utilities;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace com.drarezo.operator112.gamelogic.city
{
    [XmlRoot("districtTypes")]
    public class DistrictTypeListData
    {
        [XmlElement("incident")]
        public IncidentWithDistrictTypesMultiplier[] IncidentsWithDistrictTypesMultiplier;

        private const string FILE_NAME = "/districtTypes.xml";

        public static DistrictTypeListData Load()
        {
            // Returns whatever Serializer.LoadXml produces for the export path plus
            // "/districtTypes.xml".
            DistrictTypeListData data = Serializer.LoadXml<DistrictTypeListData>(GoogleSheetXmlImporter.CONFIG_CONTENT_EXPORT_PATH + FILE_NAME);
            return data;
        }


        public const string PARK = "park";
        public const string INDUSTRIAL = "industrial";        
        public const string BUISNESS = "buisness";        
        public const string RESIDENTIAL = "residential";
        public const string MIXED = "mixed";
    }


    public class IncidentWithDistrictTypesMultiplier
    {
		[XmlAttribute("id")]
		public string incidentId;

		[XmlAttribute("park")]
		public float parkMultiplier;

		[XmlAttribute("industrial")]
		public float industialMultiplier;

		[XmlAttribute("buisness")]
		public float buisnessMultiplier;

		[XmlAttribute("residential")]
		public float residentialMultiplier;

		[XmlAttribute("slums")]
		public float slumsMultiplier;

		/// <summary>
		/// The match is exact and case-sensitive. "mixed" always yields 0. Any other unlisted
		/// string, "slums" included, logs an error and also yields 0.
		/// </summary>
		public float GetMultiplier(string districtType)
		{
			switch(districtType)
            {
				case DistrictTypeListData.PARK:
					return parkMultiplier;
				case DistrictTypeListData.BUISNESS:
					return buisnessMultiplier;
				case DistrictTypeListData.INDUSTRIAL:
					return industialMultiplier;
				case DistrictTypeListData.RESIDENTIAL:
					return residentialMultiplier;
				case DistrictTypeListData.MIXED:
					return 0;
			}

			Debug.LogErrorFormat("District type {0} is not supported", districtType);
			return 0;


		}
    }

}
