using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
	/// <summary>
	/// Marks an enum field edited as a set of flags in the inspector.
	/// </summary>
	public class EnumFlagAttribute : PropertyAttribute
	{
	}
}
