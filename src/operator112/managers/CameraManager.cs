/*
 * Keeps one persistent set of scene cameras and lets other code switch the active camera, mute the
 * listener, and temporarily blank or redirect all rendering. SetMainCamera disables whichever
 * CameraBase was current before it enables the new one. An orthographic lines camera is built in
 * Start and handed to Vectrosity, so any method that touches linesCamera needs Start to have run
 * first. RememberRestoreCameraEnables saves enable states in nullable fields that a later restore
 * call reads back. CameraRenderToRenderTextura is paired with CameraRenderToRenderTexturaRestore
 * to move rendering to a texture and back.
 */
namespace com.drarezo.operator112.managers {
    using cameras;
    using gamelogic.onsite;
    using UI.management;
    using UnityEngine;

    /// <summary>
    /// Camera manager.
    /// </summary>
    public class CameraManager : MonoBehaviourSingleton<CameraManager> {
        [SerializeField]
        private GameCamera gameCamera;
        [SerializeField]
        private Camera uiCamera;
        [SerializeField]
        private Camera tagCamera;
        [SerializeField]
        private CameraBase menuCamera;
        [SerializeField]
        private OnsiteCamera onsiteCamera;
        [SerializeField]
        private DistrictsViewportCamera viewportCamera;

        /// <summary>
        /// Holds the camera last passed to SetMainCamera, and is null until the first call.
        /// </summary>
        private CameraBase currentCamera;
        /// <summary>
        /// Tag camera.
        /// </summary>
        public Camera TagCamera => tagCamera;

        public GameCamera GameCamera => gameCamera;
        public OnsiteCamera OnsiteCamera => onsiteCamera;

        public CameraBase MenuCamera => menuCamera;

        /// <summary>
        /// Created at runtime in CreateLinesCamera rather than assigned in the inspector, so it is
        /// null before Start runs.
        /// </summary>
        private Camera linesCamera;
        public Camera UiCamera => uiCamera;

        public DistrictsViewportCamera ViewportCamera => viewportCamera;

        /// <summary>
        /// Passing null disables the current camera and leaves none active. Passing the current
        /// camera again disables it and then re-enables it.
        /// </summary>
        public void SetMainCamera(CameraBase camera) {
            if (currentCamera != null) {
                currentCamera.Disable();
            }

            currentCamera = camera;

            if (currentCamera != null) {
                currentCamera.Enable();
            }
        }

        public void TurnOnOnsiteCamera() {
            onsiteCamera.gameObject.SetActive(true);
        }

        public void TurnOffOnsiteCamera() {
            onsiteCamera.gameObject.SetActive(false);
        }


        /// <summary>
        /// Unparenting comes first because Unity keeps only root objects across scene loads with
        /// DontDestroyOnLoad. The listener is looked up only once; if no child has one, the field
        /// stays null and MutedAudioListner does nothing.
        /// </summary>
        protected override void Awake() {
            transform.parent = null;
            DontDestroyOnLoad(this);

            base.Awake();

            audioListner = gameObject.GetComponentInChildren<AudioListener>();
        }

        void Start() {
            CreateLinesCamera();
        }

        void CreateLinesCamera() {
            //create a camera for lines
            linesCamera = new GameObject {
                name = "LinesCamera"
            }.AddComponent<Camera>();

            // Euler(90,0,0) turns the camera's forward axis straight down, so from 100 units up it
            // looks down on the map with an orthographic view.
            linesCamera.transform.position = new Vector3(0, 100, 0);
            linesCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
            // Parenting the lines camera to the persistent manager keeps it alive across scene
            // loads as well.
            linesCamera.transform.SetParent(transform);
            linesCamera.enabled = false;
            linesCamera.orthographic = true;

            Vectrosity.VectorLine.SetCamera3D(linesCamera);
        }
        /// <summary>
        /// Disables the main GameCamera camera, linesCamera, uiCamera, tagCamera and the UI canvases and remembers their state, or restores the state
        /// </summary>
        /// <param name="rememberRestore">If set to <c>true</c> remember, otherwise restore.</param>

        public void RememberRestoreCameraEnables(bool rememberRestore) {
            // Remember and restore calls must alternate. Two remember calls in a row record the
            // already-disabled states, so the following restore leaves everything off.
            if (rememberRestore) {
                rememberGameCameraCamEnabled = gameCamera.Cam.enabled;
                rememberLinesCameraEnabled = linesCamera.enabled;
                rememberUiCameraEnabled = uiCamera.enabled;
                remembertagCameraEnabled = tagCamera.enabled;
                gameCamera.Cam.enabled = false;
                linesCamera.enabled = false;
                uiCamera.enabled = false;
                tagCamera.enabled = false;

                managementCanvasEnabled = ManagementUI.instance.managementCanvas.enabled;
                dutySummaryCanvasEnabled = DutySummary.instance.dutySummaryCanvas.enabled;
                gameUICanvasEnabled = GameManager.instance.InGameUI.gameUICanvas.enabled;

                ManagementUI.instance.managementCanvas.enabled = false;
                DutySummary.instance.dutySummaryCanvas.enabled = false;
                GameManager.instance.InGameUI.gameUICanvas.enabled = false;

            } else {
                // All seven fields are set together, so checking one of them shows whether a
                // remember call has happened. The fields are never cleared, so restoring twice
                // applies the same saved states again.
                if (rememberGameCameraCamEnabled != null) {
                    gameCamera.Cam.enabled = rememberGameCameraCamEnabled.Value;
                    linesCamera.enabled = rememberLinesCameraEnabled.Value;
                    uiCamera.enabled = rememberUiCameraEnabled.Value;
                    tagCamera.enabled = remembertagCameraEnabled.Value;

                    ManagementUI.instance.managementCanvas.enabled = managementCanvasEnabled.Value;
                    DutySummary.instance.dutySummaryCanvas.enabled = dutySummaryCanvasEnabled.Value;
                    GameManager.instance.InGameUI.gameUICanvas.enabled = gameUICanvasEnabled.Value;
                } else {
                    // A restore before any remember call only logs this error and changes nothing.
                    Debug.LogError("shoud not hapen  not remeberWhat set");
                }
            }
        }

        bool? rememberGameCameraCamEnabled;
        bool? rememberLinesCameraEnabled;
        bool? rememberUiCameraEnabled;
        bool? remembertagCameraEnabled;
        bool? managementCanvasEnabled;
        bool? dutySummaryCanvasEnabled;
        bool? gameUICanvasEnabled;

        /// <summary>
        /// Points all four cameras at one texture, then hands UiCamera to the three UI owners
        /// through their SetCamera methods.
        /// </summary>
        public void CameraRenderToRenderTextura(RenderTexture renderTexture) {

            gameCamera.Cam.targetTexture = renderTexture;
            linesCamera.targetTexture = renderTexture;
            uiCamera.targetTexture = renderTexture;
            tagCamera.targetTexture = renderTexture;

            ManagementUI.instance.SetCamera(CameraManager.instance.UiCamera);
            DutySummary.instance.SetCamera(CameraManager.instance.UiCamera);
            GameManager.instance.InGameUI.SetCamera(CameraManager.instance.UiCamera);
        }

        /// <summary>
        /// A null targetTexture makes Unity render each camera to the screen again.
        /// </summary>
        public void CameraRenderToRenderTexturaRestore() {
            gameCamera.Cam.targetTexture = null;
            linesCamera.targetTexture = null;
            uiCamera.targetTexture = null;
            tagCamera.targetTexture = null;
        }

        AudioListener audioListner;

        /// <summary>
        /// Passing true disables the listener and false enables it; if no listener was found in
        /// Awake, the call is ignored.
        /// </summary>
        public void MutedAudioListner(bool muted) {
            if (!muted) {
                if (audioListner != null) {
                    audioListner.enabled = true;
                }
            } else {
                if (audioListner != null) {
                    audioListner.enabled = false;
                }
            }
        }
    }
}
