/*
 * Lists saved games as SavedGameTag entries in a scroll viewport, for loading or, when
 * isSaveNotLoad is set, for saving. The panel works inside the play menu or on its own with just a
 * SceneLoader, so most actions check playMenu for null and fall back to the scene loader. Activate
 * rebuilds the entries from GameSaves.TryLoadSaveData, newest first, and Deactivate destroys them.
 * AddToSavedataFiles scans a folder and builds one SaveData per save file, from its info file,
 * from a reinit, or from placeholder data. The entries call back into this panel for globe
 * preview, flags and loading.
 */
namespace com.drarezo.operator112.UI.menu.playMenu
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using gamelogic;
	using UnityEngine;
	using worldmaker;
	using static gamelogic.SavesData;
	using UnityEngine.U2D;
	using utilities.extensions;
	using com.drarezo.utilities.dlc;
	using com.drarezo.utilities.SceneLoader;
	using com.drarezo.operator112.managers_;
	using com.drarezo.utilities;
	using com.drarezo.operator112.updates;
	using com.drarezo.operator112.gameStates;
	using com.drarezo.operator112.gameStates.startGame;
	using Debug = UnityEngine.Debug;


	public class PlayMenuPanelLoadGame : PlayMenuPanel
	{
		#region Fields
		[SerializeField]
		private GameObject viewportConent;
		
		[SerializeField]
		private SavedGameTag savedGameTag;

		[SerializeField]
		private GameObject searchingBar;

		/// <summary>
		/// In save mode a "create new save" entry is put first, the entries receive the scene
		/// loader, and Back closes the save window instead of the load window.
		/// </summary>
		[SerializeField]
		private bool isSaveNotLoad;

		[SerializeField]
		private SpriteAtlas countriesFlags;

		[SerializeField]
		private Sprite defaultFlag;
		[SerializeField]
		private SceneLoader sceneLoader;
		/// <summary>
		/// This holds the most recent list: LoadFiles points it at the loaded list, and GetSaves
		/// replaces it with a fresh scan.
		/// </summary>
		private List<SaveData> listSaveDataVerifiedFieldExists = new List<SaveData>();


		#endregion Fields
		
		#region Methods
		public override void Activate(PlayMenuPanel openedBy = null)
		{
			base.Activate(openedBy);
			LoadFiles();

			if (this.playMenu != null)
			{
				this.playMenu.CenterOnEarth();
				this.playMenu.CenterOnScreen();
			}
		}
		
		public override void Deactivate()
		{
			base.Deactivate();
			viewportConent.transform.RemoveAllChildren();
			
			if (this.playMenu != null)
			{
				this.playMenu.HideLoadBtn();
			}
		}
		
		private void LoadFiles()
		{
			var saveDataVerifiedFieldExists = GameSaves.TryLoadSaveData();

			listSaveDataVerifiedFieldExists.Clear();
			listSaveDataVerifiedFieldExists = saveDataVerifiedFieldExists;

			// x and y are swapped in the comparison, so the order is descending: a timestamp of
			// 200 sorts before 100.
			listSaveDataVerifiedFieldExists.Sort((x, y) => y.dateTimestamp.CompareTo(x.dateTimestamp));

			if (this.isSaveNotLoad)
			{
				var newInstance = Instantiate(savedGameTag.gameObject, viewportConent.transform);
				// The new-save entry takes the current level's localized city name, so level data
				// must be available whenever save mode opens.
				SaveData saveData = new SaveData() { createNewSave = true, cityName = LevelDataHelper.GetLevelData().districtsData.LocalizedName };
				newInstance.GetComponent<SavedGameTag>().Init(saveData, this, this.sceneLoader);
			}

			foreach ( SaveData meta in listSaveDataVerifiedFieldExists )
			{
				var newInstance = Instantiate(savedGameTag.gameObject, viewportConent.transform);
				// Only save mode hands the scene loader to the entries; load entries get null.
				if ( this.isSaveNotLoad )
				{
					newInstance.GetComponent<SavedGameTag>().Init(meta, this, this.sceneLoader);
				}
				else
				{
					newInstance.GetComponent<SavedGameTag>().Init(meta, this, null);
				}
			}
		}



		/// <summary>
		/// Returns list of saved games.
		/// </summary>
		/// <returns>List of SaveData</returns>
		public List<SaveData> GetSaves()
		{
			// The directory is created when absent, so the scan runs on an existing folder and
			// returns an empty list for a fresh install.
			var basePath = GameSaves.GetSaveDirectory();
			if ( !Directory.Exists(basePath) )
			{
				Directory.CreateDirectory(basePath);
			}

			listSaveDataVerifiedFieldExists = new List<SaveData>();
			AddToSavedataFiles(ref listSaveDataVerifiedFieldExists, basePath);

			return listSaveDataVerifiedFieldExists;
		}

		public static void AddToSavedataFiles(ref List<SaveData> listSaveDataVerifiedFieldExists, string saveDirectoryPath)
		{
			Dictionary<string, SaveData> dictExistsCities = new Dictionary<string, SaveData>();
			if ( !Directory.Exists(saveDirectoryPath) )return;
			// Only top-level .json files are considered. A file counts as a save when its name
			// starts with the save prefix and does not end with .info.json, and globalProgress
			// files are skipped before that test.
			string[] jsonFiles = Directory.GetFiles(saveDirectoryPath, "*.json", SearchOption.TopDirectoryOnly);
			foreach ( string itmJsonFiles in jsonFiles )
			{
				var newFileName = Path.GetFileName(itmJsonFiles);

				// ignore global progress file
				if ( newFileName.StartsWith("globalProgress") ) continue;
				if ( newFileName.StartsWith(GameSaves.GetSavePrefix()) && !newFileName.EndsWith(".info.json") )
				{
					SaveData metaBase = null;
					// next try from info file
					string pathToInfoFile = itmJsonFiles.Replace(".json", ".info.json");
					if ( File.Exists(pathToInfoFile) )
					{
						try
						{
						string jsonData = File.ReadAllText(pathToInfoFile);
						metaBase = Serializer.ParseJsonFast<SaveData>(jsonData);
						}
						catch ( Exception ex )
						{
							Debug.LogException(ex);
							Debug.LogError("Could not load save info file " + pathToInfoFile);
							metaBase = null;
              }
					}

					// somebody might deleted info file or it does not exists do reinit it
					if ( metaBase == null )
					{
						try
						{
						// When there is no usable info file, the metadata is rebuilt from the save
						// name without its extension, and any exception is logged and treated as
						// null.
						metaBase = GameSaves.TryReinitSaveData(Path.GetFileNameWithoutExtension(newFileName), null);
						}
						catch ( Exception ex )
						{
							Debug.LogException(ex);
							Debug.LogError("Could not reinit save info file " + pathToInfoFile);
							metaBase = null;
              }
					}

					// something went reely bad lets register this save with some blank data
					if ( metaBase == null )
					{
						Debug.LogWarning("ther exits json file that not exits in SaveDataInfo");
						// The placeholder is flagged problemWhenRead. Its fileName strips the
						// directory, ".json" and backslashes: with directory C:\saves,
						// C:\saves\slot1.json becomes \slot1.json, then \slot1, then slot1.
						metaBase = new SaveData() { saveVersion = Vars.SAVE_VERSION, dlcFacilities = DLCInfo.FACILITIES, dlcWater = DLCInfo.WATER,
							dlcPandemic = DLCInfo.PANDEMIC, dlcLast = DLCInfo.ZOMBIE, lat = 0, lon = 0, region = "???", country = "???", dutyNumber = 0,
							problemWhenRead = true, fileName = itmJsonFiles.Replace(saveDirectoryPath, string.Empty).Replace(".json", string.Empty).Replace(@"\", string.Empty) };
						Debug.Log("122 saveData.fileName=" + metaBase.fileName);
						// Using the file's last write time, or the current time if the file is
						// gone, gives the placeholder a timestamp that the descending sort can
						// place.
						DateTime dataFromFile = DateTime.Now;
						if ( File.Exists(itmJsonFiles) )
						{
							dataFromFile = File.GetLastWriteTime(itmJsonFiles);
						}
						metaBase.dateTimestamp = dataFromFile.Ticks;
					}

					// Each matching save file adds exactly one entry, whichever of the three
					// sources produced it.
					listSaveDataVerifiedFieldExists.Add(metaBase);
				}
			} // foreach ( string itmJsonFiles in jsonFiles )
		}

		public void ShowOnEarth(float lat, float lon)
		{
			if (this.playMenu != null)
			{
				this.playMenu.ShowOnEarth(lat, lon);
			}
		}

		public void ResetEarth()
		{
			if (this.playMenu != null)
			{
				this.playMenu.Earth.SetIdleState();
			}
		}

		/// <summary>
		/// Inside the play menu, loading is delegated. Standalone, it calls ChangeEscPopUpState
		/// twice in a row, clears static update state, and switches the state manager to a
		/// ManagementState that starts the saved game in the "GameplayTest" scene.
		/// </summary>
		public void LoadGame( LevelData levelData)
		{
			if ( this.playMenu != null )
			{
				this.playMenu.LoadGame( levelData);
			}
			else
			{
				this.sceneLoader.ChangeEscPopUpState();
				this.sceneLoader.ChangeEscPopUpState();

				UpdateSystem.CleanStatic();
				MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(new StartWithSavedGame(levelData,false), true, "GameplayTest"));
			}
		}

		public Sprite GetCountryFlagSprite(string iso)
		{
			// The flag is looked up in the atlas by ISO code, and a missing sprite falls back to
			// defaultFlag.
			var flagSprite = this.countriesFlags.GetSprite(iso);
			if ( flagSprite == null )
				return defaultFlag;

			return flagSprite;
		}

		public override void Back()
		{
			// Inside the play menu this uses base navigation; standalone it closes the window that
			// matches the mode, and with neither present nothing happens.
			if( this.playMenu != null )
			{
				base.Back();
			}
			else if( this.sceneLoader != null )
			{
				if ( !isSaveNotLoad )
				{
					this.sceneLoader.CloseLoadGame();
				}
				else
				{
					this.sceneLoader.CloseSaveWindow();
				}
			}

		}

		void Start()
		{
			AssaignButtonBack();
		}

		#endregion Methods
	}
}
