using com.drarezo.errorhandler;
using com.drarezo.operator112.util;
using com.drarezo.utilities.workshop.mods;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        /// <summary>
        /// The installed mods list of the Extras panel: its button shows a row a mod (a toggle that
        /// enables or disables it), its close button writes the disabled ones.
        /// </summary>
        static void BuildInstalledMods(GameObject extras)
        {
            var mods = Child(extras, "InstalledModsPanel").AddComponent<InstalledModsPanel>();
            var content = Child(mods.gameObject, "installedMods");
            content.SetActive(false);
            Set(mods, "content", content);
            Set(mods, "listParent", Child(content, "list").transform);
            Set(mods, "modPrefab", Tag<InstalledModTag>("InstalledModTag"));
            Set(mods, "activateBtn", Child(mods.gameObject, "modsBtn").AddComponent<Button>());
            Set(mods, "closeBtn", Child(content, "modsCloseBtn").AddComponent<Button>());
        }

        /// <summary>
        /// The error report window, shown by ShowReport: the player's description, the send and
        /// cancel buttons as the scene wires them, and the report endpoint from the settings.
        /// </summary>
        static void BuildErrorReport(ErrorHandler handler)
        {
            var window = Child(handler.gameObject, "ErrorReportCanvas");
            handler.UiCanvas = window;
            handler.SendButton = Child(window, "sendReportBtn").AddComponent<Button>();
            handler.SendButton.onClick.AddListener(handler.SendReport);
            handler.CancelButton = Child(window, "cancelReportBtn").AddComponent<Button>();
            handler.CancelButton.onClick.AddListener(handler.CancelReport);
            handler.ProblemDescription = Child(window, "ProblemDescription").AddComponent<InputField>();
            handler.WwwSendEndpoint = Config.instance.devConfig.webService.errorReportAddress;
            BlanksUnder(handler, window);
        }
    }
}
