/*
 * Fills the campaign progress bar from the current duty number, counting 32 duties, or 36 when the
 * pandemic DLC is active, taken from the level data or, when there is none, from DLCInfo.
 */
using UnityEngine;
using UnityEngine.UI;


using TMPro;

using com.drarezo.operator112.gamelogic;
using LevelData = com.drarezo.operator112.gamelogic.LevelData;
using System;
using com.drarezo.utilities.dlc;

namespace com.drarezo.operator112.UI 
{
	public class CampaignProgressSlider : MonoBehaviour
	{
		[Header("Progress Bar")]
		[SerializeField] private int min_width;
		[SerializeField] private TextMeshProUGUI progressText;
		[SerializeField] private Image progressBarImage;
		[SerializeField] private Sprite successProgressBarSprite;
		[SerializeField] private Slider progressBar;

		[SerializeField] private TextMeshProUGUI progressLabel;

		public void SetProgress() { 
			
			int numberOfDutys = 32;
			var levelData = LevelDataHelper.GetLevelData();
			if (levelData != null && levelData.dlcPandemic) {
				numberOfDutys = 36;
			}
			if (levelData == null && DLCInfo.PANDEMIC) {
				numberOfDutys = 36;
			}
			
			// Counts the current duty as done: DutyNumber 15 of 32 gives 100 * 16 / 32 = 50%, and
			// the result is rounded and held to 0..100.
			float percent = Mathf.Clamp(
					(int)Math.Round(
							100
							* (LevelDataHelper.DutyNumber + 1)
							/ (double)numberOfDutys
					),
					0,
					100
			);

			if (Math.Abs(percent - 100) < float.Epsilon) {
				progressBarImage.sprite = successProgressBarSprite;
			}

			// The slider never drops below min_width so the bar stays visible, while the text
			// shows the true percent.
			progressBar.value = Mathf.Clamp(percent, min_width, 100);
			progressText.text = $"{percent}%";
			progressLabel.text = $"{LocalizationEditor.LEManager.Get("text.descriptions.Campaign")} {LocalizationEditor.LEManager.Get("text.descriptions.Progress")}";
		}
	}
}
