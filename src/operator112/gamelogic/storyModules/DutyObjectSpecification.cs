/*
 * Describes a story object that is set up from XML attributes and a params element and scheduled
 * for certain duty days. Its duty-day schedule is held as a DutyDays value that can be read from
 * either of two XML attributes. The fsIgnore markers keep the string forms out of FullSerializer.
 */
namespace com.drarezo.operator112.gamelogic.storyModules {
    using System.Xml.Serialization;
    using FullSerializer;
    using UnityEngine;

    public class DutyObjectSpecification {
        
        [XmlIgnore]
        public DutyDays DutyDays = new DutyDays();

        [fsIgnore]
        [XmlAttribute("dutyDays")]
        public string dutyDaysXml {
            get => this.DutyDays.GetString();
            // Each assignment replaces DutyDays with a freshly initialised instance rather than
            // changing the existing one.
            set => this.DutyDays = new DutyDays().Init(value);
        }
        [fsIgnore]
        [XmlAttribute("dutyDaysAbs")]
        public string dutyDaysAbsXml {
            get => this.DutyDays.GetString();
            // Any negative LevelDataHelper.DutyNumber is clamped to 0, so -1 becomes 0. Both
            // getters return the same string, so XML output carries it under both attribute names.
            set => this.DutyDays = new DutyDays().Init(value, Mathf.Max(0, LevelDataHelper.DutyNumber));
        }
        [XmlAttribute] public string id;
        [XmlAttribute] public int order;
        [XmlAttribute]
        public float timeToStart;
        
        [XmlElement("params")]
        public EventParams parameters;
    }
}
