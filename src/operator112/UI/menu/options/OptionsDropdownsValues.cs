/*
 * Holds the tables that pair each options dropdown label with its stored value, in display order.
 * Index lookups map a stored value back to a dropdown position, falling back to the last entry
 * when nothing matches. The label strings also serve as localization key suffixes.
 */
using com.drarezo.utilities.templates;
using System.Collections.Generic;
using LocalizationEditor;
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.options
{
	public static class OptionsDropdownsValues
	{
		/// <summary>
		/// Rebuilt from Screen.resolutions on every access. It keeps only sizes of at least 800x600
		/// and drops repeats of the same width and height, such as the same size at different
		/// refresh rates.
		/// </summary>
		public static Tuple<int, int>[] resolutions
		{
			get
			{
				List<Resolution> list = new List<Resolution>();
				foreach (Resolution resolution in Screen.resolutions)
				{
					if (resolution.width >= 800 && resolution.height >= 600)
					{
						bool add = true;
						foreach (Resolution existedResolution in list)
						{
							if (existedResolution.width == resolution.width && existedResolution.height == resolution.height)
							{
								add = false;
							}
						}
						if (add)
						{
							list.Add(resolution);
						}
					}
				}
				// If no size reaches 800x600, every reported resolution is used, without filtering
				// or removing repeats.
				if (list.Count == 0)
				{
					foreach (Resolution resolution in Screen.resolutions)
					{
						list.Add(resolution);
					}
				}

				Tuple<int, int>[] result = new Tuple<int, int>[list.Count];
				for (int i = 0; i < list.Count; i++)
				{
					result[i] = new Tuple<int, int>(list[i].width, list[i].height);
				}
				return result;
			}
		}

		public static readonly Tuple<string, int>[] fullscreenModes = new Tuple<string, int>[]
		{
			new Tuple<string, int>("Fullscreen", (int)FullScreenMode.FullScreenWindow),
            new Tuple<string, int>("Window", (int)FullScreenMode.Windowed),
            new Tuple<string, int>("Maximized window", (int)FullScreenMode.MaximizedWindow),
		};

		public static readonly Tuple<string, int>[] aaMode = new Tuple<string, int>[]
		{
			new Tuple<string, int>("Disabled", 0),
            new Tuple<string, int>("2x MSAA", 2),
            new Tuple<string, int>("4x MSAA", 4),
            new Tuple<string, int>("8x MSAA", 8),
        };

		public static readonly Tuple<string, int>[] targetFps = new Tuple<string, int>[]
		{
			new Tuple<string, int>("None", -1),
            new Tuple<string, int>("30", 30),
			new Tuple<string, int>("60", 60),
            new Tuple<string, int>("120", 120),
        };

		public static readonly Tuple<string, int>[] quality = new Tuple<string, int>[]
		{
			new Tuple<string, int>("Low", (int)DisplayQualityLevel.LOW),
            new Tuple<string, int>("Medium", (int)DisplayQualityLevel.MEDIUM),
            new Tuple<string, int>("High", (int)DisplayQualityLevel.HIGH),
        };

		/// <summary>
		/// Returns the index of the first matching width and height. Otherwise it returns the last
		/// index, or -1 if the list is empty.
		/// </summary>
		public static int GetResolutionIndex(int width, int height)
		{
			for (int i = 0; i < resolutions.Length; i++)
			{
				if (resolutions[i].Item1 == width && resolutions[i].Item2 == height)
				{
					return i;
				}
			}
			return resolutions.Length - 1;
		}

		/// <summary>
		/// Returns the first entry whose value matches. Otherwise it returns the last index, so
		/// GetIndex(targetFps, 90) returns 3, the "120" entry.
		/// </summary>
		public static int GetIndex(Tuple<string, int>[] array, int value)
		{
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].Item2 == value)
				{
					return i;
				}
			}
			return array.Length - 1;
		}

		/// <summary>
		/// The label becomes part of the key, so "Window" is looked up as
		/// "text.descriptions.Settings_Window".
		/// </summary>
		public static string TranslateOption(string option)
		{
			return LEManager.Get("text.descriptions.Settings_" + option);
		}

		/// <summary>
		/// Only the "None" label (targetFps[0]) is translated; number labels are shown as they are.
		/// </summary>
		public static string TranslateFpsOption(string option)
		{
			if (option == targetFps[0].Item1)
				return TranslateOption(option);
			else
				return option;
		}
	}
}
