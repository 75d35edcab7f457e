/*
 * Prepares a cutscene object by pointing each operator screen image at the given render texture,
 * and shows subtitles only when the captions-in-cutscenes option is on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.animation
{
	public class CommonCutscene : MonoBehaviour
	{
		public RawImage[] operatorScreenImages;
		public TextMeshProUGUI subtitleText;


		public void InitCutscene(RenderTexture screen)
		{
			if (operatorScreenImages != null)
			{
				for (int i = 0; i < operatorScreenImages.Length; i++)
				{
					operatorScreenImages[i].texture = screen;
				}
			}

			if (subtitleText != null)
			{
				subtitleText.gameObject.SetActive(Config.instance.playerConfig.options.gameplay.showCaptionsInCutscenes);
			}
		}
	}
}
