/*
 * Edits the dispatcher's report for one scene: OpenReport copies the scene's service flags, title
 * and description into the form and then attaches listeners that write edits back through
 * SaveReport, and CloseReport detaches them and resets the form. The chosen services are kept as a
 * flag set in setType, and text edits are buffered in setTitle and setDescription until a field
 * loses focus or a toggle changes. Each save pushes the values to the scene and to GameManager's
 * incident info, raises sceneTitleFromReportChange for Scene objects and notifies the achievements
 * granter.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using com.drarezo.operator112.debugging;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;


namespace com.drarezo.operator112.UI {
    public class CallReport : MonoBehaviour {
        public static event Action<Scene> sceneTitleFromReportChange;

        public gamelogic.calls.CallWindow callWindow;
        public GameObject reportForm;

        public TMP_InputField incidentTitle;
        public TMP_InputField incidentDescription;

        public Toggle policeToggle;
        public Toggle medicalToggle;
        public Toggle fireToggle;

        public Image policeIcon;
        public Image medicalIcon;
        public Image fireIcon;

        public CallStars callStars;
        
        /// <summary>
        /// Active services get a mid grey tint, 104 of 255 per channel, and inactive ones plain
        /// white.
        /// </summary>
        private readonly Color iconActiveColor = new Color(104f / 255, 104f / 255, 104f / 255);
        private readonly Color iconInactiveColor = new Color(255f / 255, 255f / 255, 255f / 255);

        /// <summary>
        /// Scene being edited; set by OpenReport and cleared by CloseReport, and SaveReport needs
        /// it non-null.
        /// </summary>
        private IDispatcherReport currentScene;
        private Scene.SceneType setType;
        private string setTitle;
        private string setDescription;


        //
        // Public Methods
        //

        public void CloseReport() {
            // Listeners go first, so the toggle and text resets below do not fire SaveReport
            // against the scene being closed.
            RemoveReportListeners();
            incidentTitle.text = string.Empty;
            incidentDescription.text = string.Empty;
            policeToggle.isOn = false;
            medicalToggle.isOn = false;
            fireToggle.isOn = false;
            
            setTitle = string.Empty;
            setDescription = string.Empty;
            setType = Scene.SceneType.UNKNOWN;
            currentScene = null;
            
            reportForm.SetActive(false);
            // Rating stars are only touched when the dev config shows call ratings, matching the
            // check in OpenReport.
            if (Config.instance.devConfig.game.showCallsRating) {
	            callStars.TurnOff();
            }
        }

        public void OpenReport(IDispatcherReport scene) {
            currentScene = scene;
            reportForm.SetActive(true);
            
            // All icons start white, then each service flag set on the scene turns its toggle on
            // and its icon grey; flags are tested one by one, so POLICE | FIRE marks both.
            policeIcon.color = iconInactiveColor;
            medicalIcon.color = iconInactiveColor;
            fireIcon.color = iconInactiveColor;
            
            
            if ((scene.SceneType & Scene.SceneType.POLICE) == Scene.SceneType.POLICE) {
                policeToggle.isOn = true;
                policeIcon.color = iconActiveColor;
                // No listeners are attached yet, so setting isOn above saves nothing and setType
                // has to be filled by this direct call.
                ToggleListener(true, Scene.SceneType.POLICE);
            }

            if ((scene.SceneType & Scene.SceneType.FIRE) == Scene.SceneType.FIRE) {
                fireToggle.isOn = true;
                fireIcon.color = iconActiveColor;
                ToggleListener(true, Scene.SceneType.FIRE);
            }

            if ((scene.SceneType & Scene.SceneType.MEDICAL) == Scene.SceneType.MEDICAL) {
                medicalToggle.isOn = true;
                medicalIcon.color = iconActiveColor;
                ToggleListener(true, Scene.SceneType.MEDICAL);
            }

            // An empty scene title leaves the field as CloseReport left it, while an empty
            // description clears the field explicitly.
            if (!string.IsNullOrEmpty(scene.Title)) {
                incidentTitle.text = scene.Title;
                setTitle = scene.Title;
            }
            else {
                setTitle = string.Empty;
            }

            if (!string.IsNullOrEmpty(scene.Description)) {
                incidentDescription.text = scene.Description;
                setDescription = scene.Description;
            }
            else {
                incidentDescription.text = string.Empty;
                setDescription = string.Empty;
            }

            // Attached last, so only the player's own edits from here on reach SaveReport.
            AddReportListeners();
            if (Config.instance.devConfig.game.showCallsRating) {
				callStars.TurnOnIfNeed(scene.GetIncidentId());
            }
        }

        //
        // Private Methods
        //

        private void AddReportListeners() {
            // Each toggle change updates the flag set, recolours its icon and saves at once.
            policeToggle.onValueChanged.AddListener(delegate(bool isOn) {
                ToggleListener(isOn, Scene.SceneType.POLICE);
                policeIcon.color = isOn ? iconActiveColor : iconInactiveColor;
                SaveReport();
            });

            fireToggle.onValueChanged.AddListener(delegate(bool isOn) { 
                ToggleListener(isOn, Scene.SceneType.FIRE);
                fireIcon.color = isOn ? iconActiveColor : iconInactiveColor;
                SaveReport();
            });

            medicalToggle.onValueChanged.AddListener(delegate(bool isOn) {
                ToggleListener(isOn, Scene.SceneType.MEDICAL);
                medicalIcon.color = isOn ? iconActiveColor : iconInactiveColor;
                SaveReport();
            });

            // Text edits are only buffered here; they reach the scene when a field is deselected
            // or a toggle is changed.
            incidentTitle.onValueChanged.AddListener(delegate(string value) {
                setTitle = value;
            });
            incidentDescription.onValueChanged.AddListener(delegate(string value) {
                setDescription = value;
            });

            incidentTitle.onDeselect.AddListener(delegate(string value) {
                SaveReport();
            });
            incidentDescription.onDeselect.AddListener(delegate(string value) {
                SaveReport();
            });
        }

        private void RemoveReportListeners() {
            policeToggle.onValueChanged.RemoveAllListeners();
            fireToggle.onValueChanged.RemoveAllListeners();
            medicalToggle.onValueChanged.RemoveAllListeners();
            incidentTitle.onValueChanged.RemoveAllListeners();
            incidentDescription.onValueChanged.RemoveAllListeners();
            incidentTitle.onDeselect.RemoveAllListeners();
            incidentDescription.onDeselect.RemoveAllListeners();
        }

        /// <summary>
        /// Clearing computes ~(~setType | type), which equals setType &amp; ~type: with POLICE |
        /// FIRE set, turning FIRE off leaves POLICE.
        /// </summary>
        private void ToggleListener(bool isOn, Scene.SceneType type) {
            if (isOn) {
                setType |= type;
            }
            else {
                setType = (Scene.SceneType)~setType;
                setType |= type;
                setType = (Scene.SceneType)~setType;
            }
        }

        private void SaveReport() {
            currentScene.SceneType = setType;
            currentScene.UpdateSceneIcon();
            currentScene.UpdateSceneName();

            // An empty title is never written, so erasing the title field keeps the scene's
            // previous title, whereas the description is written even when empty.
            if (!string.IsNullOrEmpty(setTitle)) {
                currentScene.Title = setTitle;
                GameManager.instance.incidentInfo.SetTitle(setTitle);
            }

            currentScene.UpdateSceneTooltip();

            if (currentScene is Scene) {
                sceneTitleFromReportChange?.Invoke(currentScene as Scene);
            }

            currentScene.Description = setDescription;
            GameManager.instance.incidentInfo.SetDescription(setDescription);
            
            AchievementsGranter.NotifyCallReportSaved(currentScene);
        }

        /// <summary>
        /// The event is static, so its handlers outlive any one report instance; it is handed to
        /// VerifyEventHandlers.VerifyUnhooked under its name.
        /// </summary>
        public static void VerifyHandlers() {
			VerifyEventHandlers.VerifyUnhooked(sceneTitleFromReportChange, "sceneTitleFromReportChange");
        }

        /// <summary>
        /// Reflects whether the form object is active, not whether a scene is set.
        /// </summary>
        public bool IsActive() {
            return reportForm.activeSelf;
        }
    }
}
