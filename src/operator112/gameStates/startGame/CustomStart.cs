/*
 * Starts a management game from a CustomStartData asset. It reads the city's districts from a JSON
 * file under StreamingAssets, keeps only the chosen districts, and builds level data with the
 * asset's money and progress before generating the city map. Unlocks, the story module list and a
 * welcome mail are set up right away. Loading the level, allowing scene activation and activating
 * the story module wait until the map raises MapLoaded.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.worldmaker;
using System;
using System.IO;
using System.Linq;
using UnityEngine;


namespace com.drarezo.operator112.gameStates.startGame
{ 
    public class CustomStart : StartGameStrategy
    {
        CustomStartData customStartData;
        MailGenerator mailGenerator = new MailGenerator();


        public CustomStart(CustomStartData customStartData) 
        {
            this.customStartData = customStartData;
        }


 
        public override void InitializeManagement()
        {
            // For example, cityName "X" reads
            // streamingAssetsPath/BuiltinMaps/DistrictsData/X.json. A missing file makes
            // ReadAllText throw, and nothing here catches it.
            string filePath = string.Format("{0}/BuiltinMaps/DistrictsData/{1}.json", Application.streamingAssetsPath, customStartData.cityName);

            string jsonData = File.ReadAllText(filePath);

            
            DistrictsData districtsData = Serializer.ParseJsonFast<DistrictsData>(jsonData);

            // Areas are kept only when their Name appears in cityDistricts, so listed names absent
            // from the file are simply not matched. Climate, position and country incidents come
            // from the full data.
            DistrictsData districtsDataFiltered = new DistrictsData()
            {
                areas = districtsData.areas.Where(d => customStartData.cityDistricts.Contains(d.Name)).ToArray(),
                climate = districtsData.climate,
                lat = districtsData.lat,
                lon = districtsData.lon,
                countryIncidents = districtsData.countryIncidents
            };

            if (districtsDataFiltered.areas != null)
            {
                bool nullim = false;
                // A null area only produces an error log; initialization carries on regardless.
                foreach (var d in districtsDataFiltered.areas)
                {
                    if (d == null)
                    {
                        nullim = true;
                        break;
                    }
                }
                if (nullim)
                {
                    Debug.LogError("this is error why DistrictBounds is null Custom Start !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                }
            }
           

            // Init receives both the filtered and the full district data. Progress data and money
            // are then assigned from the asset.
            LevelData levelData = LevelDataHelper.Init(districtsDataFiltered, districtsData);
            levelData.progressData = customStartData.progressData;
            levelData.Money = customStartData.money;


            
            MonoBehaviourSingleton<GameManager>.instance.SetLevelData(levelData);
            {
                CityTileMap map = MonoBehaviourSingleton<GameManager>.instance.cityGameObject;
                map.Init(true);
                map.GenerateFromCityBounds(districtsDataFiltered, levelData.spawnedPois);
                // MapLoaded completes the start once the map reports that it has loaded.
                map.MapLoaded += MapLoaded;
                MonoBehaviourSingleton<ManagementController>.instance.ShowManagementUI();
                // Only game-content vehicles whose Id is listed in unlockedVehicles are unlocked,
                // and only when the asset's progress data allows vehicle swapping. When gear
                // swapping is allowed, every gear is unlocked.
                if(levelData.progressData.vehicleSwapUnlocked)
                    levelData.progressData.UnlockVehicles(Singleton<GameContent>.instance.GetAllVehicles().Where(v=>customStartData.unlockedVehicles.Contains( v.Id)).Select(v=> v.Id).ToList());
                if(levelData.progressData.gearSwapUnlocked)
                    levelData.progressData.UnlockGears(Singleton<GameContent>.instance.GetAllGears());
                TextAsset storyList = Resources.Load<TextAsset>("storyModules");
                StoryModuleListData moduleData = StoryModuleListData.FromXml(storyList.text, filePath);
                levelData.storyModulesList = moduleData.storyModules.ToList();

                MailToSend welcomeMail = Mails.WelcomeMail(levelData);
                // The welcome mail's month is taken from the start time of duty 0 for the level
                // data that was just set on GameManager.
                MailInstance mail = mailGenerator.GenerateMailInstance(welcomeMail, 1, DutyDateUtil.GetDutyStartTime(0, MonoBehaviourSingleton<GameManager>.instance.levelData).Month);
                LevelDataHelper.SendMails(new MailInstance[] { mail }.ToList());
                

            }
        }

        /// <summary>
        /// Runs after the map has loaded. It loads the level data, allows the pending scene to
        /// activate with a callback that starts management deployment, and then activates the
        /// asset's story module.
        /// </summary>
        private void MapLoaded(CityTileMap cityTileMap, com.drarezo.worldmaker.data.CityData cityData, com.drarezo.worldmaker.data.CityArea cityArea, GeoTile tile)
        {
            LevelDataHelper.Load();
            MonoBehaviourSingleton<SceneLoader>.instance.AllowSceneActivation(()=>MonoBehaviourSingleton<GameManager>.instance.StartInManagementDeployment(true));
            LevelDataHelper.ActivateStoryModule(customStartData.storyModule);
        }

    }
}
