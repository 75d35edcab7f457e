/*
 * Finds call-dialog audio clips. GetAudioClip searches in this order: a matching custom call
 * folder, the two static maps, an mp3 file (Windows only) or an ogg file under the call's sounds
 * folder, Resources, and finally the DLC bundle's clip dictionary. Clips found with caching on go
 * into loadedClips. Misses go into listAudioClipNotInCashe, so a later uncached request returns at
 * once. GetAudioResponse wraps one dialog option and loads its clip lazily through
 * LoadDialogOptionFrom.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.General;
using com.drarezo.utilities.workshop.mods;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using Call911.General;

namespace com.drarezo.utilities
{
	internal class ResourcesLoader
	{
		private static NiceDictionary<string, AudioClip> loadedClips = new NiceDictionary<string, AudioClip>();
		private static NiceDictionary<string, AudioClip> listAudioClipNotInCashe = new NiceDictionary<string, AudioClip>();
		
		private static string[] tabSplit = { "/StreamingAssets/", "\\StreamingAssets\\" };

		public ResourcesLoader()
		{
		}

		public static int CountLoadedClip()
		{
			return loadedClips.Count;
		}

		public static int CountLoadedClipsOnEndDuty()
		{
			Debug.LogError("Not yet implemented problemwitch reference to AudioClip");
			return 0;
		}

		public static void ClearNoCacheClip()
		{
		}

		internal static AudioClip LoadDialogOptionFrom(string loadedFromPath, string callid, string optid)
		{
			AudioClip result = null;
			// Option files are named callid_optid; for example, call "12" and option "3" give
			// "12_3".
			var filename = string.Format("{0}_{1}", callid, optid);

			// The path "dlc" sends the lookup straight to the DLC bundle loader's dictionary and
			// skips the file search.
			if (loadedFromPath != "dlc")
			{
				// Loaded without caching, so misses are recorded in listAudioClipNotInCashe.
				result = ResourcesLoader.GetAudioClip(filename, loadedFromPath, false, false);
			}
			else if (MonoBehaviourSingleton<com.drarezo.operator112.utils.DlcBundleLoader>.instance && MonoBehaviourSingleton<com.drarezo.operator112.utils.DlcBundleLoader>.instance.dlcAudioClips.ContainsKey(filename))
			{
				result = MonoBehaviourSingleton<com.drarezo.operator112.utils.DlcBundleLoader>.instance.dlcAudioClips[filename];
			}
			return result;
		}

		internal static AudioClip Load911WhatsYourEmergency()
		{
			return Resources.Load<AudioClip>("Audio/Whats/911_what");
		}

		internal static AudioClip Load112WhatsYourEmergency()
		{
			return Resources.Load<AudioClip>("Audio/Whats/112_what");
		}

		internal static GetAudioResponse LoadDialogOptionFromGetAudioResponse(string loadedFromPath, string callid, string optid)
		{
			GetAudioResponse getAudioResponse = new GetAudioResponse(loadedFromPath, callid, optid);
			return getAudioResponse;
		}

		public static void CleanStatic()
		{
			// Unloads whatever the uncached map holds, then replaces the map with a fresh empty
			// one.
			foreach (KeyValuePair<string, AudioClip> keyValuePair in ResourcesLoader.listAudioClipNotInCashe)
			{
				Resources.UnloadAsset(keyValuePair.Value);
			}
			ResourcesLoader.listAudioClipNotInCashe.Clear();
			ResourcesLoader.listAudioClipNotInCashe = new NiceDictionary<string, AudioClip>();
		}

		public static bool AudioNotFromWWW(ref string pathwww, string loadedFromPath, string callid, string optid)
		{
			pathwww = string.Empty;

			var filename = string.Format("{0}_{1}", callid, optid);

			if (loadedFromPath != "dlc")
			{
				return ResourcesLoader.AudioNotFromWWW2(ref pathwww, filename, loadedFromPath, false);
			}
			return MonoBehaviourSingleton<com.drarezo.operator112.utils.DlcBundleLoader>.instance && MonoBehaviourSingleton<com.drarezo.operator112.utils.DlcBundleLoader>.instance.dlcAudioClips.ContainsKey(filename) && false;
		}

		/// <summary>
		/// Returns true when the filename is already in the map that matches cacheClip, or when a
		/// playable file exists. pathwww is set only in the file case, and an mp3 counts only on
		/// Windows player or editor.
		/// </summary>
		private static bool AudioNotFromWWW2(ref string pathwww, string filename, string loadedFromPath = null, bool cacheClip = true)
		{
			if (cacheClip && loadedClips.ContainsKey(filename))
			{
				return true;
			}
			else if (!cacheClip && listAudioClipNotInCashe.ContainsKey(filename))
			{
				return true;
			}

			var secondsAtStartPLayback = Time.realtimeSinceStartup;
			var filepath = string.IsNullOrEmpty(loadedFromPath) ? filename : loadedFromPath + "sounds/" + filename;

			var filepath2 = filepath + ".mp3";
			if (System.IO.File.Exists(filepath2))
			{
				if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
				{
					pathwww = filepath2;
					return true;
				}
			}

			filepath2 = filepath + ".ogg";
			if (System.IO.File.Exists(filepath2))
			{
				pathwww = filepath2;
				return true;
			}
			return false;
		}

		internal static AudioClip GetAudioClip(string filename, string loadedFromPath = null, bool cacheClip = true, bool modSearch = false)
		{
			// try to get from custom calls
			if (!string.IsNullOrEmpty(loadedFromPath) && !modSearch)
			{
				DirectoryInfo di = new DirectoryInfo(loadedFromPath);
				if (CustomCalls.calls.ContainsKey(di.Name))
				{
					var clip = GetAudioClip(filename, CustomCalls.calls[di.Name].FullName + "/", cacheClip, true);
					if (clip != null)
					{
						return clip;
					}
				}
			}

			if (cacheClip && loadedClips.ContainsKey(filename))
			{
				return loadedClips[filename];
			}
			else if (!cacheClip && listAudioClipNotInCashe.ContainsKey(filename))
			{
				return listAudioClipNotInCashe[filename];
			}

			var secondsAtStartPLayback = Time.realtimeSinceStartup;
			// For example, loadedFromPath "Calls/Fire/" and filename "12_3" give
			// "Calls/Fire/sounds/12_3", and the extensions are added below.
			var filepath = string.IsNullOrEmpty(loadedFromPath) ? filename : loadedFromPath + "sounds/" + filename;

			AudioClip result = null;
			string filepath2 = filepath + ".mp3";
			if (System.IO.File.Exists(filepath2))
			{
				if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
				{
					try
					{
						result = NAudioPlayer.FromMp3Data(System.IO.File.ReadAllBytes(filepath2));
					}
					catch (Exception e)
					{
						Debug.LogError("sound loading error: " + e);
					}
				}
			}
			
			if (result == null)
			{
				filepath2 = filepath + ".ogg";
				if (System.IO.File.Exists(filepath2))
				{
					var getUrlLoadPath = Serializer.GetFileURL(filepath2);
					WWW www = new WWW(getUrlLoadPath);
					// Blocks until the WWW request has finished, so the clip is ready when this
					// method returns.
					while (!www.isDone) { }
					result = www.GetAudioClip();
				}
				else
				{
					//load from resources
					var pathSong = filepath;
					// Keeps the part after the last StreamingAssets separator as a Resources path;
					// for example, ".../StreamingAssets/calls/a" becomes "calls/a". A path without
					// a separator is used whole.
					string[] paths = pathSong.Split(tabSplit, StringSplitOptions.None);

					if (paths.Length - 1 >= 0)
					{
						pathSong = paths[paths.Length - 1];
					}
					result = Resources.Load<AudioClip>(pathSong);
					if (result == null)
					{
						Debug.Log("audiClipnotExists filepath2=" + pathSong);
					}
				}
			}

			if (result == null)
			{
				result = Resources.Load<AudioClip>("calls/" + filename);
			}
			
			if (result == null  )
			{
				if (MonoBehaviourSingleton<com.drarezo.operator112.utils.DlcBundleLoader>.instance && MonoBehaviourSingleton<com.drarezo.operator112.utils.DlcBundleLoader>.instance.dlcAudioClips.ContainsKey(filename))
				{
					result = MonoBehaviourSingleton<com.drarezo.operator112.utils.DlcBundleLoader>.instance.dlcAudioClips[filename];
				}
			}

			if (result != null)
			{
				// The clip is renamed to the lookup key whatever source it came from.
				result.name = filename;

				if (cacheClip)
				{
					loadedClips.Add(filename, result);
				}
			}
			else
			{
				if (!listAudioClipNotInCashe.ContainsKey(filename))
				{
					// Misses inside a custom-call search are not recorded. Otherwise the outer
					// uncached search would hit the stored null at its map check and stop before
					// reaching the normal sources.
					if (!modSearch)
					{
						listAudioClipNotInCashe.Add(filename, result);
					}
				}
				else
				{
					Debug.LogError("listAudioClipNotInCashe contains key this is error");
				}
			}

			return result;
		}
	}

	public class GetAudioResponse
	{
		private string loadedFromPath;

		private string callid;

		private string optid;

		private AudioClip ac;

		private bool audioNotFromWWW;

		private WWW download;


		public GetAudioResponse(string loadedFromPath, string callid, string optid)
		{
			this.loadedFromPath = loadedFromPath;
			this.callid = callid;
			this.optid = optid;
			string pathResult = string.Empty;
			// Checks for a cached or on-disk file up front; the found path itself is not kept.
			this.audioNotFromWWW = ResourcesLoader.AudioNotFromWWW(ref pathResult, loadedFromPath, callid, optid);
			if (audioNotFromWWW)
			{
				Debug.LogError("not implemented");
			}
		}

		public AudioClip GetAudioClip()
		{
			// Loads on first call and keeps the clip. A null result is retried on the next call.
			if (ac == null)
			{
				ac = ResourcesLoader.LoadDialogOptionFrom(this.loadedFromPath, this.callid, this.optid);
			}
			if (ac != null)
			{
				return ac;
			}
			return null;
		}

		public void StartDowload(string filepath)
		{
		}

		public bool IsDone()
		{
			// True as soon as GetAudioClip has obtained a clip.
			if (ac != null)
			{
				return true;
			}

			return download != null && download.isDone;
		}
	}
}
