// Stand-in for the publisher's launcher overlay (both namespace roots that the game names): it shows nothing.
namespace GamesOperators.Launcher.Runtime.Interfaces
{
	public interface IAnalytics
	{
		void LogEvent(string eventCategory, string eventAction, string eventLabel, long value);
	}

	public interface ISteamworksProvider
	{
		bool OwnGame(string steamID);
		void OpenUrl(string url);
	}
}

namespace GamesOperators.Launcher.Runtime.Core
{
	internal static class LauncherCore
	{
	}
}

namespace GamesOperators.Launcher.Runtime
{
	using GamesOperators.Launcher.Runtime.Interfaces;

	public static class Launcher
	{
		// Returns whether the launcher was shown: never, here.
		public static bool Show(bool onExit, IAnalytics analytics, ISteamworksProvider steamworks)
		{
			UnityEngine.Debug.Log("Launcher: nothing to show");
			return false;
		}
	}
}

namespace BrinoNia.Launcher.Runtime
{
	using GamesOperators.Launcher.Runtime.Interfaces;

	public static class Launcher
	{
		public static bool Show(bool onExit, IAnalytics analytics, ISteamworksProvider steamworks)
		{
			return GamesOperators.Launcher.Runtime.Launcher.Show(onExit, analytics, steamworks);
		}
	}
}
