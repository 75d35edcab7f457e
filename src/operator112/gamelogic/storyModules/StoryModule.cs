using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using com.drarezo.utilities;

namespace com.drarezo.operator112.gamelogic.storyModules
{
    /// <summary>
    /// Class that represents a list of story modules
    /// </summary>
    [XmlRoot("data")]
    public class StoryModuleListData
    {
        [XmlElement("storyModule")]
        public StoryModule[] storyModules;

        public static StoryModuleListData FromXml(string data, string dataFileName)
        {
            // The file name is passed so the verbose parser can name the file.
            XmlSerializer xmlSerializer = Serializer.GetVerboseXmlParser(typeof(StoryModuleListData), dataFileName);

            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data));

            return xmlSerializer.Deserialize(ms) as StoryModuleListData;
        }

        public static StoryModuleListData FromStreamingAssets(string filePath)
        {
            // The path is built with a double slash between the folder and the file.
            string dataFilePath = string.Format("{0}//{1}", Application.streamingAssetsPath, filePath);
            string rawFileContent = File.ReadAllText(dataFilePath);
            return StoryModuleListData.FromXml(rawFileContent, filePath); 
        }

        public static StoryModuleListData FromFile(string path)
        {
            string rawFileContent = File.ReadAllText(path);

            return StoryModuleListData.FromXml(rawFileContent,path);
        }
        /// <summary>
        /// A plain XmlSerializer is used here, unlike FromXml, so there is no file name for error
        /// reporting.
        /// </summary>
        public static StoryModuleListData FromText(string text)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(StoryModuleListData));

            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(text));

            return xmlSerializer.Deserialize(ms) as StoryModuleListData;

        }
    }

    public class ScriptedEvent : DutyObjectSpecification
    {
        [XmlAttribute]
        public string expr; //expression

        [XmlAttribute]
        public ScriptedEventMode mode;
    }

    public class EventParams
    {
        [XmlElement("param")]
        public EventParam[] data;

        [XmlElement("answer")]
        public EventParam[] answers;
    }

    public class EventParam
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string value;

        [XmlAttribute]
        public float x;
        [XmlAttribute]
        public float y;

        [NonSerialized]
        public object objectForEvent;
    }

    public class DutyDays
    {
        public List<int> days = new List<int>();
        public bool hasWildcard;

        public DutyDays() { }

        /// <summary>
        /// Parses a comma list such as "3, 5,*". The stars are dropped from days and set
        /// hasWildcard instead. A non-numeric entry makes int.Parse throw FormatException.
        /// </summary>
        public DutyDays Init(string value)
        {
            days = com.drarezo.utilities.Utils.RemoveWhitespaceAndSeparateStrings(value, ',')
                .Where(x => x != "*")
                .Select(int.Parse)
                .ToList();

            // Any "*" in the text sets the wildcard, even one inside another token; a token such
            // as "4*" then also makes int.Parse throw.
            hasWildcard = value.Contains("*");

            return this;
        }

        /// <summary>
        /// Day numbers become offsets from currentDuty. For example, "5,7" with currentDuty 5 gives
        /// 0,2.
        /// </summary>
        public DutyDays Init(string value, int currentDuty)
        {
            DutyDays dutyDays = Init(value);

            for (int i = 0; i < days.Count; i++)
            {
                days[i] -= currentDuty;
            }

            return dutyDays;
        }

        public string GetString()
        {
            // A wildcard hides the listed days in the output, so "3,*" prints as "*".
            if (hasWildcard)
            {
                return "*";
            }
            return string.Join(",", days.Select(x => x.ToString()).ToArray());
        }

        public bool Contains (int val)
        {
            if (hasWildcard)
            {
                return true;
            }
            return days.Contains(val);
        }
    }
}
