// Stand-in for UnityEngine's ColorUtility: HTML colour strings (#RGB, #RRGGBB, #RGBA, #RRGGBBAA or a colour name).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		static readonly Dictionary<string, string> Names = new Dictionary<string, string>
		{
			{ "red", "FF0000FF" }, { "cyan", "00FFFFFF" }, { "blue", "0000FFFF" }, { "darkblue", "0000A0FF" },
			{ "lightblue", "ADD8E6FF" }, { "purple", "800080FF" }, { "yellow", "FFFF00FF" }, { "lime", "00FF00FF" },
			{ "fuchsia", "FF00FFFF" }, { "white", "FFFFFFFF" }, { "silver", "C0C0C0FF" }, { "grey", "808080FF" },
			{ "black", "000000FF" }, { "orange", "FFA500FF" }, { "brown", "A52A2AFF" }, { "maroon", "800000FF" },
			{ "green", "008000FF" }, { "olive", "808000FF" }, { "navy", "000080FF" }, { "teal", "008080FF" },
			{ "aqua", "00FFFFFF" }, { "magenta", "FF00FFFF" },
		};

		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(htmlString)) return false;
			string hex;
			if (htmlString[0] == '#')
			{
				hex = htmlString.Substring(1);
				if (hex.Length == 3 || hex.Length == 4)
				{
					string wide = "";
					foreach (char c in hex) wide += new string(c, 2);
					hex = wide;
				}
				if (hex.Length == 6) hex += "FF";
				if (hex.Length != 8) return false;
			}
			else if (!Names.TryGetValue(htmlString.ToLowerInvariant(), out hex)) return false;
			if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v)) return false;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}

		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
		}

	}
}
