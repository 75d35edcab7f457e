using UnityEngine;

namespace com.drarezo.utilities.dlc {
	/// <summary>
	/// One content pack as the menu shows it. The state is set by the platform that knows what the
	/// player owns; the default is COMMING_SOON.
	/// </summary>
	public class DLCData : ScriptableObject {
		public DLCState state;
		public string title;
		public Sprite logo;
		public Sprite icon;
		public string url;
	}
}
