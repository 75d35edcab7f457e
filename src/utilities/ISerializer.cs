/*
 * Serializer that reads typed objects from bytes or a string, and writes objects to strings.
 */
using System;

namespace com.drarezo.utilities {
	public interface ISerializer {
		T Deserialize<T>(Byte[] json);

		T Deserialize<T>(string json);

		string Serialize(Object obj, bool pretty = false);
	}
}
