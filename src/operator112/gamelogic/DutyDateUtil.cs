/*
 * Works out when an in-game duty shift starts and formats dates for display. GetDutyStartTime(int,
 * LevelData) picks a base day and passes it to the tick-based overloads. The base day is the
 * campaign config's day for the duty, a custom month and day in the current year, or the current
 * local time. Those overloads drop the time of day and set the start to 08:00, or to 20:00 when
 * the level's night flag is set. The month formatters map 1–12 to localization keys, and the other
 * formatters use standard .NET date patterns.
 */
using com.drarezo.operator112.util;
using LocalizationEditor;
using System;
using UnityEngine;
namespace com.drarezo.operator112.gamelogic
{
    public class DutyDateUtil
    {
        /// <summary>
        /// ts is a DateTime tick count. Only its calendar day is kept, then dutyCount whole weeks
        /// are added. Example: 3 March 14:30 with dutyCount 2 and a day shift gives 3 March 08:00
        /// plus 14 days, which is 17 March 08:00.
        /// </summary>
        public static DateTime GetDutyStartTime(long ts, int dutyCount, bool nightShift)
        {
            DateTime time2 = new DateTime(ts);
            DateTime startTime = (!nightShift) ? new DateTime(time2.Year, time2.Month, time2.Day, 8, 0, 0) : new DateTime(time2.Year, time2.Month, time2.Day, 20, 0, 0);
            return startTime.AddDays(dutyCount * 7);
        }

        /// <summary>
        /// Same snapping to 08:00 or 20:00 but with no week offset, so the result always falls on
        /// the day of ts.
        /// </summary>
        public static DateTime GetDutyStartTime(long ts, bool nightShift)
        {
            DateTime time2 = new DateTime(ts);
            return nightShift ? new DateTime(time2.Year, time2.Month, time2.Day, 20, 0, 0) : new DateTime(time2.Year, time2.Month, time2.Day, 8, 0, 0);
        }

        public static DateTime GetDutyStartTime(int dutyCount, LevelData levelData)
        {
            long ts = 0;
            // The default base is the current local time, used when neither the campaign nor a
            // custom date applies.
            DateTime now = DateTime.Now;
            ts = now.Ticks;
            // Campaign play ignores dutyCount and any custom date: the day comes only from the
            // campaign time config for levelData.dutyNumber.
            if (levelData.campaignData.isCampaignPlay)
            {
                DateTime dayFromDuty = Singleton<Config>.instance.devConfig.timeCampaneConfig.GetDayFromDuty(levelData.dutyNumber);
                ts = dayFromDuty.Ticks;
                return GetDutyStartTime(ts, IsNightShift(levelData));
            }

            // -1 marks an unset month or day, and both must be set for the custom date to be used.
            if (levelData.monthFreeGameCustomize != -1 && levelData.dayFreeGameCustomize != -1)
            {
                // The DateTime constructor throws for an impossible date such as month 13 or 30
                // February. The catch logs it and leaves ts at the current time.
                try
                {
                    DateTime time = new DateTime(DateTime.Now.Year, levelData.monthFreeGameCustomize, levelData.dayFreeGameCustomize);
                    ts = time.Ticks;
                }
                catch
                {
                    Debug.LogError("custom dayt is wrong");
                }
            }
            // Free-game path: the custom date or today is pushed forward by dutyCount weeks.
            return GetDutyStartTime(ts, dutyCount, IsNightShift(levelData));
        }

        public static string FormatDateDay(DateTime time)
        {
            // Two-digit day of month, so the 5th becomes "05".
            return time.ToString("dd");
        }

        public static string FormatMonth(DateTime dutyTime)
        {
            return FormatMonth(dutyTime.Month);
        }

        /// <summary>
        /// Values 1–12 return the localized short month name, and any other value returns "--". The
        /// keys must match the localization entries exactly as written.
        /// </summary>
        public static string FormatMonth(int month)
        {
            switch (month)
            {
                case 1:
                    return LEManager.Get("text.descriptions.JanuaryShort");

                case 2:
                    return LEManager.Get("text.descriptions.FebuaryShort");

                case 3:
                    return LEManager.Get("text.descriptions.MarchShort");

                case 4:
                    return LEManager.Get("text.descriptions.AprilShort");

                case 5:
                    return LEManager.Get("text.descriptions.MayShort");

                case 6:
                    return LEManager.Get("text.descriptions.JuneShort");

                case 7:
                    return LEManager.Get("text.descriptions.JulyShort");

                case 8:
                    return LEManager.Get("text.descriptions.AugustShort");

                case 9:
                    return LEManager.Get("text.descriptions.SeptemberShort");

                case 10:
                    return LEManager.Get("text.descriptions.OctoberShort");

                case 11:
                    return LEManager.Get("text.descriptions.NovemberShort");

                case 12:
                    return LEManager.Get("text.descriptions.DecemberShort");
            }
            return "--";
        }

        /// <summary>
        /// Same mapping as FormatMonth but with the full-name keys; anything outside 1–12 gives
        /// "--".
        /// </summary>
        public static string FormatMonthLong(int month)
        {
            switch (month)
            {
                case 1:
                    return LEManager.Get("text.descriptions.January");

                case 2:
                    return LEManager.Get("text.descriptions.Febuary");

                case 3:
                    return LEManager.Get("text.descriptions.March");

                case 4:
                    return LEManager.Get("text.descriptions.April");

                case 5:
                    return LEManager.Get("text.descriptions.May");

                case 6:
                    return LEManager.Get("text.descriptions.June");

                case 7:
                    return LEManager.Get("text.descriptions.July");

                case 8:
                    return LEManager.Get("text.descriptions.August");

                case 9:
                    return LEManager.Get("text.descriptions.September");

                case 10:
                    return LEManager.Get("text.descriptions.October");

                case 11:
                    return LEManager.Get("text.descriptions.November");

                case 12:
                    return LEManager.Get("text.descriptions.December");
            }
            return "--";
        }

        public static string FormatAmPm(DateTime time)
        {
            // "tt" gives the current culture's AM/PM designator, so the text depends on the
            // culture the game runs under.
            return time.ToString("tt");
        }

        public static string FormatTime(DateTime time)
        {
            // "HH" is the 24-hour clock, e.g. 20:00 rather than 08:00 PM.
            return time.ToString("HH:mm");
        }

        /// <summary>
        /// The night shift is decided only by the level's isNight flag.
        /// </summary>
        public static bool IsNightShift(LevelData levelData)
        {
            return levelData.isNight;
        }
    }
}
