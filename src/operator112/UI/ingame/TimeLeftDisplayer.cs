/*
 * Each frame shows the hours left in a twelve-hour duty, counted down from the share of duty time
 * that has passed. It also shows the clock time reached from the duty's start date.
 */
using UnityEngine;
using TMPro;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic;

namespace com.drarezo.operator112.UI.ingame
{
	public class TimeLeftDisplayer: MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI timeLeftText;
		[SerializeField]
		private TextMeshProUGUI time;

		void Start()
		{
			// Falls back to a text component on this object when none is assigned.
			if (timeLeftText == null) {
				timeLeftText = GetComponent<TextMeshProUGUI> ();
			}
		}

		void OnEnable(){
			UpdateText();
		}

		private void Update()
		{
			UpdateText();
		}

		private void UpdateText()
		{
			System.DateTime dutyStart = DutyDateUtil.GetDutyStartTime(
				MonoBehaviourSingleton<GameManager>.instance.levelData.dutyNumber, 
				MonoBehaviourSingleton<GameManager>.instance.levelData
			);

			float t = TimeController.TimeSinceDutyStart / TimeController.DutyTime;

			// Clamping keeps the countdown between 12:00 and 00:00; e.g. a quarter of the duty
			// gone gives 9 hours, shown as "09:00".
			System.TimeSpan hoursLeft = System.TimeSpan.FromHours(Mathf.Lerp(12f, 0f, Mathf.Clamp01(t)));

			timeLeftText.text = string.Format(@"{0:D2}:{1:D2}",
				hoursLeft.Hours,
				hoursLeft.Minutes);
			
			// AddHours below uses this as hours and it is not clamped, so half the duty adds 6
			// hours to the start time.
			float diffMinutes = 12 * TimeController.TimeSinceDutyStart / TimeController.DutyTime;

			dutyStart = dutyStart.AddHours(diffMinutes);
			time.text = DutyDateUtil.FormatTime(dutyStart);
			
		}
	}
}
