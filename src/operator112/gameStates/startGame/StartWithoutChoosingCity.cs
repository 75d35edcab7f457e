/*
 * Starts a free game on one district of a built-in city map. It reads the city's districts file,
 * keeps the single named district, builds level data with every progress flag set, loads the
 * free-game story modules and starts tile map generation. It then unlocks a fixed list of vehicles
 * and every gear, and sends a welcome mail only if one was generated. MapLoaded, run when the tile
 * map raises its load event, reloads the level, lets the scene activate into management deployment
 * and starts the configured opening story module.
 */
using System.IO;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.gameStates.startGame
{
    public class StartWithoutChoosingCity : StartGameStrategy
    {
        public const string TEST_CITY_NAME = "Warsaw";
        /// <summary>
        /// Compared by exact equality with each area's Name; if no area has this name the level
        /// starts with no areas.
        /// </summary>
        public const string TEST_CITY_DISTRICT = "Ochota";

        /// <summary>
        /// Ids of the vehicles unlocked at start; an id with no matching vehicle in game content
        /// unlocks nothing.
        /// </summary>
        public static readonly string[] TEST_VEHICLES = new string[]
        {
            "ve_polcar",
            "ve_polvan",
            "ve_polheli",
            "ve_medvan",
            "ve_medtrans",
            "ve_medcar",
            "ve_firetruck",
            "ve_techtruck",
            "ve_swatvan",
            "ve_polbike",
            "ve_horse",
            "ve_unmarked",
            "ve_speedcar"
        };

        private MailGenerator mailGenerator = new MailGenerator();

        public override void InitializeManagement()
        {
            string districtsDataPath =
                $"{Application.streamingAssetsPath}/BuiltinMaps/DistrictsData/{TEST_CITY_NAME}.json";
            string districtsDataRaw = File.ReadAllText(districtsDataPath);
            DistrictsData districtsData = Serializer.ParseJsonFast<DistrictsData>(districtsDataRaw);

            // Keeps the city's climate, position and incidents but only the area or areas named as
            // the test district.
            DistrictsData cityBounds = new DistrictsData
            {
                areas = districtsData.areas.Where(d => d.Name == TEST_CITY_DISTRICT).ToArray(),
                climate = districtsData.climate,
                lat = districtsData.lat,
                lon = districtsData.lon,
                countryIncidents = districtsData.countryIncidents
            };

            // The full city data is passed alongside the one-district bounds.
            LevelData level = LevelDataHelper.Init(cityBounds, districtsData);

            level.progressData = new ProgressData(true, true, true, true, true, true, true, true, true, true, true,
                LevelData.CareerStage.MIDDLE);

            StoryModuleListData storyModuleListData = StoryModuleListData.FromStreamingAssets(
                Singleton<Config>.instance.devConfig.storyModulesConfig.freegame.StoryModulesPath);
            level.storyModulesList = storyModuleListData.storyModules.ToList();
            
            // Must come before the mail step, which reads the duty start time from
            // GameManager.instance.levelData.
            GameManager.instance.SetLevelData(level);
            CityTileMap cityTileMap = GameManager.instance.cityGameObject;
            cityTileMap.Init(true);
            cityTileMap.GenerateFromCityBounds(cityBounds, level.spawnedPois);
            cityTileMap.MapLoaded += MapLoaded;
            ManagementController.instance.ShowManagementUI();

            // Filters content vehicles by id, so vehicles of this list that are missing from
            // content are silently skipped.
            level.progressData.UnlockVehicles(Singleton<GameContent>.instance.GetAllVehicles()
                .Where(v => TEST_VEHICLES.Contains(v.Id)).Select(v => v.Id).ToList());
            level.progressData.UnlockGears(Singleton<GameContent>.instance.GetAllGears());
            MailToSend mailToSend = Mails.WelcomeMail(level);
            // The mail is built for the month of the duty start time at index 0.
            var mail = this.mailGenerator.GenerateMailInstance(mailToSend, 1,
                DutyDateUtil.GetDutyStartTime(0, GameManager.instance.levelData).Month);
            // A null mail is only logged and nothing is sent, so the game starts without a welcome
            // mail.
            if (mail == null)
            {
                Debug.LogError("StartWithoutChoosingCityt mail is null");
            }
            else
            {
                LevelDataHelper.SendMails(new[] { mail }.ToList());
            }
        }

        private void MapLoaded(CityTileMap cityTileMap, CityData cityData, CityArea cityArea, GeoTile tile)
        {
            LevelDataHelper.Load();
            // Scene activation is deferred to the scene loader; the callback enters management
            // deployment when it proceeds.
            SceneLoader.instance.AllowSceneActivation(() =>
            {
                GameManager.instance.StartInManagementDeployment(true);
            });
            // The opening module name comes from the current dev config; a null or empty name
            // skips activation.
            string startModuleName = Singleton<Config>.instance.devConfig.storyModulesConfig.freegame.StartModuleName;
            if (!string.IsNullOrEmpty(startModuleName))
            {
                LevelDataHelper.ActivateStoryModule(startModuleName);
            }
        }
    }
}
