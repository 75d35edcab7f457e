/*
 * Marks whether the duty days listed in the dutyDays XML attribute are night or day.
 */
namespace com.drarezo.operator112.gamelogic.storyModules {
    using System.Xml.Serialization;
    using FullSerializer;

    public class TimeOfDaySpecification {
        
        [XmlIgnore]
        public DutyDays DutyDays;

        [fsIgnore]
        [XmlAttribute("dutyDays")]
        public string dutyDaysXml {
            get => this.DutyDays.GetString();
            set => this.DutyDays = new DutyDays().Init(value);
        }

        [XmlAttribute]
        public bool isNight;
    }
}
