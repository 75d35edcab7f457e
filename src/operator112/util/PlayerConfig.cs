/*
 * Defines the serializable settings tree for a player, rooted at PlayerConfig. PlayerConfig owns
 * display, Twitch and options sections, and options splits further into graphics, audio, gameplay
 * and controls. Nested sections and lists are created by field initializers, so a newly
 * constructed PlayerConfig has none of them null; tutorialsToSkip is the exception. DebugConfig
 * stands apart as a separate set of debug switches.
 */
using System;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using System.Collections.Generic;

namespace com.drarezo.operator112.util
{
	[Serializable]
	public class DebugConfig
	{
		public bool showSpeedReduction;
		public bool ForceHideUnityDevConsole = true;
		/// <summary>
		/// This is internal rather than public, so only code in the same assembly can set it.
		/// </summary>
		internal bool achievementsDryRun;
		public bool VerifyEventHandlers = true;
	}

	[Serializable]
	public class PlayerConfig
	{
		public bool quickQuotes;
		/// <summary>
		/// It has no initializer, so this array is null on a fresh object and readers must allow
		/// for that.
		/// </summary>
		public string[] tutorialsToSkip;
		public bool firstTipShown;
        public string preferredLanguage = "en-US";

		public List<string> idCallsRatingStars = new List<string>();
		public TwitchConfig twitch = new TwitchConfig();
		public DisplayConfig display = new DisplayConfig();
		public OptionsConfig options = new OptionsConfig();
		/// <summary>
		/// 1000 lies outside the valid ranges for latitude (-90 to 90) and longitude (-180 to 180),
		/// so this default can never match a real coordinate.
		/// </summary>
		public float lat = 1000;
		public float lon = 1000;
        public bool wasCleanExit = true;
		public bool isDragAndDropEnable = true;

		/// <summary>
		/// Holds InvokedCallCount entries keyed by call id; nothing in this type stops the same id
		/// from appearing twice.
		/// </summary>
		public List<InvokedCallCount> invokedCallsCount = new List<InvokedCallCount>();
	}

	[Serializable]
	public class InvokedCallCount
	{
		public string callId;
		/// <summary>
		/// The type is unsigned, so the count cannot go negative.
		/// </summary>
		public uint invokedCount;

		public InvokedCallCount(string callId, uint invokedCount)
		{
			this.callId = callId;
			this.invokedCount = invokedCount;
		}
	}

	[Serializable]
	public class TwitchConfig
	{
		public string channelId;
		public string PIN;
		public float incidentsInterval = 0f;
		public int incidentsLimit = 0;
	}

	[Serializable]
	public class DisplayConfig
	{
		public bool stationsEnable;
		public bool searchAreasEnable;
		public bool extraUnitInfoEnable;
		public bool facilityRange;
		public bool waterBorders;
		/// <summary>
		/// This is the only display flag that defaults to on.
		/// </summary>
		public bool buildingLayer = true;
	}

	[Serializable]
	public class OptionsConfig
	{
		public GraphicsOptions graphics = new GraphicsOptions();
		public AudioOptions audio = new AudioOptions();
		public GameplayOptions gameplay = new GameplayOptions();
		public ControlsOptions controls = new ControlsOptions();
	}

	[Serializable]
	public class GraphicsOptions
	{
		public int width = 1920;
		public int height = 1080;
		public int screenMode = 1;
		public int qualityLevel = 1;
		public int antiAliasing = 8;
		public bool vsync = true;
		public int fpsTarget = -1;
	}

	[Serializable]
	public class AudioOptions
	{
		public bool muteOperator;
		public float main = 0.75f;
		public float ambient = 0.75f;
		public float background = 0.75f;
		public float dialogs = 0.75f;
	}

	[Serializable]
	public class GameplayOptions
	{
		public bool dontShowSuggestedCityPopUp;
		public bool hidePath;
		public bool removeMinorRoadsToggle;
		public bool useImperialUnitsInWeather;
		public bool runCutscenes = true;
		public bool showCaptionsInCutscenes = true;
		public bool runTutorials = true;
		public bool showBuildings3d = true;
		public bool autoPatrolling = true;
	}

	[Serializable]
	public class ControlsOptions
	{
		/// <summary>
		/// Keys are stored as the integer values of UnityEngine.KeyCode so they serialize as plain
		/// numbers; cast back with (KeyCode) to use them.
		/// </summary>
		public int up = (int) UnityEngine.KeyCode.W;
		public int down = (int) UnityEngine.KeyCode.S;
		public int left = (int) UnityEngine.KeyCode.A;
		public int right = (int) UnityEngine.KeyCode.D;
		public int speed1 = (int) UnityEngine.KeyCode.F1;
		public int speed2 = (int) UnityEngine.KeyCode.F2;
		public int speed3 = (int) UnityEngine.KeyCode.F3;
		public int speed4 = (int) UnityEngine.KeyCode.F4;
		public int pause = (int) UnityEngine.KeyCode.Space;
		public int patrol = (int) UnityEngine.KeyCode.P;
		public int goToBase = (int) UnityEngine.KeyCode.B;
		public int goToAssignedPlace = (int) UnityEngine.KeyCode.R;
		public int showManagement = (int) UnityEngine.KeyCode.V;
		public int bossMode = (int) UnityEngine.KeyCode.N;
		public int zoomIn = (int) UnityEngine.KeyCode.KeypadPlus;
		public int zoomOut = (int) UnityEngine.KeyCode.KeypadMinus;

		public float scrollSpeed = 20f;
		public float keyboardSpeed = 1f;
	}
}
