/*
 * Wraps Steamworks for the launcher. OwnGame returns false whenever Steam is not initialized, and
 * OpenUrl uses the Steam overlay or, without Steam, the system browser.
 */
using Steamworks;
using GamesOperators.Launcher.Runtime.Interfaces;
using UnityEngine;

namespace com.drarezo.operator112.utils 
{

	public class SteamworksProvider : ISteamworksProvider {
		public bool OwnGame(string steamID)
		{
			if(SteamManager.Initialized) {
				var AppId = new AppId_t(uint.Parse(steamID));
				if (SteamApps.BIsSubscribedApp(AppId)) { 
					return true;
				}
			}
			return false;
		}

		public void OpenUrl(string url) {
			if(SteamManager.Initialized) {
				SteamFriends.ActivateGameOverlayToWebPage(url);
			} else {
				// open in webbrowser
				Application.OpenURL(url);
			}
		}
	}
}
