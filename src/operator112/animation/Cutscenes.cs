/*
 * Plays named cutscenes kept as children of cutscenesCatalog and restores the game afterwards. The
 * static RunCutscene first applies guard checks; a failed check calls the callback at once and
 * stops. Otherwise it points the game camera at a shared RenderTexture and starts a coroutine on
 * GameManager. At the end of the frame, that coroutine restores the camera, optionally loads the
 * cutscene scene additively, and calls RunCutscenePrivate. RunCutscenePrivate pauses the game,
 * activates the cutscene object and builds the afterCutsceneEnd chain of cleanup actions.
 * EndCommandCenterTransition, reached from EndCutscene, Escape or a missing cutscene, clears the
 * running name and invokes that chain once.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.audio;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.UI.menu.options;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.SceneLoader;
using Steamworks;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker;
using Debug = UnityEngine.Debug;

namespace com.drarezo.operator112.animation {

	public class Cutscenes : MonoBehaviourSingleton<Cutscenes>
	{
		[SerializeField] private Camera commandCenterCamera;
		[SerializeField] private Material operatorScreenMaterial;
		[SerializeField] private GameObject cutscenesCatalog;

		/// <summary>
		/// Created at screen size on the first run and reused by every later cutscene; it holds the
		/// last game frame shown on the operator screens.
		/// </summary>
		private static RenderTexture renderTexture;
		/// <summary>
		/// Non-empty while a cutscene plays: set in RunCutscenePrivate and reset to an empty string
		/// in EndCommandCenterTransition. The running guard and IsCutsceneRunning both read it.
		/// </summary>
		private static string runningCutscene;
		/// <summary>
		/// Multicast chain made of the caller's callback followed by the cleanup steps added in
		/// RunCutscenePrivate, invoked in the order they were added.
		/// </summary>
		private Action afterCutsceneEnd;
		private AudioSource[] audioSources;


		[SerializeField]
		public PostProcessingProfile cutsceneProfile;
        [SerializeField]
        public PostProcessingProfile cutsceneProfileLow;

		[SerializeField]
		private PostProcessingBehaviour toChange;

		private CityTileMap cityTileMap;


		protected override void InitializeSingleton()
		{
			base.InitializeSingleton();
			SetupAudio();
		}

		private void SetupAudio()
		{
			audioSources = GetComponentsInChildren<AudioSource>(true);
			foreach (var playableDirector in GetComponentsInChildren<PlayableDirector>(true))
			{
				// Checks that each timeline audio track is bound to one of this object's own
				// AudioSources, because only those get their volume from OnAudioVolumeChanged.
				foreach(var playableBinding in playableDirector.playableAsset.outputs)
				{
					if(playableBinding.outputTargetType == typeof(AudioSource))
					{
						var targetObject = playableDirector.GetGenericBinding(playableBinding.sourceObject);
						if(targetObject == null || !audioSources.Contains(targetObject))
						{
							Debug.LogError($"Audio clip {playableBinding.sourceObject} in cutscene {playableDirector.gameObject.name} not binded to proper audio source. Ask Alex Doe for details.");
						}
					}
				}
			}
			AudioMixer.MainVolumeChanged += OnAudioVolumeChanged;
			AudioMixer.BackgroundVolumeChanged += OnAudioVolumeChanged;
			// Applies the current mixer volume at once instead of waiting for the first change
			// event.
			OnAudioVolumeChanged();
		}

		public bool IsCutsceneRunning()
		{
			return !String.IsNullOrEmpty(runningCutscene);
		}

		/// <summary>
		/// At most one start is pending: a new RunCutscene stops a start that is still waiting for
		/// its frame end, so only the latest request runs.
		/// </summary>
		private static Coroutine waitOnFrameRunCutscenePrivate = null;
		private static string runningCutsceneName = null;
		public static string RunningCutsceneName { get { return runningCutsceneName; } }

		public static void RunCutscene(string name, Action afterCutsceneEnd = null, bool force = false)
		{
			Debug.Log("run cutscene name=" + name);
			if (RunCutsceneDoOnlyAction(name, afterCutsceneEnd, force)) return;
			

			if (renderTexture == null)
			{
				renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
			}
			// The game camera draws into renderTexture for this frame. The coroutine restores the
			// camera after the frame ends, leaving the captured frame for the operator screens.
			MonoBehaviourSingleton<CameraManager>.instance.CameraRenderToRenderTextura(renderTexture);

			if (waitOnFrameRunCutscenePrivate != null)
            {
				MonoBehaviourSingleton<GameManager>.instance.StopCoroutine(waitOnFrameRunCutscenePrivate);
				waitOnFrameRunCutscenePrivate = null;
            }

			waitOnFrameRunCutscenePrivate = MonoBehaviourSingleton<GameManager>.instance.StartCoroutine(
				WaitOnFrameRunCutscenePrivate(name, afterCutsceneEnd, force));
		}

		private static System.Collections.IEnumerator WaitOnFrameRunCutscenePrivate(string name, Action afterCutsceneEnd = null, bool force = false)
        {
			yield return new WaitForEndOfFrame();//czekamy na koniec klatki jak wszyscy obiekty zostaly wyrenderowane
			MonoBehaviourSingleton<CameraManager>.instance.CameraRenderToRenderTexturaRestore();

			if (Config.instance.devConfig.optimizationConfig.runCutscenesLoadUnloadScene)
			{
				MonoBehaviourSingleton<SceneLoader>.instance.LoadCUTSCENESceneAdditive(() =>
				{
					MonoBehaviourSingleton<Cutscenes>.instance.RunCutscenePrivate(name, afterCutsceneEnd, force);
				});
			}
			else
			{
				MonoBehaviourSingleton<Cutscenes>.instance.RunCutscenePrivate(name, afterCutsceneEnd, force);
			}

			waitOnFrameRunCutscenePrivate = null;
        }

		/// <summary>
		/// sprawdza czy wystapil wczesniej jakis problem taki ze nie mozna atrakcji sluchac jak atrakcja wciaz gra i nie skonczyla sie
		/// w takim zachoawaniu wywoluje akcje i zwraca true. Jak false nie wywolane akcje i wszysko sie musi ladowac
		/// </summary>
		private static bool RunCutsceneDoOnlyAction(string name, Action afterCutsceneEnd = null, bool force = false)
        {
            // Guards run in this order: option disabled (bypassed by force), another cutscene
            // running, a rolling call. Each one still invokes the callback, so the caller's
            // follow-up code runs even though nothing plays.
            if (!Config.instance.playerConfig.options.gameplay.runCutscenes && !force)
            {
                Debug.LogWarningFormat("Not running cutscene '{0}', because config", name);
                afterCutsceneEnd?.Invoke();
                return true;
            }

            if (!String.IsNullOrEmpty(runningCutscene))
            {
                Debug.LogErrorFormat("Not running cutscene '{0}', because cutscene '{1}' is still running", name, runningCutscene);
                afterCutsceneEnd?.Invoke();
                return true;
            }

            if (MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.IsRollingConversation)
            {
                Debug.LogErrorFormat("Not running cutscene '{0}', because there is rolling call {1}", name, MonoBehaviourSingleton<GameManager>.instance.incidentInfo.CallWindow.RollingConversationId);
                afterCutsceneEnd?.Invoke();
                return true;
            }

			return false;
        }

		public static bool OptymalizationExpirementalTurnOffObject = false;

		private void RunCutscenePrivate(string name, Action afterCutsceneEnd = null, bool force = false)
		{
			sendtoAnnalitiks = true;
			runningCutsceneName = name;
			PauseGame();
			runningCutscene = name;
			this.afterCutsceneEnd = afterCutsceneEnd;
			// Cleanup order: the caller's callback, then UnpauseGame, then reactivating the city
			// map and restoring cameras, then, when scenes are loaded per cutscene, unloading that
			// scene.
			this.afterCutsceneEnd += UnpauseGame;
			this.afterCutsceneEnd += () => { 
				// Reads the cityTileMap field when the chain runs, so it sees the map found
				// further below rather than whatever the field holds now.
				if (cityTileMap != null) {
					cityTileMap.gameObject.SetActive(true);
				}
				MonoBehaviourSingleton<CameraManager>.instance.RememberRestoreCameraEnables(false);
			};

			if (Config.instance.devConfig.optimizationConfig.runCutscenesLoadUnloadScene)
            {
                this.afterCutsceneEnd += () =>
                {                    
					SceneManager.UnloadSceneAsync(MonoBehaviourSingleton<SceneLoader>.instance.ScenCutScene.Value);
				    if(AudioLibrary.UnloadUnusedAssetsOnClearLaiseAudio)Resources.UnloadUnusedAssets();
                };
			}
			MonoBehaviourSingleton<CameraManager>.instance.MutedAudioListner(true);
			operatorScreenMaterial.SetTexture("_MainTex", renderTexture);
			commandCenterCamera.gameObject.SetActive(true);

			// Transform.Find with a plain name looks only at direct children of the catalog.
			var runningCutsceneTransform = cutscenesCatalog.transform.Find(name);
			if (runningCutsceneTransform != null)
			{
				var commonCutscene = runningCutsceneTransform.gameObject.GetComponent<CommonCutscene>();
				if (commonCutscene != null)
				{
					commonCutscene.InitCutscene(renderTexture);
				}
				runningCutsceneTransform.gameObject.SetActive(true);
            }
            else
            {
				Debug.LogErrorFormat("No cutscene with name {0}", name);
			}

			// Paired with the RememberRestoreCameraEnables(false) call in the cleanup chain.
			MonoBehaviourSingleton<CameraManager>.instance.RememberRestoreCameraEnables(true);

			cityTileMap = FindObjectOfType<CityTileMap>() ;
            if (cityTileMap != null)
            {
				cityTileMap.gameObject.SetActive(false);
            }

			// Debug optimisation that hides objects whose names match three DevConsoleCommands
			// enum values. Resources.FindObjectsOfTypeAll also returns inactive objects. Any
			// exception is logged and the cutscene continues.
			if (Cutscenes.OptymalizationExpirementalTurnOffObject)
            {
				try
				{
					GameObject[] keyboards = Resources.FindObjectsOfTypeAll<GameObject>();
					IEnumerable<GameObject> coll = keyboards.Where(obj => obj.name == DevConsoleCommands.EHelpDebugOptymalizeMenuTurnOffObject.klawiatura2.ToString());
					foreach (var obj in coll)
					{
						obj.gameObject.SetActive(false);
					}
					GameObject[] krzeslo03 = Resources.FindObjectsOfTypeAll<GameObject>();
					coll = krzeslo03.Where(obj => obj.name == DevConsoleCommands.EHelpDebugOptymalizeMenuTurnOffObject.krzeslo03.ToString());
					foreach (var obj in coll)
					{
						obj.gameObject.SetActive(false);
					}
					GameObject[] stolik001 = Resources.FindObjectsOfTypeAll<GameObject>();
					coll = stolik001.Where(obj => obj.name == DevConsoleCommands.EHelpDebugOptymalizeMenuTurnOffObject.stolik001.ToString());
					foreach (var obj in coll)
					{
						obj.gameObject.SetActive(false);
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Debug.LogError("errror durning optymalization cutscene");
				}
            }

			// Quality level 0 or 1, or the dev flag, selects the low profile. The behaviour is
			// turned off and on around the profile swap so that its enable step runs with the new
			// profile.
			if (Config.instance.devConfig.optimizationConfig.lowPostProcesCutscene || Config.instance.playerConfig.options.graphics.qualityLevel <= 1)
            {
				Debug.Log("seting cutsceneProfileLow");
				toChange.enabled = false;
				toChange.profile = cutsceneProfileLow;
				toChange.enabled = true;
            }
            else
            {
				toChange.enabled = false;
				toChange.profile = cutsceneProfile;
				toChange.enabled = true;
            }

			// A missing cutscene ends immediately, so the game is unpaused and the callback runs
			// instead of the game staying paused.
			if (runningCutsceneTransform == null)
			{
				EndCommandCenterTransition();
			}
        }

		/// <summary>
		/// Mirrored by UnpauseGame, which restores input, time and fog and releases the CUTSCENE
		/// mute reason.
		/// </summary>
		private void PauseGame()
		{
			UserInput.keyInputEnabled = false;
			UserInput.SetCursorState(CursorLockMode.Locked, false);
			UserInput.ToggleScrollWheel();

			TimeController.PauseGame();
			MonoBehaviourSingleton<AudioManager>.instance.Mute(AudioManager.MuteReason.CUTSCENE);
            RenderSettings.fog = true;
        }

		private void UnpauseGame()
		{
			TimeController.UnPauseGame();
			UserInput.keyInputEnabled = true;
			UserInput.ToggleScrollWheel();
			UserInput.SetCursorState(CursorLockMode.None, true);
			MonoBehaviourSingleton<CameraManager>.instance.GameCamera.SetLastPostionOnMousePosition();
			MonoBehaviourSingleton<AudioManager>.instance.UnMute(AudioManager.MuteReason.CUTSCENE);
            RenderSettings.fog = false;
        }

		public void EndCommandCenterTransition()
		{
			MonoBehaviourSingleton<CameraManager>.instance.MutedAudioListner(false);
			MonoBehaviourSingleton<ManagementUI>.instance.SetCamera(null);
			MonoBehaviourSingleton<DutySummary>.instance.SetCamera(null);
			MonoBehaviourSingleton<GameManager>.instance.InGameUI.SetCamera(null);
			commandCenterCamera.gameObject.SetActive(false);
			Debug.Log("Command center transition finished");
			// Cleared before the chain runs, so a callback can request the next cutscene without
			// hitting the still-running guard.
			runningCutscene = string.Empty;

			if (afterCutsceneEnd != null)
			{
				afterCutsceneEnd.Invoke();
				// Reset so that a repeated call does not run the cleanup chain again.
				afterCutsceneEnd = null;
			}
		}

		public void OnAudioVolumeChanged()
		{
			foreach (AudioSource source in audioSources)
			{
				// Example: Main 0.8 and Background 0.5 give every cutscene source a volume of 0.4.
				source.volume = AudioMixer.Main * AudioMixer.Background;
			}
		}

		public void EndCutscene()
		{
			if (IsCutsceneRunning())
			{
				var runningCutsceneTransform = cutscenesCatalog.transform.Find(runningCutscene);
				// Same ending path as the Escape key in Update.
				if (runningCutsceneTransform != null)
				{
					runningCutsceneTransform.gameObject.SetActive(false);
					EndCommandCenterTransition();
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			AudioMixer.MainVolumeChanged -= OnAudioVolumeChanged;
			AudioMixer.BackgroundVolumeChanged -= OnAudioVolumeChanged;
		}

        public static bool sendtoAnnalitiks = false;
        public static float frameAvarage;
        private int countFrame = 0;
        private float frameCountSum = 0;

        private void Update()
        {
            // Escape skips the running cutscene the same way EndCutscene does.
            if (InputManager.GetKeyDown(KeyCode.Escape))
            {
                if (IsCutsceneRunning())
                {
                    var runningCutsceneTransform = cutscenesCatalog.transform.Find(runningCutscene);
                    if (runningCutsceneTransform != null)
                    {
                        runningCutsceneTransform.gameObject.SetActive(false);
                        EndCommandCenterTransition();
                    }
                }
            }

            // Running mean of per-frame rates since this object started: frames of 0.02 s and 0.04
            // s give rates of 50 and 25, which average to 37.5.
            float frameSum = 1f / Time.deltaTime;
            frameCountSum += frameSum;
            countFrame++;
			frameAvarage = frameCountSum / countFrame;
        }
    }
}
