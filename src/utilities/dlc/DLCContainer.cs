using UnityEngine;

namespace com.drarezo.utilities.dlc {
	/// <summary>
	/// Asset listing the content packs' data.
	/// </summary>
	public class DLCContainer : ScriptableObject {
		public DLCData[] dlcs;
	}
}
