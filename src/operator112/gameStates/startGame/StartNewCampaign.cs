/*
 * Starts a new campaign. InitializeManagement builds the level data from the starting districts
 * and adds a campaign record with a generated wife and daughter. It loads the campaign story
 * modules, plus the water set when that flag is on, and hands the data to the GameManager. It then
 * starts map generation and subscribes MapLoaded to the map's MapLoaded event, sends the welcome
 * mail, and may grant an achievement based on earlier campaign autosaves. When the map finishes,
 * MapLoaded loads the level data, releases scene activation with SceneLoadedHandler as the
 * callback, and activates the starting story modules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using LevelDataHelper = com.drarezo.operator112.gamelogic.LevelDataHelper;

namespace com.drarezo.operator112.gameStates.startGame
{
    public class StartNewCampaign : StartGameStrategy
    {
        /// <summary>
        /// Districts passed in as districtsData. They are used both to initialise the level data
        /// and as the bounds for map generation.
        /// </summary>
        private DistrictsData startingArea;
        /// <summary>
        /// Second district set, passed only to LevelDataHelper.Init.
        /// </summary>
        private DistrictsData startingData;
        private StoryModuleListData storyModuleList;
        private readonly MailGenerator mailGenerator = new MailGenerator();
        /// <summary>
        /// Base name of the built-in district JSON, also sent as the label of the analytics start
        /// event.
        /// </summary>
        private string cityFileName;

        /// <summary>
        /// Parses the story module XML here, passing the asset's name along with its text.
        /// </summary>
        public StartNewCampaign(string cityFileName, DistrictsData districtsData, DistrictsData startingData, TextAsset storyModuleXml)
        {
            this.startingArea = districtsData;
            this.startingData = startingData;
            this.cityFileName = cityFileName;
            this.storyModuleList = StoryModuleListData.FromXml(storyModuleXml.text, storyModuleXml.name);
        }

        /// <summary>
        /// Same as the other constructor, but takes a story module list that is already parsed.
        /// </summary>
        public StartNewCampaign(string cityFileName, DistrictsData districtsData, DistrictsData startingData, StoryModuleListData storyModuleList)
        {
            this.startingArea = districtsData;
            this.startingData = startingData;
            this.cityFileName = cityFileName;
            this.storyModuleList = storyModuleList;
        }

        public override void InitializeManagement()
        {
            Debug.Log("Starting new campaign");

            MonoBehaviourSingleton<GameStateManager>.instance.GaV4.LogEvent("StartType", "Campaign", cityFileName, 0);

            // The city file is read only to take its name for campaignCityName. For cityFileName
            // "X" the path is "<streamingAssetsPath>/BuiltinMaps/DistrictsData/X.json", and
            // File.ReadAllText throws if that file is missing.
            var path = String.Format("{0}/BuiltinMaps/DistrictsData/{1}.json", Application.streamingAssetsPath, cityFileName);
            var districtsData = File.ReadAllText(path);
            DistrictsData json = Serializer.ParseJsonFast<DistrictsData>(districtsData);

            var levelData = LevelDataHelper.Init(startingArea, startingData);
            LevelData rando = levelData;
            // Both family members share the player's surname and race. The daughter is built with
            // WithoutHat.
            rando.campaignData = new LevelData.CampaignData
            {
                isCampaignPlay = true,
                campaignCityName = json.name,
                wife = new PersonDetails.Builder().SetAge(PeopleEnums.Age.ADULT).SetGender(PeopleEnums.Sex.FEMALE).SetSurame(levelData.player.surname).SetRace(levelData.player.appearance.Race).Build(),
                daughter = new PersonDetails.Builder().SetAge(PeopleEnums.Age.TEEN).SetGender(PeopleEnums.Sex.FEMALE).WithoutHat().SetSurame(levelData.player.surname).SetRace(levelData.player.appearance.Race).Build()
            };
			// Difficulty comes from the static value last selected in the difficulty window, not
			// from a constructor argument.
			levelData.dificulty=operator112.UI.menu.playMenu.LevelDificultyWindow.DifficultySelected;

            // Runs before the new level data is registered with GameManager.
            GameSaves.DeleteAutosave(levelData);

            // ToList makes a new list, so the AddRange below does not modify
            // storyModuleList.storyModules.
            levelData.storyModulesList = storyModuleList.storyModules.ToList();
            if (DLCInfo.WATER)
            {
                levelData.waterSMadded = true;
                var waterStoryModuleList = StoryModuleListData.FromStreamingAssets(Singleton<Config>.instance.devConfig.storyModulesConfig.campaignWater.StoryModulesPath);
                levelData.storyModulesList.AddRange(waterStoryModuleList.storyModules);
            }

            MonoBehaviourSingleton<GameManager>.instance.SetLevelData(levelData);

            CityTileMap map = MonoBehaviourSingleton<GameManager>.instance.cityGameObject;
            map.Init(true);
            map.GenerateFromCityBounds(startingArea, levelData.spawnedPois);
            map.MapLoaded += MapLoaded;
            MailToSend welcomeMailToSend = Mails.WelcomeMail(levelData);
            // The mail gets 1 and the month of the day returned for duty 0.
            MailInstance welcomeMail = mailGenerator.GenerateMailInstance(welcomeMailToSend, 1, Singleton<Config>.instance.devConfig.timeCampaneConfig.GetDayFromDuty(0).Month); 
            
            LevelDataHelper.SendMails(new List<MailInstance> { welcomeMail });
            
            // Check if the player has more than 1 country's save
            if (levelData.districtsData.areas != null && levelData.districtsData.areas.Length > 0)
            {
                var currentCountry = levelData.districtsData.areas[0].country;
                var dataSaved = GameSaves.TryLoadSaveData();
                // Counts distinct valid countries among campaign autosaves, other than the current
                // one. For example, saves from A, A and B with current country A give a count of
                // 1, so the achievement is granted.
                var nrOfCountries = dataSaved.Where(s => s.isCampane && s.isAutoSave)
                    .Select(s => s?.country).Where(c => isValidCountry(c) && c != currentCountry).Distinct().Count();
                
                if (nrOfCountries >= 1)
                {
                    AchievementsGranter.GrantAchivIntern();
                }
            }
        }

        /// <summary>
        /// Rejects null, empty and GameSaves.UNKNOWN_DATA, so saves with missing country data never
        /// count toward the achievement.
        /// </summary>
        private bool isValidCountry(string country)
        {
            return !String.IsNullOrEmpty(country) && country != GameSaves.UNKNOWN_DATA;
        }

        /// <summary>
        /// Event handler for map completion. With the pandemic flag on, the pandemic campaign start
        /// module replaces the regular one. With the water flag on, the water start module is
        /// activated as well.
        /// </summary>
        private void MapLoaded(CityTileMap cityTileMap, CityData cityData, CityArea cityArea, GeoTile tile)
        {
            LevelDataHelper.Load();
            MonoBehaviourSingleton<SceneLoader>.instance.AllowSceneActivation(SceneLoadedHandler);
            
            if (DLCInfo.PANDEMIC == false)
            {
                var storyModuleName = Singleton<Config>.instance.devConfig.storyModulesConfig.campaign.StartModuleName;
                LevelDataHelper.ActivateStoryModule(storyModuleName);
            }
            else
            {
                var storyModuleName = Singleton<Config>.instance.devConfig.storyModulesConfig.campaignPandemic.StartModuleName;
                LevelDataHelper.ActivateStoryModule(storyModuleName);
            }
            
            if (DLCInfo.WATER)
            {
                LevelDataHelper.ActivateStoryModule(Singleton<Config>.instance.devConfig.storyModulesConfig.campaignWater.StartModuleName);

            }
            
        }

        /// <summary>
        /// Runs once the SceneLoader allows scene activation, and enters management deployment.
        /// </summary>
        private void SceneLoadedHandler()
        {
            MonoBehaviourSingleton<GameManager>.instance.StartInManagementDeployment(true);
        }
    }
}
