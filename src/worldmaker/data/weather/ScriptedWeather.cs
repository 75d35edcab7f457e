/*
 * Scripted weather as six parallel arrays, each marked for XML serialization as an attribute on
 * the element.
 */
using System.Xml.Serialization;

namespace com.drarezo.worldmaker.data.weather {
	public struct ScriptedWeather {
		[XmlAttribute]	public float[]	precipitation;
		[XmlAttribute]	public float[]	temperature;
		[XmlAttribute]	public float[]	windSpeed;
		[XmlAttribute]	public float[]	windDirection;
		[XmlAttribute]	public float[]	clouds;
		[XmlAttribute]	public bool[]	storm;
	}
}
