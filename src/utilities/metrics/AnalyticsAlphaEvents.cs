using com.drarezo.operator112.managers;

namespace com.drarezo.utilities.metrics
{
	/// <summary>
	/// The duty and city events of the alpha analytics. Each is one event with the city (or
	/// scenario) as action and the duty number as label; nothing is sent while analytics is absent.
	/// </summary>
	public static class AnalyticsAlphaEvents
	{
		public static void LogDutyEfficiency(float efficiencyPercent, int dutyNumber, string cityName)
		{
			Log("DutyEfficiency", cityName, dutyNumber, (long)efficiencyPercent);
		}

		public static void LogDutyResult(DutySummaryState result, int dutyNumber, string cityName)
		{
			Log("DutyResult_" + result, cityName, dutyNumber, 1L);
		}

		/// <summary>
		/// The duty's real duration, sent in whole seconds.
		/// </summary>
		public static void LogDutyWallTimeDuration(float seconds, int dutyNumber, string cityName)
		{
			Log("DutyWallTime", cityName, dutyNumber, (long)seconds);
		}

		public static void LogScenarioResult(DutySummaryState result, int dutyNumber, string scenario)
		{
			Log("ScenarioResult_" + result, scenario, dutyNumber, 1L);
		}

		public static void LogChosenCity(string cityName)
		{
			if (GoogleAnalyticsV4.instance != null)
			{
				GoogleAnalyticsV4.instance.LogEvent("ChosenCity", cityName, string.Empty, 1L);
			}
		}

		private static void Log(string category, string action, int dutyNumber, long value)
		{
			if (GoogleAnalyticsV4.instance != null)
			{
				GoogleAnalyticsV4.instance.LogEvent(category, action, "dn" + dutyNumber, value);
			}
		}
	}
}
