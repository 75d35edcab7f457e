using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
	/// <summary>
	/// The icon and text shown for a weather forecast entry.
	/// </summary>
	public class WeatherUIInfo
	{
		public Sprite icon;
		public string text;
	}
}
