/*
 * Starts a free game on a fixed group of districts taken from a built-in city map. It reads the
 * city's districts file from streaming assets, keeps only the listed districts, builds level data
 * with every progress flag set, loads the free-game story modules and starts generating the tile
 * map. Vehicle and gear unlocks and a welcome mail are applied straight after generation is
 * requested. Control comes back in MapLoaded once the tile map raises its load event, and that
 * handler finishes loading and starts the configured opening story module.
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
    public class StartWithMultipleDistricts : StartGameStrategy
    {
        public const string TEST_CITY_NAME = "warsaw";
        /// <summary>
        /// An instance field matched by exact string equality against each area's Name, so spelling
        /// and diacritics must match the districts file.
        /// </summary>
        public string[] TEST_CITY_DISTRICTS = new string[] { "Ochota", "Wola", "Śródmieście", "Mokotów", "Włochy" };

        /// <summary>
        /// Ids of the vehicles unlocked at start; an id with no matching vehicle in game content
        /// unlocks nothing.
        /// </summary>
        public static readonly string[] TEST_VEHICLES = new string[]
        {
            "ve_polcar",
            "ve_polvan",
            "ve_polheli",
            "ve_polbike",
            "ve_medvan",
            "ve_medtrans",
            "ve_medcar",
            "ve_firetruck",
            "ve_techtruck"
        };

        private MailGenerator mailGenerator = new MailGenerator();

        public override void InitializeManagement()
        {
            string districtsDataPath =
                $"{Application.streamingAssetsPath}/BuiltinMaps/DistrictsData/{TEST_CITY_NAME}.json";
            string districtsDataRaw = File.ReadAllText(districtsDataPath);
            DistrictsData districtsData = Serializer.ParseJsonFast<DistrictsData>(districtsDataRaw);

            // Copies the city's climate, position and incidents but keeps only the listed areas;
            // the areas keep the file's order, not the list's, and if no name matches the array is
            // empty.
            DistrictsData cityBounds = new DistrictsData
            {
                areas = districtsData.areas.Where(d => TEST_CITY_DISTRICTS.Contains(d.Name)).ToArray(),
                climate = districtsData.climate,
                lat = districtsData.lat,
                lon = districtsData.lon,
                countryIncidents = districtsData.countryIncidents
            };

            // Both the reduced bounds and the full city data go in, so the level knows the whole
            // city but plays only the chosen districts.
            LevelData level = LevelDataHelper.Init(cityBounds, districtsData);

            level.progressData = new ProgressData(true, true, true, true, true, true, true, true, true, true, true,
                LevelData.CareerStage.MIDDLE);

            StoryModuleListData storyModuleListData = StoryModuleListData.FromStreamingAssets(
                Singleton<Config>.instance.devConfig.storyModulesConfig.freegame.StoryModulesPath);
            level.storyModulesList = storyModuleListData.storyModules.ToList();

            // Level data must be set before the mail step below, because the duty start time is
            // read back from GameManager.instance.levelData.
            GameManager.instance.SetLevelData(level);
            CityTileMap cityTileMap = GameManager.instance.cityGameObject;
            cityTileMap.Init(true);
            cityTileMap.GenerateFromCityBounds(cityBounds, level.spawnedPois);
            cityTileMap.MapLoaded += MapLoaded;
            ManagementController.instance.ShowManagementUI();

            // Filters the content's vehicles by id, so a content set holding only ve_polcar and
            // ve_medvan of this list unlocks just those two.
            level.progressData.UnlockVehicles(Singleton<GameContent>.instance.GetAllVehicles().Where(v => TEST_VEHICLES.Contains(v.Id)).Select(v => v.Id).ToList());
            level.progressData.UnlockGears(Singleton<GameContent>.instance.GetAllGears());
            MailToSend mailToSend = Mails.WelcomeMail(level);
            // The welcome mail is built for the month of the duty start time at index 0.
            var mail = this.mailGenerator.GenerateMailInstance(mailToSend, 1,
                DutyDateUtil.GetDutyStartTime(0, GameManager.instance.levelData).Month);
            LevelDataHelper.SendMails(new[] { mail }.ToList());
        }

        private void MapLoaded(CityTileMap cityTileMap, CityData cityData, CityArea cityArea, GeoTile tile)
        {
            LevelDataHelper.Load();
            // Scene activation is handed to the scene loader, and the callback enters management
            // deployment when activation goes ahead.
            SceneLoader.instance.AllowSceneActivation(() =>
            {
                GameManager.instance.StartInManagementDeployment(true);
            });
            // The name is read from the current dev config; a null or empty name skips module
            // activation.
            string startModuleName = Singleton<Config>.instance.devConfig.storyModulesConfig.freegame.StartModuleName;
            if (!string.IsNullOrEmpty(startModuleName))
            {
                LevelDataHelper.ActivateStoryModule(startModuleName);
            }
        }
    }
}
