/*
 * Base for resources linked to a ManagementObject type, exposing that type's id as an XML
 * attribute.
 */
using System.Xml.Serialization;

namespace com.drarezo.operator112.gamelogic
{
	public abstract class Resource<T> : IResource where T : ManagementObject
	{
		protected Resource() { }

		#region Properties
		[XmlAttribute]
		public string ofTypeId { get; protected set; }
		#endregion

		#region Methods
		public string GetObjectTypeId() => ofTypeId;
		#endregion
	}
}
