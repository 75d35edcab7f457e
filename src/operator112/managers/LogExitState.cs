using UnityEngine;

namespace com.drarezo.operator112.managers
{
	/// <summary>
	/// Reports once per duty how the player left it: to the menu or by quitting (quitting the
	/// application counts too), with the summary state reached so far as label.
	/// </summary>
	public class LogExitState
	{
		private string summaryStatus = "InDuty";
		private bool logged;

		public LogExitState()
		{
			Application.quitting += OnQuitting;
		}

		public void SetSummaryStatus(string status)
		{
			summaryStatus = status;
		}

		public void LogExit(bool exitToMenu)
		{
			if (logged)
			{
				return;
			}
			logged = true;
			if (GoogleAnalyticsV4.instance != null)
			{
				GoogleAnalyticsV4.instance.LogEvent("DutyExit", exitToMenu ? "ToMenu" : "Quit", summaryStatus, 1L);
			}
		}

		public void Deinit()
		{
			Application.quitting -= OnQuitting;
		}

		private void OnQuitting()
		{
			LogExit(false);
		}
	}
}
