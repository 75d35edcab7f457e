/*
 * Holds per-module free-game settings read from XML attributes: tier, story-module level range,
 * weather tag, activation condition and call handling.
 */
namespace com.drarezo.operator112.gamelogic.storyModules {
    using System.Xml.Serialization;
    using com.drarezo.operator112.gamelogic.incidents;

    public class FreegameSpecification {
        [XmlAttribute]
        public FreegameTier tier;
        
        [XmlAttribute]
        public int SMLevelFloor;
        
        [XmlAttribute]
        public int SMLevelCeiling = 999;
        
        [XmlAttribute]
        public IncidentTagType weatherTag;
        
        [XmlAttribute]
        public bool lonelySM;
        
        [XmlAttribute]
        public bool dontReloadSM;
        
        [XmlAttribute]
        public string ActiveIf;
        
        [XmlAttribute]
        public bool userCanDeactivate;
        
        [XmlAttribute]
        public DontAnswerCalls DontAnswerCalls;
        
        /// <summary>
        /// This is the only field without an Xml attribute marker. XmlSerializer still writes a
        /// public field like this one, but as a child element instead of an attribute.
        /// </summary>
        public bool userHasDeactivated;
    }
}
