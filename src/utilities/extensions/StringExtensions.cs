using System.Text;
using LocalizationEditor;

namespace com.drarezo.utilities.extensions
{
	internal static class StringExtensions
	{
		/// <summary>
		/// The key for an error message, with what is easy to miss made visible: control, non-ASCII
		/// and leading or trailing blank characters are written as \uXXXX.
		/// </summary>
		public static string CheckKey(this string key)
		{
			var result = new StringBuilder(key.Length);
			for (int i = 0; i < key.Length; i++)
			{
				char c = key[i];
				bool edgeBlank = char.IsWhiteSpace(c) && (i == 0 || i == key.Length - 1);
				if (c < ' ' || c > '~' || edgeBlank)
				{
					result.AppendFormat("\\u{0:X4}", (int)c);
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// The text for this localisation key in the current language.
		/// </summary>
		public static string Get(this string key)
		{
			return LEManager.Get(key);
		}

		public static string Localize(this string key)
		{
			return LEManager.Get(key);
		}
	}
}
