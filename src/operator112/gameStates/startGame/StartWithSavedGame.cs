/*
 * Resumes a saved game in the management view. The constructor keeps the saved level and sets the
 * mod scenario id from it. InitializeManagement applies pending neighbour-cost overrides, rebuilds
 * working level data from the save and may swap in a dev config stored in the save. A scenario
 * then has its career points reset, while any other game has all calls registered and DLC story
 * modules appended once per save. Map generation then starts, and MapLoaded finishes loading,
 * allows scene activation and activates the story module that InitializeManagement may have
 * chosen, which is the one piece of state passed between the two.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.utilities.workshop.mods;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace com.drarezo.operator112.gameStates.startGame
{
    public class StartWithSavedGame : StartGameStrategy
    {
        private LevelData savedGame;
        /// <summary>
        /// Set only when campaign water modules are appended during this load; otherwise it stays
        /// null and MapLoaded activates nothing.
        /// </summary>
        private string activateStoryModule;
        /// <summary>
        /// Only gates appending the last-duty modules, which also need the ZOMBIE DLC flag.
        /// </summary>
        private bool addLastSM;

        public StartWithSavedGame(LevelData levelData, bool addLastSM = false)
        {
            Debug.Log("StartWithSavedGame");
            this.savedGame = levelData;
            this.addLastSM = addLastSM;
            // The mod scenario id is set at construction, before InitializeManagement runs.
            ModsLoader.ScenarioId = levelData.modScenarioId;
        }

        public override void InitializeManagement()
        {
            Debug.Log("InitializeManagement");
            LevelData levelData = null;

            // A pending value from the districts view overrides the cost stored in the save;
            // without one the saved cost stays.
            if (DistrictsViewPanel.distictNeighberCostMinBase2.HasValue)
            {
                savedGame.distictNeighberCostMin = DistrictsViewPanel.distictNeighberCostMinBase2.Value;
            }

            if (DistrictsViewPanel.distictNeighberCostMaxBase2.HasValue)
            {
                savedGame.distictNeighberCostMax = DistrictsViewPanel.distictNeighberCostMaxBase2.Value;
            }

            // Both values are cleared after use so they apply to this load only and do not carry
            // into a later start.
            DistrictsViewPanel.distictNeighberCostMinBase2 = null;
            DistrictsViewPanel.distictNeighberCostMaxBase2 = null;
            // Produces the working level data through the out parameter; everything below edits
            // that object, not savedGame.
            LevelDataHelper.Init(savedGame, out levelData);

            GameManager.instance.SetLevelData(levelData);

            // Registers the save's unlocked gears with the game content, skipping ones already
            // present.
            Singleton<GameContent>.instance.AddGearsDistinct(LevelDataHelper.GetProgressData().unlockedGears);

            // Because devConfig is replaced here, before the story module paths below are read, a
            // save's custom config also decides which module files load. If parsing fails the
            // error is logged and the existing config stays.
            if (!string.IsNullOrEmpty(levelData.customConfig))
            {
                try
                {
                    Singleton<Config>.instance.devConfig =
                        Serializer.ParseObjectGraph<DevConfig>(levelData.customConfig);
                }
                catch (Exception e)
                {
                    Debug.LogError("error trying to load custom config: " + e.Message + e.StackTrace);
                }
            }

            // In a scenario only the first area in array order gets one career point and every
            // later area gets zero, so three areas become 1, 0, 0.
            if (levelData.isScenario)
            {
                bool first = false;
                foreach (DistrictBounds districtBounds in levelData.districtsData.areas)
                {
                    if (first) districtBounds.CareerPoints = 0;
                    else
                    {
                        first = true;
                        districtBounds.CareerPoints = 1;
                    }
                }
            }
            else
            {
                // Every call id returned by ScenarioConversations is added to the level's call
                // generator.
                ScenarioConversationsGenerationStrategy_AllCallsOnce gen = levelData.GetCallGenerator();
                List<string> m = ScenarioConversations.GetAllCallsIds(false);
                foreach (string e in m)
                {
                    gen.AddCall(e);
                }

                // Each DLC module set is appended once per save: the added flag is stored on the
                // level data, so later loads of the same save skip the block.
                if (DLCInfo.WATER && !levelData.waterSMadded)
                {
                    // Campaign play loads the campaign water set and records its start module for
                    // MapLoaded, while free play loads the free-game water set with no start
                    // module.
                    if (levelData.campaignData.isCampaignPlay)
                    {
                        levelData.waterSMadded = true;
                        StoryModuleListData storyModuleList = StoryModuleListData.FromStreamingAssets(
                            Singleton<Config>.instance.devConfig.storyModulesConfig.campaignWater
                                .StoryModulesPath);
                        levelData.storyModulesList.AddRange(storyModuleList.storyModules);
                        activateStoryModule = Singleton<Config>.instance.devConfig.storyModulesConfig.campaignWater
                            .StartModuleName;
                    }
                    else
                    {
                        levelData.waterSMadded = true;
                        StoryModuleListData storyModuleList = StoryModuleListData.FromStreamingAssets(
                            Singleton<Config>.instance.devConfig.storyModulesConfig.freegameWater.StoryModulesPath);
                        levelData.storyModulesList.AddRange(storyModuleList.storyModules);
                    }
                }

                if (DLCInfo.PANDEMIC && !levelData.pandemicSMadded)
                {
                    if (levelData.campaignData.isCampaignPlay)
                    {
                    }
                    else
                    {
                        // In free play the pandemic modules are appended and the flag is set.
                        levelData.pandemicSMadded = true;
                        StoryModuleListData storyModuleList = StoryModuleListData.FromStreamingAssets(
                            Singleton<Config>.instance.devConfig.storyModulesConfig.freegamePandemic
                                .StoryModulesPath);
                        levelData.storyModulesList.AddRange(storyModuleList.storyModules);
                    }
                }

                if (addLastSM && DLCInfo.ZOMBIE && !levelData.lastSMadded)
                {
                    if (levelData.campaignData.isCampaignPlay)
                    {
                    }
                    else
                    {
                        // Appended only when the caller asked for it through addLastSM, in free
                        // play.
                        levelData.lastSMadded = true;
                        StoryModuleListData storyModuleList = StoryModuleListData.FromStreamingAssets(
                            Singleton<Config>.instance.devConfig.storyModulesConfig.freegameLastDuty.StoryModulesPath);
                        levelData.storyModulesList.AddRange(storyModuleList.storyModules);
                    }
                }
            }


            CityTileMap cityTileMap = GameManager.instance.cityGameObject;
            // Water is spawned unless the level sets dontSpawnWater.
            cityTileMap.Init(!levelData.dontSpawnWater);
            // The map is built from the level's full districts data and the POIs recorded in
            // savedGame.
            cityTileMap.GenerateFromCityBounds(levelData.districtsData, savedGame.spawnedPois);
            cityTileMap.MapLoaded += MapLoaded;
            ManagementController.instance.ShowManagementUI();
        }

        private void MapLoaded(CityTileMap cityTileMap, CityData cityData, CityArea cityArea, GeoTile tile)
        {
            Debug.Log("!!!!!!!!!!MapLoaded!!!!!!!!!!!");
            LevelDataHelper.Load();
            SceneLoader.instance.AllowSceneActivation(() =>
            {
                GameManager.instance.StartInManagementDeployment(true);
            });
            if (!String.IsNullOrEmpty(activateStoryModule))
            {
                LevelDataHelper.ActivateStoryModule(activateStoryModule);
            }
        }
    }
}
