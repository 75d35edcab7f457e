/*
 * Forwards analytics events to the GaV4 tracker of the GameStateManager singleton; if the manager
 * or its tracker is missing, the event is dropped silently.
 */
using UnityEngine;
using com.drarezo.operator112.managers_;
using GamesOperators.Launcher.Runtime.Interfaces;

namespace com.drarezo.operator112.utils 
{

	public class GoogleAnalyticsProvider : IAnalytics {
		public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
		{
			if (MonoBehaviourSingleton<GameStateManager>.instance != null && 
			MonoBehaviourSingleton<GameStateManager>.instance.GaV4 != null) {
				MonoBehaviourSingleton<GameStateManager>.instance.GaV4.LogEvent(eventCategory, eventAction, eventLabel, value);
			}
		}
	}
}
