/*
 * Keeps the single owner of the current GameState, which survives scene loads, and picks the first
 * state at startup. Start reads the inspector startOption and builds a MainMenuState, a
 * ManagementState wrapping one of several start strategies, or no state at all. SetNewCampaign
 * builds a one-district campaign from a city JSON in streaming assets. SetState is where states
 * are swapped: it runs exit on the old state, then onStateChange, then enter on the new one.
 * InitializeSingleton also spawns the analytics object and stamps it with the build version.
 */
using System;
using System.IO;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.gameStates.startGame;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.build;
using com.drarezo.utilities.dlc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace com.drarezo.operator112.managers_
{
    public class GameStateManager : MonoBehaviourSingleton<GameStateManager>
    {
        // Choose one of these to load instantly at game start
        // Use it for testing your states
        public enum StartOption
        {
            StartOnMainMenu, 
            StartWithoutChoosingCity,
            StartOnRandomDistrict,
            StartNewCampaign,
            StartWithMultipleDistricts,
            StartCustom,
            StartSavedGame,
            /// <summary>
            /// With this option the menu camera is switched off and no state is set, so other code
            /// must set the state.
            /// </summary>
            DontStart, //state manager will never call SetState from start()
        }
        
        public StartOption startOption;
        public CustomStartData customStartData;
        public TextAsset storyModulesXml;
        public TextAsset savedGame;
        public DLCContainer dlcs;
        
        private GameState currentState;
        /// <summary>
        /// Starts as a no-op delegate so SetState can invoke it without a null check.
        /// </summary>
        public Action<GameState> onStateChange = (state) => { };

        public GoogleAnalyticsV4 GaV4 { get; private set; }
        
        protected override void Awake()
        {
            // DontDestroyOnLoad only applies to root objects, so the object is detached from any
            // parent first.
            transform.parent = null;
            DontDestroyOnLoad(this);
            base.Awake();
            //Trigger Config singleton instance
            var triggerConfigSingleton = Config.instance;
        }
        
        private void Start()
        {
            // A state that was already set before Start, for example by another component's Awake,
            // is left in place.
            if (currentState == null)
            {
                switch (startOption)
                {
                    case StartOption.StartOnMainMenu:
                        SetState(new MainMenuState());
                        break;
                    case StartOption.StartWithoutChoosingCity:
                        SetState(new ManagementState(new StartWithoutChoosingCity(), false, SceneManager.GetActiveScene().name));
                        break;
                    case StartOption.StartOnRandomDistrict:
                        SetState(new LoadRandomDistrictState());
                        break;
                    case StartOption.StartNewCampaign:
                        SetNewCampaign();
                        break;
                    case StartOption.StartWithMultipleDistricts:
                        SetState(new ManagementState(new StartWithMultipleDistricts(), true, SceneManager.GetActiveScene().name));
                        break;
                    case StartOption.StartCustom:
                        SetState(new ManagementState(new CustomStart(customStartData), false, "GameplayTest"));
                        break;
                    case StartOption.StartSavedGame:
                        // The text of savedGame is parsed as a LevelData object graph, and the
                        // game starts from it in the GameplayTest scene.
                        var ld = Serializer.ParseObjectGraph<LevelData>(savedGame.text);
                        SetState(new ManagementState(new StartWithSavedGame(ld), false, "GameplayTest"));
                        break;
                    case StartOption.DontStart:
                        CameraManager.instance.MenuCamera.gameObject.SetActive(false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }            
        }

        private void SetNewCampaign()
        {
            var cityName = "warsaw";
            var cityDistrict = "Ochota";
            // E.g. for "warsaw" this reads
            // <streamingAssetsPath>/BuiltinMaps/DistrictsData/warsaw.json; File.ReadAllText throws
            // if the file is absent.
            var path = string.Format("{0}/BuiltinMaps/DistrictsData/{1}.json", Application.streamingAssetsPath, cityName);
            var json = File.ReadAllText(path);
            var fullCityData = Serializer.ParseJsonFast<DistrictsData>(json);
            
            // Only the areas named Ochota are kept as the playable city; fullCityData is passed
            // alongside unchanged.
            var singleDistrictAsCityData = new DistrictsData
            {
                areas = fullCityData.areas.Where(d => d.Name == cityDistrict).ToArray(),
                climate = fullCityData.climate,
                lat = fullCityData.lat,
                lon = fullCityData.lon,
                countryIncidents = fullCityData.countryIncidents,
            };

            StartNewCampaign state;
            // An empty story modules path in the dev config means the modules come from the
            // storyModulesXml asset; otherwise they are loaded from that path in streaming assets.
            if (string.IsNullOrEmpty(Config.instance.devConfig.storyModulesConfig.campaign.StoryModulesPath))
            {
                state = new StartNewCampaign(cityName, singleDistrictAsCityData, fullCityData, instance.storyModulesXml);
            }
            else
            {
                var storyModulesStreamingAssets = StoryModuleListData.FromStreamingAssets(Config.instance.devConfig.storyModulesConfig.campaign.StoryModulesPath);
                state = new StartNewCampaign(cityName, singleDistrictAsCityData, fullCityData, storyModulesStreamingAssets);
            }
            
            SetState(new ManagementState(state, false, "GameplayTest"));
        }

        /// <summary>
        /// Passing null exits the old state and leaves none, without raising onStateChange.
        /// </summary>
        public void SetState(GameState newState)
        {
            if (currentState != null)
            {
                currentState.OnStateExit();
            }
            currentState = newState;
            if (currentState != null)
            {
                // Listeners see the new state before its OnStateEnter runs.
                onStateChange(currentState);
                currentState.OnStateEnter();
            }
        }

        public GameState CurrentState
        {
            get { return currentState; }
        }
        
        /// <summary>
        /// Returns true only when a load is issued, that is when the active scene has a different
        /// name or reload is set. Unity carries out the load on the next frame.
        /// </summary>
        public bool LoadScene(string sceneName, bool reload = false)
        {
            if (SceneManager.GetActiveScene().name != sceneName || reload)
            {
                Debug.LogError("133GameStateManager sceneName=+" + sceneName);
                SceneManager.LoadScene(sceneName);
                return true;
            }

            return false;
        }

        protected override void InitializeSingleton()
        {
            base.InitializeSingleton();
            
            string version = VersionCloudBuild.SHORT_VERSION;
            // An empty build version falls back to "1.1".
            if (string.IsNullOrEmpty(version))
            {
                version = "1.1";
            }
            
            // bundleVersion is assigned before the spawned object is activated.
            var ga4 = Instantiate(Resources.Load<GameObject>("OperatorGAv4"));
            GaV4 = ga4.GetComponent<GoogleAnalyticsV4>();
            GaV4.bundleVersion = version;
            ga4.SetActive(true);
        }
    }
}
