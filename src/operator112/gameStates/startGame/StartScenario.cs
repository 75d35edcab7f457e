/*
 * Starts a scenario. The constructor gives the first district 1 career point and every other
 * district 0, and records the mod scenario id when the scenario comes from a mod.
 * InitializeManagement replaces the dev config and loads level data from the scenario's file
 * provider, preferring the file for the chosen difficulty and falling back to the base file. It
 * fills in the scenario fields and story modules, resets autopatrolling, registers the data,
 * starts map generation with MapLoaded subscribed, and shows the management UI. MapLoaded
 * activates the scenario start module and any difficulty module, populates shops and checks for
 * new mails.
 */
using System;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.scenarios;
using Scenarios = com.drarezo.operator112.gamelogic.scenarios.Scenarios;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.utilities.workshop.mods;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using LevelDataHelper = com.drarezo.operator112.gamelogic.LevelDataHelper;

namespace com.drarezo.operator112.gameStates.startGame
{
    public class StartScenario : StartGameStrategy 
    {
        /// <summary>
        /// Base file names; LoadJson appends any difficulty suffix and ".json".
        /// </summary>
        public const string CONFIG_FILE = "devConfig";
        public const string DATA_FILE = "levelData";

        private DistrictsData districtsData;
        private Scenarios.ScenarioData scenarioData;

        public StartScenario(Scenarios.ScenarioData scenarioData, DistrictsData districtsData)
        {
            this.scenarioData = scenarioData;
            this.districtsData = districtsData;

            // Only the first area in iteration order is marked. For example, three areas end with
            // 1, 0 and 0 career points.
            bool firstAreaSet = false;
            foreach (DistrictBounds area in districtsData.areas)
            {
                if (firstAreaSet)
                {
                    area.CareerPoints = 0;
                }
                else
                {
                    firstAreaSet = true;
                    area.CareerPoints = 1;
                }
            }

            if (scenarioData.IsFromMod)
            {
                ModsLoader.ScenarioId = scenarioData.id;
            }
        }

        public override void InitializeManagement()
        {
            MonoBehaviourSingleton<GameStateManager>.instance.GaV4.LogEvent("StartType", "Scenario", scenarioData.id, 0);
           
			// Ends up holding the raw text of the last config file attempted, and is stored in
			// levelData.customConfig. It is empty if reading failed, and it keeps the text even if
			// parsing failed.
			string customMayor;
			if (scenarioData.Dificulty != null)
			{
			    customMayor = SetConfig(scenarioData.Dificulty.Value);
			}
			else
			{
			    // With no difficulty, only the base config is tried. If it cannot be loaded, the
			    // current devConfig is kept.
			    DevConfig baseConfig = LoadJson<DevConfig>(null, CONFIG_FILE, out customMayor);
			    if (baseConfig != null)
			    {
			        Singleton<Config>.instance.devConfig = baseConfig;
			    }
			}
			var levelData = LoadLevelData(scenarioData.Dificulty);
			
			// LevelDataHelper.ScenarioLevelData takes the district data and the loaded level data,
			// and its result replaces levelData.
			levelData = LevelDataHelper.ScenarioLevelData(districtsData, levelData);

			// Squad names are cleared unless the scenario asks to keep them.
			if (!scenarioData.dontOverrideUnitNames)
			{
			    foreach(var squad in levelData.squads)
			    {
			        squad.Name = null;
			    }
			}

			levelData.campaignData.campaignCityName = scenarioData.districtsData.name;
            levelData.progressData = new ProgressData(); 

            levelData.isScenario = true;
            levelData.scenarioId = scenarioData.id;

            // The game starts on day 1 of the scenario's month.
            levelData.monthFreeGameCustomize = scenarioData.month;
            levelData.dayFreeGameCustomize = 1;
            // Water spawning is turned off unless this is a water scenario.
            levelData.dontSpawnWater = !scenarioData.IsWaterScenario;

	        // scenarioDifficulty is left untouched when the scenario has no difficulty.
	        if (scenarioData.Dificulty!=null)
			    levelData.scenarioDifficulty = scenarioData.Dificulty.Value;

	        levelData.customConfig = customMayor;

            // The path is read from devConfig after it may have been replaced above, so the
            // scenario's own config chooses which story module file is loaded.
            StoryModuleListData scenarioStoryModuleListData =
                StoryModuleListData.FromText(scenarioData.filesProvider.GetText(Singleton<Config>.instance.devConfig.storyModulesConfig.sc.StoryModulesPath));

	        levelData.storyModulesList = scenarioStoryModuleListData.storyModules.ToList();

            if (scenarioData.IsFromMod)
            {
                levelData.modScenarioId = scenarioData.id;
            }
            // Autopatrolling is reset before the level data is registered.
            ReinitAutopatrolling(levelData);
            LevelDataHelper.StoryModuleCustomize(levelData);
            MonoBehaviourSingleton<GameManager>.instance.SetLevelData(levelData);

            CityTileMap map = MonoBehaviourSingleton<GameManager>.instance.cityGameObject;
            // The water flag is passed to map initialisation, unlike the other start types, which
            // always pass true.
            map.Init(scenarioData.IsWaterScenario);
            map.GenerateFromCityBounds(districtsData, levelData.spawnedPois);
            map.MapLoaded += MapLoaded;
            
            MonoBehaviourSingleton<ManagementController>.instance.ShowManagementUI();
        }

        private void MapLoaded(CityTileMap cityTileMap, CityData cityData, CityArea cityArea, GeoTile tile)
        {
            LevelDataHelper.Load();
            MonoBehaviourSingleton<SceneLoader>.instance.AllowSceneActivation(() =>
            {
                MonoBehaviourSingleton<GameManager>.instance.StartInManagementDeployment(true);
            });

            ActivateStoryModules();

            LevelDataHelper.PopulateShops();
            LevelDataHelper.CheckNewMails();
        }

        /// <summary>
        /// The difficulty module is activated after the scenario start module, and only when a
        /// difficulty is set and maps to a non-empty name.
        /// </summary>
        private void ActivateStoryModules()
        {
            LevelDataHelper.ActivateStoryModule(Singleton<Config>.instance.devConfig.storyModulesConfig.sc.StartModuleName);
            if (scenarioData.Dificulty != null)
            {
                string difficulty = DifficultyToStoryModule(scenarioData.Dificulty.Value);
                if (string.IsNullOrEmpty(difficulty) == false)
                {
                    LevelDataHelper.ActivateStoryModule(difficulty);
                }
            }
        }

        /// <summary>
        /// Only EASY, NORMAL and HARD have a module. Any other value gives an empty string, which
        /// the caller skips.
        /// </summary>
        private string DifficultyToStoryModule(LevelData.Dificulty difficulty)
        {
            switch (difficulty)
            {
                case LevelData.Dificulty.EASY: return Singleton<Config>.instance.devConfig.storyModulesConfig.scenarioEasy;
                case LevelData.Dificulty.NORMAL: return Singleton<Config>.instance.devConfig.storyModulesConfig.scenarioMid;
                case LevelData.Dificulty.HARD: return Singleton<Config>.instance.devConfig.storyModulesConfig.scenarioHard;
                default: return string.Empty;
            }
        }

		/// <summary>
		/// Tries the difficulty-specific config first, then the base config. devConfig is replaced
		/// only by a file that loads, and the returned text comes from the last attempt.
		/// </summary>
		private string SetConfig(LevelData.Dificulty difficulty)
        {
            string customMayor;
            DevConfig devConfig = LoadJson<DevConfig>(difficulty, CONFIG_FILE, out customMayor);
            if (devConfig != null)
            {
                Singleton<Config>.instance.devConfig = devConfig;
            }
            else
            {
                devConfig = LoadJson<DevConfig>(null, CONFIG_FILE, out customMayor);
                if (devConfig != null)
                {
                    Singleton<Config>.instance.devConfig = devConfig;
                }
            }
            return customMayor;
        }

        /// <summary>
        /// Tries the difficulty file, then the base file. If neither loads, it returns a new, empty
        /// LevelData, so the result is never null.
        /// </summary>
        private LevelData LoadLevelData(LevelData.Dificulty? dificulty)
        {
            string text;
            LevelData levelData = LoadJson<LevelData>(dificulty, DATA_FILE, out text);
            if (levelData != null)
            {
                return levelData;
            }
            levelData = LoadJson<LevelData>(null, DATA_FILE, out text);
            if (levelData != null)
            {
                return levelData;
            }
            return new LevelData();
        }

        /// <summary>
        /// NORMAL maps to "_medium", HARD maps to "_hard", and any other value maps to "_easy". For
        /// example, "levelData" with HARD reads "levelData_hard.json". Any exception from reading
        /// or parsing is logged and gives null. text is set to empty first, so it is empty if
        /// reading failed.
        /// </summary>
        private T LoadJson<T>(LevelData.Dificulty? difficulty, string fileBaseName, out string text)
            where T : class
        {
            text = string.Empty;
            string filename;
            if (difficulty != null)
            {
                switch (difficulty.Value)
                {
                    case LevelData.Dificulty.HARD:
                        filename = fileBaseName + "_hard";
                        break;
                    case LevelData.Dificulty.NORMAL:
                        filename = fileBaseName + "_medium";
                        break;
                    default:
                        filename = fileBaseName + "_easy";
                        break;
                }
            }
            else
            {
                filename = fileBaseName;
            }

            try
            {
                text = scenarioData.filesProvider.GetText(filename + ".json");
                T objectGraph = Serializer.ParseObjectGraph<T>(text);
                return objectGraph;
            }
            catch (Exception)
            {
                Debug.Log("no proper config file: " + filename);
            }
            return null;
        }

        /// <summary>
        /// Clears autoPatrollingSet on every squad in the level data.
        /// </summary>
        public void ReinitAutopatrolling(LevelData levelData)
        {
            foreach (var squad in levelData.squads)
            {
                squad.autoPatrollingSet = false;
            }
        }
    }
}
