// Stand-in for the Google Analytics v4 plugin: it records and logs each event; nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public static GoogleAnalyticsV4 instance;
	public static event Action OnInit;

	public string bundleVersion;
	public readonly List<string> recorded = new List<string>();

	public static GoogleAnalyticsV4 getInstance()
	{
		return instance;
	}

	// The tracker lives through every scene, as the plugin keeps it.
	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	// The analytics object has started: its listeners (the version checks) run now.
	private void Start()
	{
		Debug.Log("Analytics started, bundle version " + bundleVersion);
		if (OnInit != null)
		{
			OnInit();
		}
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value = 0)
	{
		Record("event", eventCategory + "/" + eventAction + "/" + eventLabel + "/" + value);
	}

	public void LogScreen(string title)
	{
		Record("screen", title);
	}

	public void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
	{
		Record("timing", timingCategory + "/" + timingInterval + "/" + timingName + "/" + timingLabel);
	}

	public void LogTiming(GAV4.Category timingCategory, long timingInterval, string timingName, string timingLabel)
	{
		LogTiming(timingCategory.ToString(), timingInterval, timingName, timingLabel);
	}

	private void Record(string kind, string text)
	{
		recorded.Add(kind + ": " + text);
		Debug.Log("Analytics " + kind + ": " + text);
	}
}

public static class GAV4
{
	public enum Category
	{
		ClientRequests,
	}
}
