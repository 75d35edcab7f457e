/*
 * Keeps one canvas alive across scene changes and routes every scene switch through it. LoadScene
 * hands the work to a coroutine on the tips loader, and LoadSceneSimple hands it to the logo
 * loader. OnsceneLoaded reacts to Unity's sceneLoaded event by making single-mode scenes active,
 * unloading the previous one and treating the additive cutscene scene separately. Activation is
 * gated by IsLoading: AllowSceneActivation stores a callback and runs it at once when nothing is
 * loading, otherwise HideLoader runs it and raises OnSceneActivation with the duty number. The
 * same object runs the escape menu: slot panels, pausing, muting, call audio and whether saving is
 * offered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.errorhandler;
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.audio;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.gamelogic.scenarios.Events.PandemicEvents;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu;
using com.drarezo.operator112.UI.menu.districtsView;
using com.drarezo.operator112.UI.menu.options;
using com.drarezo.operator112.updates;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using LocalizationEditor;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using com.drarezo.utilities.pathfinding;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.UI.menu.playMenu;

namespace com.drarezo.utilities.SceneLoader
{
    /// <summary>
    /// The Canvas is read in Awake and passed to PopUpWindow.CreatePopUpWindow for the confirmation
    /// dialogs shown before leaving a duty.
    /// </summary>
    [RequireComponent(typeof(Canvas), typeof(CanvasScaler))]
    public class SceneLoader : MonoBehaviourSingleton<SceneLoader>
    {
        [SerializeField] TipsSceneLoader tipsLoader;
        [SerializeField] SimpleLogoLoader logoLoader;

        [SerializeField] Button exitGameBtn;
        [SerializeField] Button goToMenuBtn;
        [SerializeField] Button backBtn;
        [SerializeField] Button settingsBtn;
        [SerializeField] Button reportBugBtn;
        [SerializeField] Button loadGame;
        /// <summary>
        /// Besides opening the save panel, this button's child label is recoloured on every
        /// escape-menu toggle.
        /// </summary>
        [SerializeField] Button saveBtn;
        
        /// <summary>
        /// Label colour used when saving is not offered: outside management mode, or when the
        /// difficulty allows only autosaves.
        /// </summary>
        [SerializeField]
        private Color colorSaveBtnDisable;

        [SerializeField]
        private Color colorSaveBtnEnabel;

        /// <summary>
        /// Two independent blocking reasons are set on it in ChangeEscPopUpState: ReasonOnlyView by
        /// game mode and Reason3 by the difficulty's autosave-only flag.
        /// </summary>
        [SerializeField]
        private ButtonInteractableChange saveBtnInteractableChange;

        /// <summary>
        /// Hidden while a load or save slot panel is open and shown again when that panel closes.
        /// </summary>
        [SerializeField] GameObject popUp;

        [SerializeField]
        private GameObject saveButtonsWindowSlots;
        
        [SerializeField]
        private PlayMenuPanelLoadGame playMenuPanelLoadGame;
        
        [SerializeField]
        private PlayMenuPanelLoadGame playMenuPanelSaveGame;

        /// <summary>
        /// Root of the escape menu; its activeSelf after toggling decides whether
        /// ChangeEscPopUpState pauses or resumes.
        /// </summary>
        public GameObject escPopUp;

        Canvas sceneLoaderCanvas;
        [SerializeField] OptionsPanel optionsPanel;

        /// <summary>
        /// referans to options panel
        /// </summary>
        public OptionsPanel OptionsPanel => optionsPanel;

        /// <summary>
        /// Callback stored by AllowSceneActivation and invoked by HideLoader once loading finishes.
        /// </summary>
        Action activateFunc;
        /// <summary>
        /// The scene that was active before a single-mode load; it is unloaded after the new scene
        /// becomes active.
        /// </summary>
        Scene lastScene;
        /// <summary>
        /// Records whether time was already paused when the escape menu opened, so closing the menu
        /// does not resume a game that was paused for another reason.
        /// </summary>
        bool wasPaused;

        /// <summary>
        /// True from LoadScene(object) until HideLoader; LoadSceneSimple does not touch it.
        /// </summary>
        public bool IsLoading { get; private set; }

        /// <summary>
        /// While set, the next escape toggle closes the load slot panel instead of the menu.
        /// </summary>
        bool loadButtonsWindowSlotsOpen;
        
        /// <summary>
        /// While set, the next escape toggle closes the save slot panel instead of the menu.
        /// </summary>
        bool saveButtonsWindowSlotsOpen;

        /// <summary>
        /// Set by ODCleanStatic1All on its first call only.
        /// </summary>
        static DateTime dateTimeFirstTimeGameplay;
        /// <summary>
        /// Incremented on every ODCleanStatic1All call, so it is 1 after the first gameplay load.
        /// </summary>
        static int cleanStaticCount;
        
        public bool IsEscActive()
        {
            // activeInHierarchy is also false when a parent is inactive, unlike the activeSelf
            // checks used when toggling.
            return escPopUp.activeInHierarchy;
        }

        /// <summary>
        /// Action on scene activation
        /// int levelNumber
        /// </summary>
        public static event Action<int> OnSceneActivation;

        public Canvas SceneLoaderCanvas => sceneLoaderCanvas;
        public TipsSceneLoader TipsLoader => tipsLoader;

        public bool GameStopped { get; private set; }

        /// <summary>
        /// DontDestroyOnLoad keeps this canvas and its sceneLoaded subscription alive across every
        /// load. The buttons are wired here once. The tips loader is initialised with this
        /// instance.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);

            sceneLoaderCanvas = GetComponent<Canvas>();

            SceneManager.sceneLoaded += OnsceneLoaded;

            ButtonAssignment.Assign(exitGameBtn, ExitWithPopUpWindow);
            ButtonAssignment.Assign(goToMenuBtn, GoToMenu);
            ButtonAssignment.Assign(settingsBtn, optionsPanel.Activate);
            ButtonAssignment.Assign(backBtn, ChangeEscPopUpState);
            ButtonAssignment.Assign(reportBugBtn, InitErrorReport);
            ButtonAssignment.Assign(saveBtn, OpenSaveWindow);
            ButtonAssignment.Assign(loadGame, LoadGameClick);
            tipsLoader.Init(this);

            // Exact comparison against the device name; any other name clears the flag, so it is
            // reset on every Awake.
            if (SystemInfo.deviceName == "STEAMDECK")
            {
                UserInput.steamDeckStatic = true;
            }
            else
            {
                UserInput.steamDeckStatic = false;
            }
        }

        /// <summary>
        /// Unsubscribes from the static sceneLoaded event, which would otherwise keep calling into
        /// a destroyed object. A non-null cutscene callback here means it was stored but never ran.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            SceneManager.sceneLoaded -= OnsceneLoaded;
            if (actionOnLoadCUTSCENE != null)
            {
                Debug.LogError("SceneLoader OnDestroy probly error cutscenNotPlay");
            }
        }

        /// <summary>
        /// Flags the panel as open so the next escape press closes it, and hides the menu pop-up
        /// behind it.
        /// </summary>
        private void LoadGameClick()
        {
            loadButtonsWindowSlotsOpen = true;
            playMenuPanelLoadGame.Activate();
            popUp.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Reverses LoadGameClick: clears the flag, shows the pop-up again and deactivates the
        /// panel.
        /// </summary>
        public void CloseLoadGame()
        {
            loadButtonsWindowSlotsOpen = false;
            popUp.gameObject.SetActive(true);
            playMenuPanelLoadGame.Deactivate();
        }
        
        /// <summary>
        /// Same pattern as LoadGameClick, but for the save slot panel.
        /// </summary>
        private void OpenSaveWindow()
        {
            saveButtonsWindowSlotsOpen = true;
            playMenuPanelSaveGame.Activate();
            popUp.gameObject.SetActive(false);
        }
        
        public void CloseSaveWindow()
        {
            saveButtonsWindowSlotsOpen = false;
            popUp.gameObject.SetActive(true);
            playMenuPanelSaveGame.Deactivate();
        }
        

        void InitErrorReport()
        {
            ErrorHandler.instance.ShowReport();
        }

        /// <summary>
        /// Writes an autosave only in management mode, to the slot name derived from the current
        /// level data. Returns true on success and false when level data is null, when saving
        /// throws (logged) or in any other mode.
        /// </summary>
        bool MakeSaveIfCan()
        {

            if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
            {
                var levelData = LevelDataHelper.GetLevelData();

                if (levelData != null)
                {
                    try
                    {
                        GameSaves.Save(GameSaves.GetAutosaveFieldName(levelData), true);
                        return true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Debug.LogError("SceneLoader error on GameSaves.Save");
                        return false;
                    }
                }
                else
                {
                    Debug.LogError("levelData is null shoud not hapend");
                    return false;
                }
            }
            else
            {
                Debug.Log("trying make autoSave on leaving game when is duty");
            }

            return false;
        }

        /// <summary>
        /// Tries an autosave first. In management mode it goes straight to the menu. Otherwise a
        /// pop-up warns that progress will be lost and GoToMenu2 runs only on confirmation.
        /// </summary>
        void GoToMenu()
        {
            bool makeSaveIfCan = MakeSaveIfCan();
            if (GameManager.instance.GameMode != GameMode.MANAGEMENT)
            {
                PopUpWindow.CreatePopUpWindow(sceneLoaderCanvas, LEManager.Get("text.descriptions.Your current progress will be lost"), GoToMenu2);
            }
            else
            {
                GoToMenu2();
            }
        }

        /// <summary>
        /// The escape menu is toggled first so that pause, mute and call audio are restored before
        /// the state switches to the main menu. The exit is logged with true here.
        /// </summary>
        void GoToMenu2()
        {
            ChangeEscPopUpState();
            if (GameManager.instance != null)
            {
                GameManager.instance.LogExitState(true);
            }
            GameStateManager.instance.SetState(new com.drarezo.operator112.gameStates.MainMenuState());
        }

        /// <summary>
        /// Same exit to the main menu as GoToMenu2, but the escape menu is not toggled, so pause
        /// and mute are left as they are.
        /// </summary>
        public void GoToMenu2Cheat()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.LogExitState(true);
            }
            GameStateManager.instance.SetState(new com.drarezo.operator112.gameStates.MainMenuState());
        }

        /// <summary>
        /// Mirrors GoToMenu: autosave attempt, then either a confirmation pop-up or Exit directly
        /// in management mode.
        /// </summary>
        void ExitWithPopUpWindow()
        {
            bool makeSaveIfCan = MakeSaveIfCan();
            if (GameManager.instance.GameMode != GameMode.MANAGEMENT)
                PopUpWindow.CreatePopUpWindow(sceneLoaderCanvas, LEManager.Get("text.descriptions.Your current progress will be lost"), Exit);
            else
                Exit();
        }

        /// <summary>
        /// Logs the exit with false, unlike the menu path, before showing the launcher or quitting.
        /// </summary>
        public void Exit()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.LogExitState(false);
            }
            ShowLauncherOnExit();
        }
        /// <summary>
        /// The application quits only when Launcher.Show reports that no launcher was shown.
        /// </summary>
        public void ShowLauncherOnExit()
        {
            var wasLauncherShown = global::BrinoNia.Launcher.Runtime.Launcher.Show(true, new GoogleAnalyticsProvider(), new SteamworksProvider());

            if (!wasLauncherShown)
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// Ends a load started by LoadScene. IsLoading is cleared before the callback runs, so code
        /// inside the callback already sees loading as finished.
        /// </summary>
        public void HideLoader()
        {
            IsLoading = false;
            if (activateFunc != null)
                activateFunc();

            if (OnSceneActivation != null)
                OnSceneActivation(LevelDataHelper.DutyNumber);
        }

        public static DateTime DateTimeFirstTimeGameplay => dateTimeFirstTimeGameplay;
        public static int CleanStaticCount => cleanStaticCount;

        /// <summary>
        /// для тех классов которые еще не успелы привести к нормальному виду.
        /// Static объекты не будут очищатся при выходе с уровня. но они очищаются при входе на новый уровень.
        /// </summary>
        public static void ODCleanStatic1All()
        {
            UpdateSystem.CleanStatic();
            com.drarezo.worldmaker.data.Navigation.CleanStatic();
            POI.CleanStatic();
            AstarPath.CleanStatic();
            ListViewAbstract.CleanStatic();
            CityArea.CleanStatic();
            District.CleanStatic();
            CityData.CleanStatic();
            NavNode.CleanStatic();
            PathLineFactory.CleanStatic();
            BaseMoveTask.CleanStatic();
            CityTileMaterial.CleanStatic();
            GraphicDownloader.CleanStatic();
            ResourcesLoader.CleanStatic();
            FullHospitalEvent.CleanStatic();
            DistrictsViewPanel.CleanStatic();

            // Only the first call records the timestamp; later gameplay loads keep the original
            // value.
            if (cleanStaticCount == 0)
            {
                dateTimeFirstTimeGameplay = DateTime.Now;
            }
            cleanStaticCount += 1;
        }

        Action actionOnLoadCUTSCENE;
        /// <summary>
        /// Handles every scene load. The cutscene scene only fires its pending callback. Other
        /// scenes may become active, and entering gameplay can load the cutscene scene additively.
        /// </summary>
        void OnsceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            Debug.Log($"OnsceneLoaded 221 scene.name={scene.name}");

            // The callback is cleared after running so it fires once. The early return leaves the
            // active scene untouched for this additive load.
            if (scene.name == "CutScenes")
            {
                if (actionOnLoadCUTSCENE != null)
                {
                    actionOnLoadCUTSCENE();
                }
                actionOnLoadCUTSCENE = null;

                return;
            }

            // Captured before SetActiveScene. In single mode the new scene becomes active and the
            // previous active scene is unloaded asynchronously. Additive loads keep the current
            // active scene.
            lastScene = SceneManager.GetActiveScene();
            if (loadMode == LoadSceneMode.Single)
            {
                SceneManager.SetActiveScene(scene);
                SceneManager.UnloadSceneAsync(lastScene);
            }

            // When the config flag is off, entering GameplayTest also loads the cutscene scene
            // additively with no callback, unless ScenCutScene finds it already loaded.
            if (!Singleton<Config>.instance.devConfig.optimizationConfig.runCutscenesLoadUnloadScene)
            {
                if (scene.name == "GameplayTest")
                {
                    if (!ScenCutScene.HasValue)
                    {
                        SceneLoader.instance.LoadCUTSCENESceneAdditive(null);
                    }
                }
            }
        }
        /// <summary>
        /// Boxed to object so both overloads share the private LoadScene(object), which starts the
        /// tips loader coroutine.
        /// </summary>
        public void LoadScene(int sceneIdx)
        {
            LoadScene((object)sceneIdx);
        }

        public void LoadScene(string sceneName)
        {
            Debug.Log($"LoadScene sceneName={sceneName}");
            // Statics are reset before gameplay loads. A failure is logged and the load still goes
            // ahead.
            if (sceneName == "GameplayTest")
            {
                Debug.Log($"SceneLoader ODCleanStatic1All");
                try
                {
                    ODCleanStatic1All();
                }
                catch(Exception e) 
                {
                    Debug.LogException(e);
                    Debug.LogError($"errror LoadScene sceneName={sceneName} ODCleanStatic1All");
                }
                
            }

            LoadScene((object)sceneName);
        }
        /// <summary>
        /// Each call overwrites any callback still pending from an earlier call that has not loaded
        /// yet.
        /// </summary>
        public void LoadCUTSCENESceneAdditive(Action _actionOnLoadCUTSCENE)
        {
            actionOnLoadCUTSCENE = _actionOnLoadCUTSCENE;

            // Scan the loaded scenes so a second additive copy of the cutscene scene is never
            // loaded. The callback runs on load, or at once when the scene is already loaded.
            bool sceneCUTSCENEIswas = false;
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scen = SceneManager.GetSceneAt(i);
                if (scen.name == "CutScenes")
                {
                    sceneCUTSCENEIswas = true;
                }
            }

            string sceneName = "CutScenes";
            if (!sceneCUTSCENEIswas)
            {
                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            }
            else
            {
                // Copied and cleared before invoking, so the callback never stays pending
                // (OnDestroy would report it). A nested call made from inside it can also store a
                // new callback without losing it.
                Action pending = actionOnLoadCUTSCENE;
                actionOnLoadCUTSCENE = null;
                if (pending != null)
                {
                    pending();
                }
            }
        }

		/// <summary>
		/// IsLoading is set before the coroutine starts and stays true until HideLoader.
		/// </summary>
		void LoadScene(object scene)
        {
            IsLoading = true;

            StartCoroutine(tipsLoader.LoadScene(scene));
        }

        /// <summary>
        /// Returns without loading when the named scene is already active. Otherwise the logo
        /// loader fades in and loads by name.
        /// </summary>
        public void LoadSceneSimple(string sceneName)
        {
            if (SceneManager.GetActiveScene().name == sceneName)
            {
                return;
            }
            StartCoroutine(logoLoader.LoadScene(sceneName));
        }

        /// <summary>
        /// The callback goes to both this object and the tips loader. If no load is in progress,
        /// HideLoader will not come, so the callback and OnSceneActivation run immediately.
        /// </summary>
        internal void AllowSceneActivation(Action activateFunc)
        {
            this.activateFunc = activateFunc;
            tipsLoader.AllowSceneActivation(activateFunc);

            if (!IsLoading)
            {
                if (activateFunc != null)
                    activateFunc();

                if (OnSceneActivation != null)
                    OnSceneActivation(LevelDataHelper.DutyNumber);
            }
        }

        /// <summary>
        /// Checks run in order. An open save panel is closed, together with any PopUpWindow. An
        /// open load panel is closed next. Nothing toggles while the options panel or the
        /// error-report UI is showing. Only then does the escape menu flip and pause, audio and
        /// save-button state follow.
        /// </summary>
        public void ChangeEscPopUpState()
        {
            if (saveButtonsWindowSlotsOpen)
            {
                CloseSaveWindow();
                PopUpWindow.Hide();
                return;
            }

            if (loadButtonsWindowSlotsOpen)
            {
                CloseLoadGame();
                return;
            }
            
            // The report button is shown only when an ErrorHandler instance exists.
            reportBugBtn.gameObject.SetActive(ErrorHandler.instance != null);
            if (optionsPanel.IsActive || (ErrorHandler.instance != null && ErrorHandler.instance.UiCanvas.activeSelf))
                return;

            escPopUp.SetActive(!escPopUp.activeSelf);
            if (!escPopUp.activeSelf)
            {
                PopUpWindow.Hide();
            }

            if (Tooltip.CurentInstanceTooltip != null)
            {
                Tooltip.CurentInstanceTooltip.Close();
            }

            // On opening, the duty is stopped only if it was running. Closing resumes only in that
            // case. Example: the player pauses, opens Esc, then closes it, so wasPaused is true
            // and time stays paused. The conversation's rolling flag and call audio are paused and
            // resumed in step.
            if (GameManager.instance.GameMode == GameMode.DUTY)
            {
                var call = GameManager.instance.displayedConversation;
                if (escPopUp.activeSelf)
                {
                    wasPaused = TimeController.Paused;

                    if (!wasPaused)
                        TimeController.StopGame();

                    GameStopped = true;
                    AudioManager.instance.Mute(AudioManager.MuteReason.ESC_MENU);

                    if (call != null)
                    {
                        call.rolling = false;
                        call.callWindow.PauseAudioSources();
                    }
                }
                else
                {
                    if (!wasPaused)
                        TimeController.UnStopGame();


                    GameStopped = false;
                    AudioManager.instance.UnMute(AudioManager.MuteReason.ESC_MENU);

                    if (call != null)
                    {
                        call.rolling = true;
                        call.callWindow.UnPauseAudioSources();
                    }
                }
            }
            else if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
            {
                if (escPopUp.activeSelf)
                {
                    MenuAudio.instance.PauseAmbient();
                }
                else
                {
                    MenuAudio.instance.UnPauseAmbient();
                }
            }


            // saveBtnActive drives the label colour. Example: in management mode with an
            // autosave-only difficulty, ReasonOnlyView is cleared but Reason3 is set,
            // saveBtnActive ends false and the label gets the disabled colour.
            bool saveBtnActive = false;
            if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
            {
                saveBtnActive = true;
                saveBtnInteractableChange.SetBlocking(false, EButtonInteractableReson.ReasonOnlyView);
            }
            else
            {
                saveBtnInteractableChange.SetBlocking(true, EButtonInteractableReson.ReasonOnlyView);
            }

            LevelData levelData = LevelDataHelper.GetLevelData();

            // Reason3 is cleared on every toggle before being set again, so a level whose
            // difficulty allows manual saves is not left blocked.
            saveBtnInteractableChange.SetBlocking(false, EButtonInteractableReson.Reason3);
            if (levelData != null)
            {
                if (Config.instance.devConfig.game.dificultyConfig.GetDificulty(levelData.dificulty).onlnyAutoSave)
                {
                    saveBtnActive = false;
                    saveBtnInteractableChange.SetBlocking(true, EButtonInteractableReson.Reason3);
                }
            }
            
            
            // The true argument also finds an inactive label.
            TextMeshProUGUI textMeshProSaveBtn = saveBtn.gameObject.GetComponentInChildren<TextMeshProUGUI>(true);
            if (textMeshProSaveBtn != null)
            {
                if (saveBtnActive)
                {
                    textMeshProSaveBtn.color = colorSaveBtnEnabel;
                }
                else
                {
                    textMeshProSaveBtn.color = colorSaveBtnDisable;
                }
            }
            else
            {
                Debug.LogError("textMeshProSaveBtn is null");
            }
        }

        /// <summary>
        /// Keeps only the characters that char.IsDigit accepts, in order: "a1b2" gives "12", and
        /// input with no digits gives an empty string.
        /// </summary>
        static string GetNumbers(string input)
        {
            return new string(input.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        ///used only for debugging
        /// </summary>
        public static void VerifyHandlers()
        {
            VerifyEventHandlers.VerifyUnhooked(OnSceneActivation, "OnSceneActivation");
        }

        /// <summary>
        /// Returns the first loaded scene named CutScenes, or null; OnsceneLoaded uses it to avoid
        /// loading a second copy.
        /// </summary>
        public Scene? ScenCutScene
        {
            get
            {
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    Scene scen = SceneManager.GetSceneAt(i);
                    if (scen.name == "CutScenes")
                    {
                        return scen;
                    }
                }

                return null;
            }
        }
    }

    /// <summary>
    /// Fades a canvas group in, loads the scene synchronously, then hides the group after one
    /// frame.
    /// </summary>
    public class SimpleLogoLoader : MonoBehaviour, ILoader
    {
        [SerializeField] CanvasGroup canvasGroup;

        public IEnumerator LoadScene(object scene)
        {
            canvasGroup.gameObject.SetActive(true);

            // Alpha rises by deltaTime each frame, so a fade from 0 takes about one second. Alpha
            // is left at 1, so a later call skips this loop unless something resets it.
            while (canvasGroup.alpha < 1f)
            {
                canvasGroup.alpha += Time.deltaTime;
                yield return null;
            }

            canvasGroup.alpha = 1f;

            // An int is loaded by build index. Any other value is cast to string, which throws for
            // other types.
            if (scene is int)
                SceneManager.LoadScene((int)scene);
            else
                SceneManager.LoadScene((string)scene);

            yield return null;
            canvasGroup.gameObject.SetActive(false);
        }
    }
}
