/*
 * Before the first scene loads, this applies language, validation and scripting settings from the
 * config, starts several game subsystems, and hooks the scene-load, analytics-init and quit
 * callbacks. It learns whether the previous session exited cleanly by reading a saved flag, then
 * clears and saves that flag at once. Quit sets the flag back and saves it again, so a session
 * that ends without Quit leaves it false for the next launch. Once analytics is ready, version
 * checks run and their results are logged with the last exit status.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using LocalizationEditor;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.build;

namespace com.drarezo.operator112
{
  public class AppInit
  {
    /// <summary>
    /// Stays "unknown" until startup sets it to "clean" or "dirty"; it is the label sent with the
    /// LastExit event.
    /// </summary>
    private static string LastExitStatus = "unknown";
    private static bool steamVersionFault;
    private static bool exeCkFault;
    private static bool dlcFault;

    /// <summary>
    /// Unity calls this once before the first scene's objects load, so the config-driven settings
    /// are in place before any scene code reads them.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void OnBeforeSceneLoadRuntimeMethod()
    {
      LEManager.CurrentLocSet = Config.instance.playerConfig.preferredLanguage ?? CommonLanguages.EN_US;
      LEManager.ShowMissingKeys = Config.instance.devConfig.validation.showMissingLocalizationKeys;
      MembersSettings.Init();
      OnsiteLogic.Initialize();
      GameContent.instance.LoadAllTypes();
      FuncCall.VerificationLevel = Config.instance.devConfig.scriptingConfig.funcCallVerification;
      if (Config.instance.devConfig.debuggingConfig.VerifyEventHandlers)
        SceneManager.sceneLoaded += new UnityAction<UnityEngine.SceneManagement.Scene, LoadSceneMode>(VerifyEventHandlers.SceneChanged);
      GoogleAnalyticsV4.OnInit += new Action(AppInit.SendStartEvent);
      // The flag must be read before the next line clears it; it is saved as false right away so
      // any exit that skips Quit is reported as "dirty" next launch.
      LastExitStatus = Config.instance.playerConfig.wasCleanExit ? "clean" : "dirty";
      Config.instance.playerConfig.wasCleanExit = false;
      Config.instance.SavePlayerConfig();
      Application.quitting += new Action(AppInit.Quit);
    }

    /// <summary>
    /// Runs as the analytics init callback, so these events are sent only once analytics exists.
    /// </summary>
    private static void SendStartEvent()
    {
      AppInit.steamVersionFault = VersionValidator.CheckSteamVersion();
      AppInit.exeCkFault = VersionValidator.CheckExeChecksum();
      AppInit.dlcFault = VersionValidator.CheckFakeDlc();
      // Only the first two checks switch incident types into piracy mode; the DLC result is only
      // logged.
      if (AppInit.steamVersionFault || AppInit.exeCkFault)
        IncidentTypes.PiracyMode = true;
      GoogleAnalyticsV4.getInstance().LogEvent("LastExit", "Exit", AppInit.LastExitStatus, 1L);
      if (AppInit.steamVersionFault)
        GoogleAnalyticsV4.getInstance().LogEvent("VersionCheckFailed", "SteamVersion", string.Empty, 1L);
      if (AppInit.exeCkFault)
        GoogleAnalyticsV4.getInstance().LogEvent("VersionCheckFailed", "ExeCheck", string.Empty, 1L);
      if (!AppInit.dlcFault)
        return;
      GoogleAnalyticsV4.getInstance().LogEvent("VersionCheckFailed", "DlcCheck", string.Empty, 1L);
    }

    private static void Quit()
    {
      Config.instance.playerConfig.wasCleanExit = true;
      Config.instance.SavePlayerConfig();
    }
  }
}
