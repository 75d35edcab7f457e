// Stand-in for Steamworks.NET's API classes: with no Steam client, nothing is owned and every call fails.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamApps
	{
		public static bool BIsSubscribedApp(AppId_t appID) { return false; }
		public static bool BIsDlcInstalled(AppId_t appID) { return false; }
	}

	public static class SteamUtils
	{
		public static bool IsOverlayEnabled() { return false; }
		public static string GetSteamUILanguage() { return string.Empty; }
	}

	public static class SteamFriends
	{
		public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) { }
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() { return false; }
		public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = false; return false; }
		public static bool SetAchievement(string pchName) { return false; }
		public static bool StoreStats() { return false; }
		public static bool SetStat(string pchName, int nData) { return false; }
		public static bool GetStat(string pchName, out int pData) { pData = 0; return false; }
	}

	public static class SteamUGC
	{
		/// <summary>
		/// Handle 0 is the value Steamworks.NET names SteamAPICall_t.Invalid, where the library
		/// returns a live call handle.
		/// </summary>
		public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) { return new SteamAPICall_t(0); }
		/// <summary>
		/// ulong.MaxValue is the library's UGCUpdateHandle_t.Invalid, so every item update here
		/// fails to start.
		/// </summary>
		public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) { return new UGCUpdateHandle_t(ulong.MaxValue); }
		public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { return false; }
		public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) { return false; }
		public static bool SetItemUpdateLanguage(UGCUpdateHandle_t handle, string pchLanguage) { return false; }
		public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { return false; }
		public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) { return false; }
		public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) { return false; }
		public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) { return false; }
		public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) { return new SteamAPICall_t(0); }
		public static int GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
		{
			punBytesProcessed = 0;
			punBytesTotal = 0;
			return 0;
		}
		public static uint GetNumSubscribedItems() { return 0; }
		public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) { return 0; }
		public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
		{
			punSizeOnDisk = 0;
			pchFolder = null;
			punTimeStamp = 0;
			return false;
		}
	}

	public class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate func;

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T> { func = func };
		}

		// No Steam client answers: the call is never completed.
		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
			{
				this.func = func;
			}
		}
	}

	/// <summary>
	/// Empty here, so there is no Create and no handler can be registered, unlike the library,
	/// whose Callback&lt;T&gt;.Create subscribes a handler that SteamAPI.RunCallbacks invokes.
	/// </summary>
	public class Callback<T>
	{
	}
}
