/*
 * Immutable bundle of tooltip body text, its colour as a hex string, its font size and its
 * alignment; TooltipTrigger copies these values onto the shared tooltip's text component.
 */
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI.common
{
	public class TooltipText
	{
		public readonly string text;
		public readonly string HexTextColor;
		public readonly float textSize;
		public readonly TextAlignmentOptions TextAlignmentOptions;

		/// <summary>
		/// The default is empty, white, 12-point, left-aligned text.
		/// </summary>
		public TooltipText()
		{
			text = string.Empty;
			HexTextColor = ColorUtility.ToHtmlStringRGBA(Color.white);
			textSize = 12f;
			TextAlignmentOptions = TextAlignmentOptions.Left;
		}

		public TooltipText(string text, string hexTextColor = "#FFFFFF", float textSize = 12f, TextAlignmentOptions textAlignmentOptions = TextAlignmentOptions.Left)
		{
			this.text = text;
			HexTextColor = hexTextColor;
			this.textSize = textSize;
			TextAlignmentOptions = textAlignmentOptions;
		}
	}
}
