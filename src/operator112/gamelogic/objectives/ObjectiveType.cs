/*
 * Objective kinds, serialized to XML under the names given in their XmlEnum attributes rather than
 * the member names.
 */
using System;
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic.objectives
{
	[Serializable]
    public enum ObjectiveType
    {
        [XmlEnum(Name = "improve")]
	    IMPROVE_STATISTICS,
        [XmlEnum(Name = "buy")]
	    BUY,
        [XmlEnum(Name = "other")]
	    OTHER,
        [XmlEnum(Name = "")]
        UNDEFINED
    }
}
