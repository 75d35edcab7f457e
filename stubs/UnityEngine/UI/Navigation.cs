// Stand-in for UnityEngine.UI's Navigation: how a Selectable is reached by keyboard navigation (None keeps it from taking the selection on press).
using System;

namespace UnityEngine.UI
{
	[Serializable]
	public struct Navigation
	{
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		public Mode mode { get; set; }

		public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
	}
}
