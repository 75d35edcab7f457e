/*
 * Starts a free game at a chosen career stage. InitializeManagement builds the level data with
 * fresh progress and the free-game story modules, adding the water, pandemic and zombie sets when
 * their flags are on. It records the duties implied by the stage, charges any career points spent
 * in the districts panel and sets the neighbour-district cost range. It then registers the data
 * and starts map generation with MapLoaded subscribed. The stage's welcome mail is sent if one is
 * configured, and the management UI is shown. When the map finishes, MapLoaded activates the
 * stage's extra story module and the free-game start module, and fills the team member shop. Both
 * stage lookups take the first configured milestone whose Type matches chosenCareerStage.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using LevelDataHelper = com.drarezo.operator112.gamelogic.LevelDataHelper;
using CareerStage = com.drarezo.operator112.util.CareerStage;
using com.drarezo.operator112.UI.menu.playMenu;

namespace com.drarezo.operator112.gameStates.startGame
{
    public class StartOnNewCityArea : StartGameStrategy
    {
        private DistrictsData startingArea;
        private DistrictsData startingData;
        /// <summary>
        /// Career stage the player picked. It drives the duty count, the welcome mail and the extra
        /// story module.
        /// </summary>
        private LevelData.CareerStage chosenCareerStage;
        private MailGenerator mailGenerator = new MailGenerator();

        public StartOnNewCityArea(DistrictsData districtsData, DistrictsData startingData, LevelData.CareerStage chosenCareerStage)
        {
            this.startingArea = districtsData;
            this.startingData = startingData;
            this.chosenCareerStage = chosenCareerStage;
        }


        public override void InitializeManagement()
        {
            // The analytics label is "<id> - <name>" of the first area, so startingArea must
            // contain at least one area.
            MonoBehaviourSingleton<GameStateManager>.instance.GaV4.LogEvent("StartType", "Free game", startingArea.areas[0].id + " - " + startingArea.areas[0].name, 0);
            var levelData = LevelDataHelper.Init(startingArea, startingData);
            // A free game always starts with new progress data, replacing whatever Init produced.
            levelData.progressData = new ProgressData();
            StoryModuleListData storyModuleData = StoryModuleListData.FromStreamingAssets(Singleton<Config>.instance.devConfig.storyModulesConfig.freegame.StoryModulesPath); 
            levelData.storyModulesList = storyModuleData.storyModules.ToList();
            if (DLCInfo.WATER)
            {
                levelData.waterSMadded = true;
                StoryModuleListData storyModuleDataWater = StoryModuleListData.FromStreamingAssets(Singleton<Config>.instance.devConfig.storyModulesConfig.freegameWater.StoryModulesPath);
                levelData.storyModulesList.AddRange(storyModuleDataWater.storyModules);
            }
            if (DLCInfo.PANDEMIC)
            {
                levelData.pandemicSMadded = true;
                StoryModuleListData storyModuleDataPandemic = StoryModuleListData.FromStreamingAssets(Singleton<Config>.instance.devConfig.storyModulesConfig.freegamePandemic.StoryModulesPath);
                levelData.storyModulesList.AddRange(storyModuleDataPandemic.storyModules);
            }
            if(DLCInfo.ZOMBIE)
            {
                levelData.lastSMadded = true;
                StoryModuleListData storyModuleDataLast = StoryModuleListData.FromStreamingAssets(Singleton<Config>.instance.devConfig.storyModulesConfig.freegameLastDuty.StoryModulesPath);
                levelData.storyModulesList.AddRange(storyModuleDataLast.storyModules);
            }

            // For example, SENIOR records 15 earlier duties and any stage without a case records
            // 0.
            levelData.dutiesFromStartingStage = PreviousDutiesBasedOnStage();
            // Runs after the full story module list is assembled, so any customisation sees the
            // DLC modules too.
            LevelDataHelper.StoryModuleCustomize(levelData);
            MonoBehaviourSingleton<GameManager>.instance.SetLevelData(levelData);

            // Points are charged only when the panel cost is positive and this is not campaign
            // play. After the cost is removed, the remaining balance is forced to 0. For example,
            // a cost of 5 removes 5 points and then any leftover points are cleared.
            if (DistrictsViewSelectPanel.CostInCareerPointsStatic > 0 && levelData.campaignData.isCampaignPlay == false)
            {
                Debug.Log($"UI.menu.districtsView.DistrictsViewSelectPanel.CostInCareerPointsStatic={DistrictsViewSelectPanel.CostInCareerPointsStatic}");
                Debug.Log($"UI.menu.districtsView.DistrictsViewSelectPanel.AvailablePointsStatic={DistrictsViewSelectPanel.AvailablePointsStatic}");
                LevelDataHelper.RemoveCareerPoints(DistrictsViewSelectPanel.CostInCareerPointsStatic);
                LevelDataHelper.SetCareerPoints(0);
            }

            levelData.DistictNeighberCostMin = DistrictsViewSelectPanel.DistictNeighberCostMin;
            // The maximum is never below the configured obligationNewDistrictLimit. For example, a
            // limit of 4 with a panel maximum of 2 gives 4.
            levelData.DistictNeighberCostMax = Mathf.Max(Singleton<Config>.instance.devConfig.game.careerPointsConfig.obligationNewDistrictLimit, DistrictsViewSelectPanel.DistictNeighberCostMax);

            CityTileMap map = MonoBehaviourSingleton<GameManager>.instance.cityGameObject;
            map.Init(true);
            map.GenerateFromCityBounds(startingArea, levelData.spawnedPois);
            map.MapLoaded += MapLoaded;

            
            // Null when no milestone matches or its welcome mail id is empty. In that case no mail
            // is sent.
            MailToSend welcomeMailToSend = GetWelcomeMailForStage(levelData);

            if (welcomeMailToSend != null)
            {
                MailInstance welcomeMail = mailGenerator.GenerateMailInstance(welcomeMailToSend, 1, Singleton<Config>.instance.devConfig.timeCampaneConfig.GetDayFromDuty(0).Month);
                LevelDataHelper.SendMails(new List<MailInstance> { welcomeMail });
            }

            MonoBehaviourSingleton<ManagementController>.instance.ShowManagementUI();
        }

        /// <summary>
        /// Resolves the welcome mail id of the matching milestone through Mails.MailFromId, or
        /// returns null.
        /// </summary>
        private MailToSend GetWelcomeMailForStage(LevelData levelData)
        {
            CareerStage[] milestones = Singleton<Config>.instance.devConfig.careerConfig.milestones;
            CareerStage stageConfig = milestones.Where(c => c.Type == chosenCareerStage).FirstOrDefault();
            if (stageConfig != null && string.IsNullOrEmpty(stageConfig.welcomeMail) == false)
            {
                return Mails.MailFromId(stageConfig.welcomeMail, levelData);
            }
            return null;
        }

        /// <summary>
        /// Event handler for map completion. The career extra module and the start module are
        /// activated only when the free-game start module name is set. The shop is populated in
        /// every case.
        /// </summary>
        private void MapLoaded(CityTileMap cityTileMap, CityData cityData, CityArea cityArea, GeoTile tile)
        {
            LevelDataHelper.Load();
            // StartInManagementDeployment runs once the scene loader allows activation.
            MonoBehaviourSingleton<SceneLoader>.instance.AllowSceneActivation(() =>
            {
                MonoBehaviourSingleton<GameManager>.instance.StartInManagementDeployment(true);
            });

            var storyModuleName = Singleton<Config>.instance.devConfig.storyModulesConfig.freegame.StartModuleName;
            if (string.IsNullOrEmpty(storyModuleName) == false)
            {
                // Activated before the start module, so the stage module is already active when
                // the start module begins.
                ActivateCareerStoryModules();
                LevelDataHelper.ActivateStoryModule(storyModuleName);
            }

            LevelDataHelper.PopulateTeamMemberShop();
        }

        /// <summary>
        /// Activates the milestone's extra story module if it names one. If no milestone matches
        /// the chosen stage, it only logs a warning.
        /// </summary>
        private void ActivateCareerStoryModules()
        {
            CareerStage[] milestones = Singleton<Config>.instance.devConfig.careerConfig.milestones;
            CareerStage stageConfig = milestones.Where(c => c.Type == chosenCareerStage).FirstOrDefault();
            if (stageConfig != null)
            {
                if (string.IsNullOrEmpty(stageConfig.extraStoryModule) == false)
                {
                    LevelDataHelper.ActivateStoryModule(stageConfig.extraStoryModule);
                }
            }
            else
            {
                Debug.LogWarningFormat("no career stage with id {0}", chosenCareerStage);
            }
        }

        /// <summary>
        /// MIDDLE gives 3 earlier duties, SENIOR and PRINCIPAL give 15, and every other stage gives
        /// 0.
        /// </summary>
        private int PreviousDutiesBasedOnStage()
        {
            switch (chosenCareerStage)
            {
                case LevelData.CareerStage.MIDDLE: return 3;
                case LevelData.CareerStage.SENIOR: return 15;
                case LevelData.CareerStage.PRINCIPAL: return 15;
                default: return 0;
            }
        }
    }
}
