/*
 * Runs the options screen that owns the graphics, audio, gameplay and controls tabs. Start
 * connects the Save, Reset and Back buttons and calls Init on each tab once. Activate shows the
 * canvas and loads each tab from the shared player config. Save makes each tab write back, saves
 * the config to disk, applies the graphics settings and closes the screen. Reset asks for
 * confirmation first, then restores default options and English, and reloads the tabs.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.notifications;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using com.drarezo.utilities;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.options
{
    public class OptionsPanel : MonoBehaviour
    {
        [SerializeField]
        private Button saveBtn;
        [SerializeField]
        private GraphicsOptionsPanel graphicsOptions;
        [SerializeField]
        private AudioOptionsPanel audioOptions;
        [SerializeField]
        private GameplayOptionsPanel gameplayOptions;
        [SerializeField]
        private ControlsOptionsPanel controlsOptions;
        [SerializeField]
        private Button resetBtn;
        [SerializeField]
        private Button backBtn;
        [SerializeField]
        private GameObject canvasGameObject;
        [SerializeField]
        private Canvas sceneLoaderCanvas;

        public bool IsActive { get; private set; }

        public void Start()
        {
            ButtonAssignment.Assign(saveBtn, Save, ClickType.NORMAL);
            ButtonAssignment.Assign(resetBtn, ResetToDefault, ClickType.NORMAL);
            ButtonAssignment.Assign(backBtn, Back, ClickType.NORMAL);

            graphicsOptions.Init();
            audioOptions.Init();
            controlsOptions.Init();
            gameplayOptions.Init();
        }

        public void Activate()
        {
            canvasGameObject.SetActive(true);
            graphicsOptions.Activate(Singleton<Config>.instance.playerConfig.options.graphics);
            audioOptions.Activate();
            gameplayOptions.Activate(Singleton<Config>.instance.playerConfig.preferredLanguage);
            controlsOptions.Activate(Singleton<Config>.instance.playerConfig.options.controls);
            IsActive = true;
        }

        private void Save()
        {
            // Every tab must confirm before SavePlayerConfig so the saved config includes all
            // changes. The graphics settings are applied only after saving.
            graphicsOptions.Confirm(Singleton<Config>.instance.playerConfig.options.graphics);
            audioOptions.Confirm();
            gameplayOptions.Confirm();
            controlsOptions.Confirm(Singleton<Config>.instance.playerConfig.options.controls);
            Singleton<Config>.instance.SavePlayerConfig();
            DisplaySettings.ApplySettings(Singleton<Config>.instance.playerConfig.options.graphics);

            MonoBehaviourSingleton<Notifications>.instance.Show(LEManager.Get("text.descriptions.CHANGES SAVED"), NotificationType.SUCCESS, 2f);
            UserInput.SetCursorState(CursorLockMode.None, true);

            Close();
        }

        public void Back()
        {
            // Only the audio tab is told to discard. The graphics and gameplay tabs change the
            // config only in Confirm, so closing without it leaves their settings unchanged, and
            // the next Activate reloads them.
            audioOptions.Discard();
            Close();
        }

        public void Close()
        {
            canvasGameObject.SetActive(false);
            IsActive = false;
        }

        public void ResetToDefault()
        {
            // ResetData runs only when the user confirms in the pop-up.
            PopUpWindow.CreatePopUpWindow(sceneLoaderCanvas, LEManager.Get("text.descriptions.Are you sure ?"),
                ResetData, null, null, "Yes", "No");
        }

        public void ResetData()
        {
            Singleton<Config>.instance.ResetPlayerOptions();
            // The chained assignment sets both the stored preferred language and the live
            // localization set to EN_US. LanguageChanged is called afterwards.
            LEManager.CurrentLocSet = Singleton<Config>.instance.playerConfig.preferredLanguage = CommonLanguages.EN_US;
            LEManager.LanguageChanged();
            AudioMixer.LoadFromConfig();
            // Loads the tabs again from the config that was just reset.
            Activate();
        }
    }
}
