// Stand-in for UnityEngine's Application: the game's folders, platform, language, quitting and the log event.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        static string foundDataPath;

        // The Assets folder, found by walking up from the current directory, then from the
        // program's folder; GAME_ASSETS_PATH overrides both.
        public static string dataPath
        {
            get
            {
                string setting = Environment.GetEnvironmentVariable("GAME_ASSETS_PATH");
                if (!string.IsNullOrEmpty(setting))
                    return Path.GetFullPath(setting).Replace('\\', '/');
                if (foundDataPath == null)
                    foundDataPath = (FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppContext.BaseDirectory)
                        ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets")).Replace('\\', '/');
                return foundDataPath;
            }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        // GAME_PERSISTENT_DATA_PATH, else ~/.local/share/dispatcher-game; created on first use.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "dispatcher-game");
                path = Path.GetFullPath(path).Replace('\\', '/');
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static RuntimePlatform platform
        {
            // Always LinuxPlayer, whatever system the host runs on; Unity reports the platform the
            // player actually runs on.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && !culture.Equals(CultureInfo.InvariantCulture))
                    culture = culture.Parent;
                SystemLanguage language;
                return Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }

        // Raises quitting once and tells the host to stop running frames.
        public static void Quit()
        {
            if (Host.QuitRequested)
                return;
            Host.QuitRequested = true;
            if (quitting != null)
                quitting();
        }

        public static void OpenURL(string url)
        {
            // Only logs the address; Unity hands it to the system to open.
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
                handler(condition, stackTrace, type);
        }

        static string FindAssets(string start)
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "Assets");
                if (Directory.Exists(candidate))
                    return candidate;
            }
            return null;
        }
    }
}
