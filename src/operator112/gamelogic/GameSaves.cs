/*
 * Reads and writes game saves as JSON files in a Saves folder under Unity's persistent data path.
 * A save writes the level data to <name>.json through the Serializer. It then writes a
 * <name>.info.json summary used for listing, and finally offers the level's progress to a shared
 * globalProgress.json. That shared file is only replaced when the new progress has more unlocks or
 * the stored file can't be read. Scenario progress lives in scenarios.json. Autosave names are
 * built from the play mode, city area and difficulty, so repeated autosaves in the same mode, city
 * and difficulty reuse one file. Loading checks the district areas, can fall back to a backup file
 * when started from continue, and passes the data to the game state manager to start play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using LocalizationEditor;
using com.drarezo.utilities;
using com.drarezo.worldmaker;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.webservices;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.gameStates.startGame;
using com.drarezo.operator112.gamelogic.scenarios;
using Scenarios = com.drarezo.operator112.gamelogic.scenarios.Scenarios;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.playMenu;

namespace com.drarezo.operator112.gamelogic
{
	public class GameSaves
	{
		/// <summary>
		/// Placeholder written into a summary's city, country and region when the level has no
		/// district data or no areas.
		/// </summary>
		public static readonly string UNKNOWN_DATA = "?";

		private static string SAVE_DIRECTORY = "Saves";

		private static string savePrefix = "Save_";

		private static string SAVES_Slot = "slot";

		/// <summary>
		/// Backup file name inside the save folder; LoadSave offers to load it when a load started
		/// from continue fails.
		/// </summary>
		public static string SAVES_Bacup = "SaveBacupForTroublesLoadGameFromContinue.json";

		/// <summary>
		/// Set by Save to the path it last wrote; SaveTo has a parameter of the same name, which
		/// hides this field inside it.
		/// </summary>
		private static string savePath;

		/// <summary>
		/// Serialized text of the most recent successful SaveTo; it keeps its previous value when
		/// serialization throws, because the assignment never happens.
		/// </summary>
		public static string lastLevelDataSave;

		/// <summary>
		/// Builds a name from the first area's name plus the current local time as day, month,
		/// year, then hour, minute, second, so two saves in the same second share a name. With no
		/// district data it returns a fixed default name, so such saves overwrite each other.
		/// </summary>
		private static string GetSaveName()
		{
			LevelData levelData = MonoBehaviourSingleton<GameManager>.instance.levelData;
			if (MonoBehaviourSingleton<GameManager>.instance.levelData.districtsData == null)
			{
				return "default";
			}
			return levelData.districtsData.areas.First().Name + "_" + DateTime.Now.ToString("ddMMyyyy_HHmmss");
		}

		/// <summary>
		/// A null or empty name gets a generated one. Global progress is offered after the level
		/// save whether or not that save succeeded.
		/// </summary>
		public static void Save(string saveName = null, bool isAutoSave = false, string userSaveName = null)
		{
			Debug.Log("Save " + saveName);
			string saveDirectory = GetSaveDirectory();
			if (string.IsNullOrEmpty(saveName))
			{
				saveName = GetSaveName();
			}
			savePath = $"{saveDirectory}/{saveName}.json";
			SaveTo(savePath, saveName, isAutoSave, userSaveName);
			SaveGlobalProgress(MonoBehaviourSingleton<GameManager>.instance.levelData.progressData);
		}

		/// <summary>
		/// PrepareToSave and AfterToSave bracket the write only for autosaves. AfterToSave runs
		/// even when serialization throws, so the two calls always stay paired.
		/// </summary>
		public static void SaveTo(string savePath, string saveName, bool isAutoSave, string userSaveName)
		{
			LevelData levelData = MonoBehaviourSingleton<GameManager>.instance.levelData;
			if (isAutoSave)
			{
				levelData.PrepareToSave();
			}
			levelData.saveVersion = Vars.SAVE_VERSION;
			Debug.Log("GameSave.cs startSave levelData");
			bool saveSucceeded = true;
			try
			{
				Serializer.CreateNewFsSerializer();
				string callStack = "was error";
				try
				{
					// The current call stack is stored in the save as saveCreateBy, and the stack
					// from the previous save moves to saveCreateByPreLast, so each file records
					// which code paths wrote it and the save before it.
					callStack = new System.Diagnostics.StackTrace().ToString();
				}
				catch
				{
					Debug.LogError("error during new System.Diagnostics.StackTrace().ToString()");
				}
				if (levelData != null)
				{
					levelData.saveCreateByPreLast = levelData.saveCreateBy;
					levelData.saveCreateBy = callStack;
				}
				lastLevelDataSave = Serializer.SaveObjectGraphAndReturnString(savePath, levelData);
				long saveLength = 0L;
				if (lastLevelDataSave != null)
				{
					saveLength = lastLevelDataSave.Length;
				}
				Debug.Log("GameSave.cs SaveTo lastLevelDataSaveLength=" + saveLength);
			}
			catch (Exception exception)
			{
				Debug.Log("GameSave.cs catch");
				saveSucceeded = false;
				Debug.LogException(exception);
			}
			if (isAutoSave)
			{
				levelData.AfterToSave();
			}
			Debug.Log("GameSave.cs endSave levelData");
			// The summary is written only after successful serialization, so a failed save leaves
			// the previous .info.json in place.
			if (saveSucceeded)
			{
				UpdateSaveData(levelData, saveName, isAutoSave, userSaveName);
			}
		}

		/// <summary>
		/// Rebuilds the .info.json summary from an existing save file. If loading throws, levelData
		/// stays null and UpdateSaveData returns null without writing. On success the timestamp is
		/// the file's last write time rather than now.
		/// </summary>
		public static SavesData.SaveData TryReinitSaveData(string saveName, string userSaveName)
		{
			LevelData levelData = null;
			DateTime dateTime = DateTime.Now;
			string path = $"{GetSaveDirectory()}/{saveName}.json";
			try
			{
				levelData = Serializer.LoadObjectGraph<LevelData>(path);
				dateTime = File.GetLastWriteTime(path);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
			// The autosave flag is inferred from the name. Save_campaign_autosave_<city> and
			// Save_free_game_autosave_<id>_<difficulty> contain '_autosave_', while
			// Save_scenario_autosave has no trailing underscore and is not matched.
			return UpdateSaveData(levelData, saveName, saveName.Contains("_autosave_"), userSaveName, dateTime);
		}

		/// <summary>
		/// Writes a summary of the level to &lt;saveName&gt;.info.json next to the save and returns
		/// it. The folder is created before the null check, so it exists even when nothing is
		/// written. The timestamp is the given time's ticks, or the current time when time is null.
		/// </summary>
		private static SavesData.SaveData UpdateSaveData(LevelData levelData, string saveName, bool isAutoSave, string userSaveName, DateTime? time = null)
		{
			if (!Directory.Exists(GetSaveDirectory()))
			{
				Directory.CreateDirectory(GetSaveDirectory());
			}
			if (levelData == null)
			{
				Debug.LogWarning("Cannot update save with null level data");
				return null;
			}
			SavesData.SaveData saveData = new SavesData.SaveData();
			saveData.saveVersion = Vars.SAVE_VERSION;
			saveData.dlcFacilities = com.drarezo.utilities.dlc.DLCInfo.FACILITIES;
			saveData.dlcWater = com.drarezo.utilities.dlc.DLCInfo.WATER;
			saveData.dlcPandemic = com.drarezo.utilities.dlc.DLCInfo.PANDEMIC;
			saveData.dlcLast = com.drarezo.utilities.dlc.DLCInfo.ZOMBIE;
			saveData.dateTimestamp = ((!time.HasValue || !time.HasValue) ? DateTime.Now.Ticks : time.GetValueOrDefault().Ticks);
			saveData.dutyNumber = levelData.dutyNumber;
			saveData.fileName = saveName;
			// Counts as campaign only when campaign data exists and is marked as campaign play.
			saveData.isCampane = levelData.campaignData != null && levelData.campaignData.isCampaignPlay;
			saveData.isAutoSave = isAutoSave;
			saveData.isScenario = levelData.isScenario;
			saveData.saveName = userSaveName;
			// Without district data, lat and lon keep their defaults and only the city name gets
			// the placeholder.
			if (levelData.districtsData != null)
			{
				saveData.cityName = levelData.districtsData.LocalizedName;
				saveData.lat = levelData.districtsData.lat;
				saveData.lon = levelData.districtsData.lon;
			}
			else
			{
				saveData.cityName = UNKNOWN_DATA;
			}
			// Region, ISO code and country come from the first area only. With no areas, isoCode
			// is left unset while country and region get the placeholder.
			if (levelData.districtsData != null && levelData.districtsData.areas != null && levelData.districtsData.areas.Length > 0)
			{
				saveData.region = levelData.districtsData.areas[0].region;
				saveData.isoCode = levelData.districtsData.areas[0].isoCode;
				saveData.country = levelData.districtsData.areas[0].country;
			}
			else
			{
				saveData.country = UNKNOWN_DATA;
				saveData.region = UNKNOWN_DATA;
			}
			// This write is not wrapped in a try, so IO failures here reach the caller of SaveTo
			// or TryReinitSaveData.
			string json = Serializer.ObjectToJsonFast(saveData, true);
			string path = $"{GetSaveDirectory()}/{saveName}.info.json";
			File.WriteAllText(path, json);
			return saveData;
		}

		/// <summary>
		/// Starts with an empty list and lets PlayMenuPanelLoadGame.AddToSavedataFiles fill it from
		/// the save folder.
		/// </summary>
		public static List<SavesData.SaveData> TryLoadSaveData()
		{
			string saveDirectory = GetSaveDirectory();
			List<SavesData.SaveData> list = new List<SavesData.SaveData>();
			PlayMenuPanelLoadGame.AddToSavedataFiles(ref list, saveDirectory);
			return list;
		}

		/// <summary>
		/// Returns a new empty ProgressData when the file or the folder is missing. It returns null
		/// when the file exists but fails to deserialize, so callers must handle null.
		/// </summary>
		public static ProgressData LoadGlobalProgress()
		{
			ProgressData progressData = null;
			string saveDirectory = GetSaveDirectory();
			try
			{
				// Searches for the exact file name at the top level only; an exception here, such
				// as one for a missing folder, lands in the outer catch.
				string[] files = Directory.GetFiles(saveDirectory, "globalProgress.json", SearchOption.TopDirectoryOnly);
				if (files.Length > 0)
				{
					string[] array = files;
					foreach (string path in array)
					{
						try
						{
							progressData = Serializer.LoadObjectGraph<ProgressData>(path);
							Debug.Log("Loaded global progress successfully");
						}
						catch (Exception exception)
						{
							Debug.LogError("Unable to load global progress");
							Debug.LogException(exception);
						}
					}
				}
				else
				{
					progressData = new ProgressData();
					Debug.Log("No existing global progress file found");
				}
			}
			catch (Exception exception2)
			{
				Debug.LogError("Deleting save folder after turn on aplikation");
				Debug.LogException(exception2);
				progressData = new ProgressData();
				Debug.Log("No existing global progress file found");
			}
			return progressData;
		}

		/// <summary>
		/// Only saves progress that has strictly more unlocks than the file on disk, so a run with
		/// fewer unlocks never lowers global progress. Example: 5 local against 7 stored keeps the
		/// file. With no readable file, it always writes; a missing folder is made first.
		/// </summary>
		public static void SaveGlobalProgress(ProgressData progressData)
		{
			string saveDirectory = GetSaveDirectory();
			Directory.CreateDirectory(saveDirectory);
			ProgressData savedProgress = null;
			// These lookups and the writes below are not in a try, so IO errors reach the caller;
			// for Save that happens after the level save has already been written.
			string[] files = Directory.GetFiles(saveDirectory, "globalProgress.json", SearchOption.TopDirectoryOnly);
			if (files.Length > 0)
			{
				string[] array = files;
				foreach (string path in array)
				{
					try
					{
						savedProgress = Serializer.LoadObjectGraph<ProgressData>(path);
						Debug.Log("Loaded global progress successfully");
					}
					catch (Exception exception)
					{
						Debug.LogError("Unable to load global progress");
						Debug.LogException(exception);
					}
				}
			}
			if (savedProgress != null)
			{
				if (progressData.GetUnlockCount() > savedProgress.GetUnlockCount())
				{
					string progressPath = $"{saveDirectory}/globalProgress.json";
					Debug.Log("GameSave.cs startSave levelData");
					Serializer.CreateNewFsSerializer();
					Serializer.SaveObjectGraph(progressPath, progressData);
					Debug.Log("GameSave.cs endSave levelData");
					Debug.Log("Global progress file saved at " + progressPath);
				}
				else
				{
					Debug.Log("Global progress greater than local progress");
				}
			}
			else
			{
				string progressPath = $"{saveDirectory}/globalProgress.json";
				Debug.Log("GameSave.cs startSave levelData");
				Serializer.CreateNewFsSerializer();
				Serializer.SaveObjectGraph(progressPath, progressData);
				Debug.Log("GameSave.cs endSave levelData");
			}
		}

		/// <summary>
		/// Overwrites scenarios.json. Any exception is only logged as a warning, so the caller
		/// can't tell that progress was not stored.
		/// </summary>
		public static void SaveScenarioProgress(Scenarios.ScenariosProgress progress)
		{
			try
			{
				Serializer.SaveObjectGraph($"{GetSaveDirectory()}/scenarios.json", progress);
			}
			catch (Exception ex)
			{
				Debug.LogWarning("Error trying to save scenario progress - " + ex.Message);
			}
		}

		/// <summary>
		/// Follows the same pattern as LoadGlobalProgress: a missing file or folder gives a fresh
		/// object, but a file that fails to deserialize gives null.
		/// </summary>
		public static Scenarios.ScenariosProgress LoadScenarioProgress()
		{
			Scenarios.ScenariosProgress scenariosProgress = null;
			string saveDirectory = GetSaveDirectory();
			try
			{
				string[] files = Directory.GetFiles(saveDirectory, "scenarios.json", SearchOption.TopDirectoryOnly);
				if (files.Length > 0)
				{
					string[] array = files;
					foreach (string path in array)
					{
						try
						{
							scenariosProgress = Serializer.LoadObjectGraph<Scenarios.ScenariosProgress>(path);
							Debug.Log("Loaded scenarios progress successfully");
						}
						catch (Exception exception)
						{
							Debug.LogError("Unable to load scenarios progress");
							Debug.LogException(exception);
						}
					}
				}
				else
				{
					scenariosProgress = new Scenarios.ScenariosProgress();
					Debug.Log("No existing scenarios progress file found");
				}
			}
			catch (Exception exception2)
			{
				Debug.LogException(exception2);
				scenariosProgress = new Scenarios.ScenariosProgress();
				Debug.Log("No existing scenarios progress file found");
			}
			return scenariosProgress;
		}

		/// <summary>
		/// The path comes from GetAutosaveFieldName, so this deletes the autosave for whichever
		/// mode the given level is in; a missing file is ignored.
		/// </summary>
		public static void DeleteAutosave(LevelData levelData)
		{
			string autosavePath = GetAutosavePath(levelData);
			if (File.Exists(autosavePath))
			{
				File.Delete(autosavePath);
			}
		}

		public static string GetAutosaveFreeGameName()
		{
			return string.Format("{0}{1}", savePrefix, "free_game_autosave");
		}

		/// <summary>
		/// Builds the same path GetAutosavePath gives for a free game. For area id 7 the file is
		/// Save_free_game_autosave_7_&lt;difficulty name&gt;.json in the save folder.
		/// </summary>
		public static string GetAutosaveFreeGamePath(DistrictsData data, LevelData.Dificulty dificulty)
		{
			return $"{GetSaveDirectory()}/{savePrefix}{"free_game_autosave"}_{data.areas[0].id}_{dificulty}.json";
		}

		/// <summary>
		/// Campaign play is checked before scenario, so a campaign level that is also a scenario
		/// gets the campaign name. campaignData must not be null, and the free game branch needs at
		/// least one area.
		/// </summary>
		public static string GetAutosaveFieldName(LevelData levelData)
		{
			if (levelData.campaignData.isCampaignPlay)
			{
				return $"{savePrefix}campaign_autosave_{levelData.campaignData.campaignCityName}";
			}
			if (levelData.isScenario)
			{
				return $"{savePrefix}scenario_autosave";
			}
			return $"{savePrefix}{"free_game_autosave"}_{levelData.districtsData.areas[0].id}_{levelData.dificulty}";
		}

		public static string GetAutosavePath(LevelData levelData)
		{
			return $"{GetSaveDirectory()}/{GetAutosaveFieldName(levelData)}.json";
		}

		/// <summary>
		/// For slot 3 this gives Save_slot3, with no .json extension.
		/// </summary>
		public static string GetSaveFileFromSlot(int slot)
		{
			return savePrefix + SAVES_Slot + slot;
		}

		/// <summary>
		/// Picks the summary with the largest dateTimestamp among those that pass IsValid and
		/// returns its full .json path, or null when none pass.
		/// </summary>
		public static string GetLastSavePath()
		{
			List<SavesData.SaveData> list = TryLoadSaveData();
			List<SavesData.SaveData> list2 = list.Where((SavesData.SaveData s) => s.IsValid()).ToList();
			if (list2 == null || list2.Count() == 0)
			{
				return null;
			}
			SavesData.SaveData saveData = list2.OrderByDescending((SavesData.SaveData s) => s.dateTimestamp).First();
			return GetSaveDirectory() + "/" + saveData.fileName + ".json";
		}

		/// <summary>
		/// Counts every listed summary without the IsValid filter that GetLastSavePath applies, so
		/// this can be true while GetLastSavePath returns null.
		/// </summary>
		public static bool HasSave()
		{
			List<SavesData.SaveData> list = TryLoadSaveData();
			return list.Count > 0;
		}

		/// <summary>
		/// True only when this city's campaign autosave summary exists with the current save
		/// version; autosaves in an older format count as absent.
		/// </summary>
		public static bool HasCampaignAutosave(string cityFileName)
		{
			List<SavesData.SaveData> list = TryLoadSaveData();
			string autoSaveName = GetAutoSaveName(cityFileName);
			foreach (SavesData.SaveData item in list)
			{
				if (item.fileName == autoSaveName && item.saveVersion == Vars.SAVE_VERSION)
				{
					return true;
				}
			}
			return false;
		}

		public static string GetAutoSaveName(string cityFileName)
		{
			return $"{savePrefix}campaign_autosave_{cityFileName}";
		}

		public static string GetGlobalProgressName()
		{
			return "globalProgress.json";
		}

		public static string GetSAVESBacup()
		{
			return SAVES_Bacup;
		}

		public static string GetSaveSlot()
		{
			return SAVES_Slot;
		}

		public static string GetSavePrefix()
		{
			return savePrefix;
		}

		public static string GetSavePrefix2()
		{
			return savePrefix;
		}

		/// <summary>
		/// All save paths in this class are built on this folder and joined with '/'.
		/// </summary>
		public static string GetSaveDirectory()
		{
			return $"{Application.persistentDataPath}/{SAVE_DIRECTORY}";
		}

		public static string GetBacupFilePath()
		{
			return $"{GetSaveDirectory()}/{SAVES_Bacup}";
		}

		public static string CombinSaveDirectoryAndfieldName(string fildName)
		{
			return $"{GetSaveDirectory()}/{fildName}";
		}

		/// <summary>
		/// Waits until the end of the current frame before running the action; LoadSave uses it to
		/// let the popup hide before the backup load starts.
		/// </summary>
		private static IEnumerator WaitFrameAndInvokeAction(Action action)
		{
			yield return new WaitForEndOfFrame();
			action.Invoke();
		}

		/// <summary>
		/// Loads a save and switches to the managed gameplay state, or shows an error popup. A load
		/// counts as failed when deserialization throws, when the data, its district data or its
		/// areas array is null, or when any single area is null.
		/// </summary>
		public static void LoadSave(string path, Canvas canvasIfError, bool fromContinues = false)
		{
			LevelData levelData = null;
			bool loadFailed = false;
			try
			{
				levelData = Serializer.LoadObjectGraph<LevelData>(path);
			}
			catch (Exception exception)
			{
				loadFailed = true;
				Debug.LogException(exception);
			}
			bool nullAreas = false;
			if (!loadFailed && levelData != null && levelData.districtsData != null)
			{
				bool nullAreaFound = false;
				if (levelData.districtsData.areas != null)
				{
					DistrictBounds[] areas = levelData.districtsData.areas;
					for (int i = 0; i < areas.Length; i++)
					{
						if (areas[i] == null)
						{
							nullAreaFound = true;
							break;
						}
					}
				}
				if (nullAreaFound)
				{
					Debug.LogError("Have in levelData.districtsData.areas Null in Save not load Save");
					nullAreas = true;
				}
			}
			bool loadGame = true;
			// On failure the continue flag is cleared and the method returns after showing a
			// popup, since loadGame stays false. A backup is offered only for a load from continue
			// when the backup file exists.
			if (loadFailed || levelData == null || levelData.districtsData == null || levelData.districtsData.areas == null || nullAreas)
			{
				PlayMenuPanelMain.FomContinue = false;
				loadGame = false;
				Debug.Log("Show window fail LoadBuckup");
				bool backupExists = File.Exists(GetBacupFilePath());
				if (backupExists && fromContinues)
				{
					PopUpWindow.CreatePopUpWindow(canvasIfError, LEManager.Get("text.descriptions.Sory Load Fail do you want Load Backup Save"), delegate
					{
						// Runs after LoadSave has returned, so it changes the captured locals and
						// starts the gameplay state itself. The backup is accepted if it has
						// district data; its areas are not checked for null as the main save's
						// are.
						Action action = delegate
						{
							bool backupFailed = false;
							try
							{
								Debug.Log("Show window fail try Load Bacup");
								levelData = Serializer.LoadObjectGraph<LevelData>(GetBacupFilePath());
								loadGame = true;
							}
							catch (Exception exception3)
							{
								backupFailed = true;
								Debug.LogException(exception3);
							}
							if (levelData == null || levelData.districtsData == null)
							{
								loadGame = false;
							}
							// The error popup appears only when reading the backup throws; a
							// backup that loads as null or without districts starts nothing and
							// shows nothing.
							if (backupFailed)
							{
								PopUpWindow.CreatePopUpWindow(canvasIfError, LEManager.Get("text.descriptions.Sory fail on load Save"), delegate
								{
									Debug.Log("Show window fail to Load Backuup");
								}, null, null, "Yes", null);
							}
							if (loadGame)
							{
								MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(new StartWithSavedGame(levelData, false), true, "GameplayTest"));
							}
						};
						PopUpWindow.Hide();
						MonoBehaviourSingleton<CoroutineRunner>.instance.StartCoroutine(WaitFrameAndInvokeAction(action));
					}, null, null, "Yes", "No");
				}
				else
				{
					if (!backupExists && fromContinues)
					{
						Debug.Log("Bacup not exist");
					}
					if (fromContinues)
					{
						Debug.Log("FailLoad Save show popup");
					}
					PopUpWindow.CreatePopUpWindow(canvasIfError, LEManager.Get("text.descriptions.Sory fail on load Save"), delegate
					{
						Debug.Log("Show window fail loadGame click ok");
					}, null, null, "Yes", null);
				}
			}
			// A version mismatch is only logged, and loading goes ahead.
			if (levelData != null && levelData.saveVersion != Vars.SAVE_VERSION)
			{
				Debug.LogError("SaveVersion is levelData.saveVersion=" + levelData.saveVersion + "probly you change SavesInfo");
			}
			if (!loadGame)
			{
				return;
			}
			// With the ZOMBIE DLC on, a free game save whose lastSMadded is false asks the player
			// first: Yes starts StartWithSavedGame with true, No with false. campaignData must not
			// be null here.
			if (com.drarezo.utilities.dlc.DLCInfo.ZOMBIE && !levelData.lastSMadded && !levelData.campaignData.isCampaignPlay && !levelData.isScenario)
			{
				PopUpWindow.CreatePopUpWindow(canvasIfError, LEManager.Get("text.descriptions.LoadGamePopupLastSM"), delegate
				{
					MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(new StartWithSavedGame(levelData, true), true, "GameplayTest"));
				}, delegate
				{
					MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(new StartWithSavedGame(levelData, false), true, "GameplayTest"));
				}, null, "Yes", "No");
			}
			else
			{
				MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(new StartWithSavedGame(levelData, false), true, "GameplayTest"));
			}
		}
	}
}
