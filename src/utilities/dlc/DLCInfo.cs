using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.utilities.dlc.platforms;

namespace com.drarezo.utilities.dlc {
	/// <summary>
	/// What content packs the player owns, as the platform reports it. Without a platform nothing
	/// is owned and no pack is listed.
	/// </summary>
	public static class DLCInfo {
		public static IDLCs platform;

		public static bool FACILITIES { get { return platform != null && platform.facilities; } }
		public static bool WATER { get { return platform != null && platform.water; } }
		public static bool PANDEMIC { get { return platform != null && platform.pandemic; } }
		public static bool ZOMBIE { get { return platform != null && platform.zombie; } }
		public static bool MASKS { get { return platform != null && platform.masks; } }

		public static IEnumerable<DLCData> GetAllDlcs() {
			if (platform == null) {
				return Enumerable.Empty<DLCData>();
			}
			return platform.GetAllDlcs() ?? Enumerable.Empty<DLCData>();
		}

		/// <summary>
		/// The pack whose title matches the name, ignoring case (scenario files name their pack
		/// this way, e.g. "water operations"); null when no listed pack matches.
		/// </summary>
		public static DLCData GetDlc(string name) {
			foreach (DLCData dlc in GetAllDlcs()) {
				if (dlc != null && string.Equals(dlc.title, name, StringComparison.OrdinalIgnoreCase)) {
					return dlc;
				}
			}
			return null;
		}
	}
}
