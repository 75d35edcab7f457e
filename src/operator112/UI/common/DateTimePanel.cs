/*
 * Shows the in-game time, AM/PM marker, day, month and one-based duty number, and swaps a day or
 * night weather sprite. Start copies the serialized image and sprites into static fields so the
 * static ChangeWeatherImage can reach them. It also subscribes to
 * ManagementController.viewOnlyChange and fills the panel for the current duty. Dates come from
 * DutyDateUtil: either the duty's start time or, on a view-only change, that start advanced by the
 * share of the duty already elapsed. OnDestroy removes the subscription.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common
{
    public class DateTimePanel : MonoBehaviour
    {
        public Image weatherImage;
        [SerializeField] private Sprite daySprite;
        [SerializeField] private Sprite nightSprite;
        public TextMeshProUGUI timeText;
        public TextMeshProUGUI amPmText;
        public TextMeshProUGUI dayText;
        public TextMeshProUGUI MonthText;
        public TextMeshProUGUI dutyNumberText;
        public TextMeshProUGUI dutyNumberSuffixText;

        /// <summary>
        /// Shared by all instances. The last DateTimePanel to run Start sets them, and
        /// ChangeWeatherImage cannot be used until one has done so.
        /// </summary>
        private static Image weatherStaticImage;
        private static Sprite daySpriteStatic;
        private static Sprite nightSpriteStatic;

        private void Start()
        {
            ManagementController.viewOnlyChange += ViewOnlyChange;
            weatherStaticImage = weatherImage;
            daySpriteStatic = daySprite;
            nightSpriteStatic = nightSprite;
            if (GameManager.instance != null && GameManager.instance.levelData != null)
            {
                OnManagementStarted(GameManager.instance.levelData.dutyNumber);
            }
            else // debug
            {
                Debug.LogWarningFormat("Cannot determine duty number for DateTimePanel");
                // Falls back to duty 0, which is displayed as "1".
                OnManagementStarted(0);
            }
        }

        private void ViewOnlyChange(bool viewOnly)
        {
            if (GameManager.instance.levelData != null)
            {
                int dutyNumber = GameManager.instance.levelData.dutyNumber;
                var date = DutyDateUtil.GetDutyStartTime(dutyNumber, GameManager.instance.levelData);
                // A duty spans 12 in-game hours. With TimeSinceDutyStart at half of DutyTime, the
                // start time moves forward by 6 hours.
                date = date.AddHours(12f * TimeController.TimeSinceDutyStart / TimeController.DutyTime);
                timeText.text = DutyDateUtil.FormatTime(date);
                amPmText.text = DutyDateUtil.FormatAmPm(date);
                dayText.text = DutyDateUtil.FormatDateDay(date);
                MonthText.text = DutyDateUtil.FormatMonth(date);
            }
        }

        public void OnManagementStarted(int dutyNumber)
        {
            if (GameManager.instance.levelData != null)
            {
                var date = DutyDateUtil.GetDutyStartTime(dutyNumber, GameManager.instance.levelData);
                timeText.text = DutyDateUtil.FormatTime(date);
                amPmText.text = DutyDateUtil.FormatAmPm(date);
                dayText.text = DutyDateUtil.FormatDateDay(date);
                MonthText.text = DutyDateUtil.FormatMonth(date);
            }
            // dutyNumber is zero-based, so duty 0 is shown as "1".
            dutyNumberText.text = string.Format("{0}", dutyNumber + 1);
            UpdateDutyNumberSuffixText(dutyNumber);
        }

        private void UpdateDutyNumberSuffixText(int dutyNumber)
        {
            // The suffix label is hidden whatever the number.
            dutyNumberSuffixText.gameObject.SetActive(false);
        }

        private string GetNumberSuffix(int nr)
        {
            // mod100 holds the tens digit, so a tens digit of 1 gives "th" for 11 to 13. Example:
            // 22 has tens 2 and ones 2, giving "nd", while 112 has tens 1, giving "th".
            int mod10 = System.Math.Abs(nr) % 10;
            int mod100 = (System.Math.Abs(nr) / 10) % 10;

            if (mod100 == 1)
                return "th";

            if (mod10 == 1)
                return "st";
            if (mod10 == 2)
                return "nd";
            if (mod10 == 3)
                return "rd";
            return "th";
        }

        public static void ChangeWeatherImage()
        {
            // Uses the night sprite only when the current level data has isNight set.
            weatherStaticImage.sprite = !GameManager.instance.levelData.isNight ? daySpriteStatic : nightSpriteStatic;
        }

        private void OnDestroy()
        {
            ManagementController.viewOnlyChange -= ViewOnlyChange;
        }

    }
}
