/*
 * Holds the game clock as static state: the current speed multiplier, the pause flag, the duty
 * length and the elapsed duty time. Every speed request goes through the single private
 * TimeSpeedProxy instance. Its TrySetTimeSpeed refuses a change while a conversation is open
 * (unless the target is ONE), in management view-only mode, or while changes are blocked. Its
 * SetTimeSpeed applies the change, saves the previous speed, raises TimeSpeedChanged and updates
 * Paused. Callers pair the methods: SetCallSpeed with SetPreCallSpeed, PauseGame with UnPauseGame,
 * and StopGame with UnStopGame.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic
{
    public class TimeController
    {
        // one game time second = ... evrth . seconds in real time
        [Obsolete("Use seconds and TimeSpeeds.One")] public const float GTS_TO_REAL_TIME = 5f;

		/// <summary>
		/// Owns the current speed; the outer static members read and write it through
		/// timeSpeedProxy.
		/// </summary>
		private class TimeSpeedProxy
		{
            private bool blockChangeTime;

			public float TimeSpeed {get; private set;}
			public TimeSpeeds CurrentTimeSpeed {get; private set;}

            public bool BlockChangeTime
            {
                get
                {
                    return blockChangeTime;
                }

                set
                {
                    Debug.Log("blockChangeTime value=" + value);
                    blockChangeTime = value;
                }
            }
            
			/// <summary>
			/// Guarded entry point used by every public speed setter except StopGame and
			/// UnStopGame. A request that fails a guard is only logged and dropped. A request whose
			/// multiplier equals the current one is also dropped, so repeating a request raises no
			/// event.
			/// </summary>
			public void TrySetTimeSpeed(TimeSpeeds speed)
			{
			    if (GameManager.instance != null
			        && GameManager.instance.incidentInfo.CallWindow.currentConv != null
			        && speed != TimeSpeeds.ONE)
			    {
			        Debug.Log("CAN'T CHANGE TIME SPEED DURING A CALL");
			        return;
			    }

                if (ManagementController.instance != null && ManagementController.instance.ViewOnlny)
                {
                     Debug.Log("cant change time speed on management viewonly mode");
                    return;
                }

                if (blockChangeTime)
                {
                    Debug.Log("CAN'T CHANGE TIME blockChangeTime");
                    return;
                }

				if(this.TimeSpeed != timeSpeedValues[speed])
				{
                    SetTimeSpeed(speed);
                }
			}
            
            /// <summary>
            /// Unguarded setter. On DUTY, a MANAGEMENT request or current value becomes TWO, so
            /// MANAGEMENT is never saved as the last speed there.
            /// </summary>
            public void SetTimeSpeed(TimeSpeeds speed)
            {               
                //time speed can not be "Managment" on duty
                if (GameManager.instance.GameMode == GameMode.DUTY)
                {
                    if (speed == TimeSpeeds.MANAGEMENT)
                    {
                        Debug.LogError("why speed is Managment on duty");
                        speed = TimeSpeeds.TWO;
                    }

                    if (CurrentTimeSpeed == TimeSpeeds.MANAGEMENT)
                    {
                        Debug.LogError("why CurrentTimeSpeed is Managment on duty");
                        CurrentTimeSpeed = TimeSpeeds.TWO;
                    }
                }

                // Pausing while already paused keeps lastTimeSpeed at the speed before the pause;
                // for example, TWO, then PAUSE, then PAUSE again still leaves TWO to restore.
                if (!(speed == TimeSpeeds.PAUSE && CurrentTimeSpeed == TimeSpeeds.PAUSE))
                    TimeController.lastTimeSpeed = CurrentTimeSpeed;
                this.CurrentTimeSpeed = speed;
                this.TimeSpeed = timeSpeedValues[speed];

                // Subscribers run before Paused is updated below, so they still see the old Paused
                // value.
                if (TimeSpeedChanged != null)
                {
                    TimeSpeedChanged(speed);
                }

                if (speed == TimeSpeeds.PAUSE)
                {
                    TimeController.Paused = true;
                }
                else
                {
                    TimeController.Paused = false;
                }

                Debug.LogFormat("Time speed set to {0}", speed);
            }
		}

		public static bool Paused { get; private set; }

		public static float TimeSinceDutyStart { get; private set; }

		public static float TimeSpeed { get { return timeSpeedProxy.TimeSpeed; } }
		public static float DutyTime { get; private set; }
		public static float DutyTimeLeft { get { return Math.Max(DutyTime - TimeSinceDutyStart, 0); } }
		/// <summary>
		/// A 0.02 s frame at FOUR (multiplier 20) advances game time by 0.4 s; at PAUSE it advances
		/// nothing.
		/// </summary>
		public static float GameTimeDelta { get { return Time.deltaTime * TimeSpeed; } }

		private static TimeSpeedProxy timeSpeedProxy = new TimeSpeedProxy();

		public enum TimeSpeeds
		{
			PAUSE     = 0,
			ONE       = 1,
			TWO       = 2,
			THREE     = 3,
			FOUR      = 4,
			FIVE      = 5,
			MANAGEMENT= 6
		};

		/// <summary>
		/// MANAGEMENT's multiplier is read from config once, when the static fields are
		/// initialized.
		/// </summary>
		private static Dictionary<TimeSpeeds, float> timeSpeedValues = new Dictionary<TimeSpeeds, float>()
		{
			{TimeSpeeds.PAUSE, 	0f},
			{TimeSpeeds.ONE,	1f},
			{TimeSpeeds.TWO,	5f},
			{TimeSpeeds.THREE,	10f},
			{TimeSpeeds.FOUR,	20f},
			{TimeSpeeds.FIVE,	300f},
		    {TimeSpeeds.MANAGEMENT, Singleton<Config>.instance.devConfig.game.managementSpeed}
		};

		/// <summary>
		/// Speed in effect before the most recent change; SetLastTimeSpeed and UnStopGame restore
		/// it.
		/// </summary>
		private static TimeSpeeds lastTimeSpeed;
		/// <summary>
		/// Saved by SetCallSpeed for SetPreCallSpeed.
		/// </summary>
		private static TimeSpeeds preCallSpeed = TimeSpeeds.ONE;

		/// <summary>
		/// True only strictly between 25% and 75% of DutyTime; for example, 300 of 600 seconds
		/// gives 0.5.
		/// </summary>
		public static bool IsInMidDuty() {
			if(TimeSinceDutyStart / DutyTime < 0.75f && TimeSinceDutyStart/ DutyTime > 0.25f) return true;
			return false;
		}

		public static void SetTimeSpeed1()
		{
			timeSpeedProxy.TrySetTimeSpeed(TimeSpeeds.ONE);
		}

		public static void SetTimeSpeed2()
		{
			timeSpeedProxy.TrySetTimeSpeed(TimeSpeeds.TWO);
		}

		public static void SetTimeSpeed3()
		{
			timeSpeedProxy.TrySetTimeSpeed(TimeSpeeds.THREE);
		}

		public static void SetTimeSpeed4()
		{
			timeSpeedProxy.TrySetTimeSpeed(TimeSpeeds.FOUR);
		}

		public static void SetTimeSpeed5()
		{
			timeSpeedProxy.TrySetTimeSpeed(TimeSpeeds.FIVE);
		}
	    
	    public static void SetDeploymentTimeSpeed()
	    {
		    timeSpeedProxy.TrySetTimeSpeed(TimeSpeeds.MANAGEMENT);
	    }

	    /// <summary>
	    /// When the level's difficulty sets noActivePause, the toggle does nothing; missing level
	    /// data counts as allowing pause.
	    /// </summary>
	    public static void TogglePause() {

            // noActivePause
	        LevelData levelData = LevelDataHelper.GetLevelData(); 
            bool noActivePause = false;

            if (levelData != null)
            {
                noActivePause = Singleton<Config>.instance.devConfig.game.dificultyConfig.GetDificulty(levelData.dificulty).noActivePause;
            }
            else
            {
                Debug.LogWarning("levelData == null");
            }

            if (!noActivePause)
            {
                if (Paused)
                    UnPauseGame();
                else
                    PauseGame();
            }
	    }

		public static void SetDutyTime(float time) {
			DutyTime = time;
		}

		public static void SetTimeSinceDutyStart(float time) {
			TimeSinceDutyStart = time;
		}

		public static void SetLastTimeSpeed() {
			timeSpeedProxy.TrySetTimeSpeed(lastTimeSpeed);
		}

		/// <summary>
		/// Stores the current speed before forcing ONE, which the call guard in TrySetTimeSpeed
		/// permits.
		/// </summary>
		public static void SetCallSpeed() {
			preCallSpeed = timeSpeedProxy.CurrentTimeSpeed;
			timeSpeedProxy.TrySetTimeSpeed(TimeSpeeds.ONE);
		}

		public static void SetPreCallSpeed() {
			timeSpeedProxy.TrySetTimeSpeed(preCallSpeed);
		}

        public static void SetBlockChangeTime(bool blockChangeTime)
        {
            timeSpeedProxy.BlockChangeTime = blockChangeTime;
        }

		public static void PauseGame()
		{
			timeSpeedProxy.TrySetTimeSpeed(TimeSpeeds.PAUSE);
		}

		/// <summary>
		/// Restores lastTimeSpeed only when currently paused, and through the guarded path, so a
		/// block or an open call can leave the game paused.
		/// </summary>
		public static void UnPauseGame() {
			if(timeSpeedProxy.CurrentTimeSpeed == TimeSpeeds.PAUSE)
				SetLastTimeSpeed();
		}

		/// <summary>
		/// Bypasses every guard in TrySetTimeSpeed, so it pauses even during a call or while
		/// changes are blocked.
		/// </summary>
		public static void StopGame() {
			timeSpeedProxy.SetTimeSpeed(TimeSpeeds.PAUSE);
		}

		public static void UnStopGame() {
			timeSpeedProxy.SetTimeSpeed(lastTimeSpeed);
		}

		public static Action<TimeSpeeds> TimeSpeedChanged;

		public static void VerifyHandlers()
		{
			VerifyEventHandlers.VerifyUnhooked(TimeSpeedChanged, "TimeSpeedChanged" );
		} 
	}
}
