/*
 * Drives the play menu. Start resets menu audio and the cursor, initializes each panel with this
 * menu, opens the main panel and grants achievements for scenario medals earned on hard. One
 * PlayMenuPanel is current at a time: SetPanel deactivates it and activates the next, passing the
 * panel it came from, which Back later returns to. Panels record the player's choices here, and
 * StartGame or LoadGame turn them into a start strategy that becomes a new ManagementState in the
 * GameStateManager. Camera and globe requests are forwarded to the room camera, earth canvas and
 * globe.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using TMPro;

using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.earth;
using com.drarezo.operator112.gamelogic;
using static com.drarezo.operator112.gamelogic.SavesData;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.gamelogic.scenarios;
using Scenarios = com.drarezo.operator112.gamelogic.scenarios.Scenarios;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.gameStates.startGame;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class PlayMenu : MonoBehaviour
    {
        [SerializeField] private PanelContainer panels;
        [SerializeField] private MenuEarth earth;
        [SerializeField] private Canvas canvas;
        [SerializeField] private Button chooseCityBtn;
        [SerializeField] private Button loadGameBtn;
        [SerializeField] private MainMenuRoomCamera roomCamera;
        [SerializeField] private EarthCanvas earthCanvas;
        [SerializeField] private GlobeClicker globeClicker;
        [SerializeField] private SpriteAtlas countriesFlags;
        [SerializeField] private Sprite defaultFlag;
        public GlobeClicker GlobeClicker { get { return this.globeClicker; } }




        public PanelContainer Panels { get { return panels; } }
        public MenuEarth Earth {
            get {
                return this.earth;
            }
        }
        /// <summary>
        /// Set only through ShowDistricts; StartGame reads its name for analytics.
        /// </summary>
        public webservices.DistrictsData ChosenArea { get; private set; }	
        /// <summary>
        /// Set by the LevelData overload of ShowOnEarth and used by the parameterless LoadGame that
        /// is bound to the load button.
        /// </summary>
        public LevelData ChosenSave { get; private set; }
		/// <summary>
		/// A non-null scenario takes precedence over CampaignPlay in StartGame.
		/// </summary>
		public Scenarios.ScenarioData ChosenScenario { get; set; }


        private                  PlayMenuPanel currentPanel;
        public                   bool CampaignPlay;
        public                   LevelData.CareerStage ChosenCareerStage;
        public                   string cityFileName;


        private void Awake()
        {
        
        }

        private void Start()
        {
            MonoBehaviourSingleton<MenuAudio>.instance.SetMusicVolume(1f, false);
            MonoBehaviourSingleton<MenuAudio>.instance.SetBackgroundVolume(1f, false);
            MonoBehaviourSingleton<MenuAudio>.instance.UnPauseAmbient();
                        
            UserInput.SetCursorState(CursorLockMode.None, true);
            
            this.panels.campaignPanel.Init(this);
            this.panels.playMenuPanel.Init(this);
            this.panels.districtsViewPanel.Init(this);
            this.panels.searchPanel.Init(this);
            this.panels.loadGamePanel.Init(this);
            this.panels.extrasPanel.Init(this);
            this.panels.scenariosPanel.Init(this);
			// Passing null keeps whatever predecessor the panel already stored, which is unset on
			// the first opening.
			SetPanel(panels.playMenuPanel, null);
            
            ButtonAssignment.Assign(loadGameBtn, this.LoadGame);

            // Errors from the achievement check are only logged, so they do not propagate out of
            // Start.
            try
            {
                CheckScenarioAchievements();
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        public void CheckScenarioAchievements()
        {
            Scenarios.ScenariosProgress progress = GameSaves.LoadScenarioProgress();

            foreach (Scenarios.ScenarioMedal medal in progress.medals)
            {
                // Only medals earned on HARD grant the scenario achievement.
                if (medal.difficulty == LevelData.Dificulty.HARD)
                {
                    AchievementsGranter.GrantScenarioAchievement(medal.id);
                }
            }
        }

        public void PreviousPanel(PlayMenuPanel panelToOpen)
        {
            // Passes null as openedBy so going back keeps the target panel's own stored
            // predecessor; for example, after returning from districts to campaign, campaign's
            // back button still leads to the main panel.
            SetPanel(panelToOpen, null);
        }

        public void SetPanel(PlayMenuPanel panelToOpen, PlayMenuPanel openedBy)
        {
            // Deactivating first means the outgoing panel resets the globe clicker before the new
            // one opens.
            if(currentPanel != null)
            {
                currentPanel.Deactivate();
            }

            // A null target only closes the current panel and leaves currentPanel pointing at it.
            if(panelToOpen != null)
            {
                currentPanel = panelToOpen;
            
                currentPanel.Activate(openedBy);
            }
        }

        public void ShowOnEarth(LevelData levelData)
        {
            this.earth.ShowPlace(levelData.districtsData.lat, levelData.districtsData.lon, globeClicker);
            ChosenSave = levelData;
            // The load button is shown once a save has been chosen; HideLoadBtn hides it again.
            loadGameBtn.gameObject.SetActive(true);
        }

		public void ShowOnEarth(webservices.DistrictsData districtsData)
		{
            this.earth.ShowPlace(districtsData.lat, districtsData.lon, globeClicker);
		}

		public void ShowOnEarth(float lat, float lon)
        {
            this.earth.ShowPlace(lat, lon, globeClicker);
        }

        public List<SaveData> GetSaves()
        {
            // The cast requires the load-game slot to hold a PlayMenuPanelLoadGame; any other
            // PlayMenuPanel type throws InvalidCastException.
            PlayMenuPanelLoadGame loadGamePanel = (PlayMenuPanelLoadGame)panels.loadGamePanel;

            return loadGamePanel.GetSaves();
        }

        public void CenterOnScreen()
        {
            roomCamera.CenterOnScreen();
        }

        public void CenterOnEarth()
        {
            earthCanvas.ShowEarth();
        }

        public void CenterOnCity()
        {
            earthCanvas.HideEarth();
        }

        public void MakeIdle()
        {
            roomCamera.MakeIdle();
        }

        public void HideLoadBtn()
        {
            loadGameBtn.gameObject.SetActive(false);
        }

        public void ShowDistricts(webservices.DistrictsData districtsData)
        {
			// Null data leaves the chosen area and the current panel unchanged.
			if(districtsData == null)
			{
				return;
			}

			this.ChosenArea = districtsData;

            // The current panel becomes the districts panel's openedBy, so its back button returns
            // here.
            SetPanel(panels.districtsViewPanel, currentPanel);
		}

        public void LoadGame()
        {
			// Differs from the LevelData overload in passing false as the second ManagementState
			// argument.
			MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(new StartWithSavedGame(ChosenSave, false), false, "GameplayTest"));
        }

        public void LoadGame(LevelData levelData)
        {
            // When the ZOMBIE DLC flag is set, a free-game save (neither campaign nor scenario)
            // without lastSMadded asks the player first; the first callback passes true to
            // StartWithSavedGame and the second passes false.
            if (utilities.dlc.DLCInfo.ZOMBIE && !levelData.lastSMadded && !levelData.campaignData.isCampaignPlay && !levelData.isScenario)
            {
                PopUpWindow.CreatePopUpWindow(MonoBehaviourSingleton<utilities.SceneLoader.SceneLoader>.instance.SceneLoaderCanvas, LocalizationEditor.LEManager.Get("text.descriptions.LoadGamePopupLastSM"),
                    () => { MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(new StartWithSavedGame(levelData, true), true, "GameplayTest")); },
                    () => { MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(new StartWithSavedGame(levelData, false), true, "GameplayTest")); });
            }
            else
            {
                MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(new StartWithSavedGame(levelData, false), true, "GameplayTest"));
            }
        }

        public void StartGame(webservices.DistrictsData districtsData)
        {
            StartGameStrategy startingGameStrategy = null;

            // The checks run in order: scenario, then campaign, then free game on a new city area.
            if (this.ChosenScenario != null)
            {
                startingGameStrategy = new StartScenario(this.ChosenScenario, districtsData);
                // A scenario logs its own difficulty, while campaign and free game log the static
                // choice from LevelDificultyWindow.
                LogDifficultyLevel("scenario", this.ChosenScenario.Dificulty);
            }
            else if (this.CampaignPlay)
            {
                // Campaign and pandemic campaign differ only in which config path they read. An
                // empty path uses the GameStateManager's storyModulesXml; otherwise the list is
                // loaded from StreamingAssets at that path.
                if (!utilities.dlc.DLCInfo.PANDEMIC)
                {
                    if (string.IsNullOrEmpty(Singleton<Config>.instance.devConfig.storyModulesConfig.campaign.StoryModulesPath))
                    {
                        startingGameStrategy = new StartNewCampaign(this.cityFileName, districtsData, this.ChosenArea, MonoBehaviourSingleton<GameStateManager>.instance.storyModulesXml);
                    }
                    else
                    {
                        gamelogic.storyModules.StoryModuleListData storyModuleListData = gamelogic.storyModules.StoryModuleListData.FromStreamingAssets(Singleton<Config>.instance.devConfig.storyModulesConfig.campaign.StoryModulesPath);
                        startingGameStrategy = new StartNewCampaign(this.cityFileName, districtsData, this.ChosenArea, storyModuleListData);
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(Singleton<Config>.instance.devConfig.storyModulesConfig.campaignPandemic.StoryModulesPath))
                    {
                        startingGameStrategy = new StartNewCampaign(this.cityFileName, districtsData, this.ChosenArea, MonoBehaviourSingleton<GameStateManager>.instance.storyModulesXml);
                    }
                    else
                    {
                        gamelogic.storyModules.StoryModuleListData storyModuleListData = gamelogic.storyModules.StoryModuleListData.FromStreamingAssets(Singleton<Config>.instance.devConfig.storyModulesConfig.campaignPandemic.StoryModulesPath);
                        startingGameStrategy = new StartNewCampaign(this.cityFileName, districtsData, this.ChosenArea, storyModuleListData);
                    }
                }
                LogDifficultyLevel("campaign", LevelDificultyWindow.DifficultySelected);
            }
            else
            {
                startingGameStrategy = new StartOnNewCityArea(districtsData, this.ChosenArea, this.ChosenCareerStage);
                LogDifficultyLevel("free game", LevelDificultyWindow.DifficultySelected);
            }
            
            // Reads ChosenArea.name for every game type, so ChosenArea must already have been set
            // by ShowDistricts.
            utilities.metrics.AnalyticsAlphaEvents.LogChosenCity(ChosenArea.name);
            MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(startingGameStrategy, false, "GameplayTest"));
        }

        public void LogDifficultyLevel(string gameType, LevelData.Dificulty? dificulty)
        {
            // A missing difficulty is sent as the text null?, and the final value is always 0.
            MonoBehaviourSingleton<GameStateManager>.instance.GaV4.LogEvent("Chosen difficulty", gameType, dificulty.HasValue ? dificulty.Value.ToString() : "null?", 0);
        }

        public void Show()
        {
            canvas.gameObject.SetActive(true);
			this.earth.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.canvas.gameObject.SetActive(false); 
			this.earth.gameObject.SetActive(false);
        }

        public bool IsCurrentPanel(PlayMenuPanel playMenuPanel)
		{
			return currentPanel == playMenuPanel;
		}

        public Canvas GetPlayMenuCanvas()
        {
            return canvas;
        }

        public Sprite GetCountryFlagSprite(string iso)
        {
            // Looks up the flag by ISO code in the atlas and falls back to defaultFlag when no
            // sprite matches.
            Sprite flag = countriesFlags.GetSprite(iso);
            if (flag == null)
                return defaultFlag;
            else
                return flag;
        }
    }
}
