/*
 * Pairs scripted weather with an order value and the duty days it applies to. The days are parsed
 * from the dutyDays XML attribute.
 */
namespace com.drarezo.operator112.gamelogic.storyModules {
    using System.Xml.Serialization;
    using com.drarezo.worldmaker.data.weather;
    using FullSerializer;

    public class DutyWeatherSpecification {
        [XmlAttribute]
        public int order;
        
        [XmlElement]
        public ScriptedWeather scriptedWeather;

        [XmlIgnore]
        public DutyDays DutyDays;

        [fsIgnore]
        [XmlAttribute("dutyDays")]
        public string dutyDaysXml {
            get => this.DutyDays.GetString();
            set => this.DutyDays = new DutyDays().Init(value);
        }
    }
}
