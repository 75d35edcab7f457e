namespace com.drarezo.operator112.gameStates
{
    using com.drarezo.operator112.gamelogic;
    using com.drarezo.operator112.gamelogic.content;
    using com.drarezo.operator112.gameStates.startGame;
    using com.drarezo.operator112.managers;
    using com.drarezo.utilities.SceneLoader;
    using com.drarezo.operator112.util;
    using UnityEngine.SceneManagement;
    using com.drarezo.operator112.gamelogic.incidents;
    using com.drarezo.worldmaker;
    using com.drarezo.utilities.workshop.mods;
    using com.drarezo.operator112.gamelogic.equipment;

    public class ManagementState : GameState
    {
        public const string GAMEPLAY_SCENE = "GameplayTest"; //name is not good, its management scene, but used by lot of code!!
        public const string CUTSCENE_SCENE = "CutScenes";

        StartGameStrategy startGameStrategy;
        string sceneToLoad;

        bool reload;
        public ManagementState(StartGameStrategy startGameStrategy,bool reload=false, string sceneToLoad = GAMEPLAY_SCENE)
        {
            // Config is reloaded when the state is constructed, not when it is entered.
            Singleton<Config>.instance.Reload();
            this.startGameStrategy = startGameStrategy;
            this.sceneToLoad = sceneToLoad;
            this.reload = reload;
			//we reload mods script when we reset the management in case mods scripts has changed since this on load will init new callbacks for new scene. 
			ModsLoader.ReloadMods(true);
		}

        public override void OnStateEnter()
        {
			UnityEngine.Debug.Log("OnStateEnter ManagementState");
			base.OnStateEnter();
			// Subscribed on every enter and removed in OnStateExit; without that removal, a second
			// enter would run InitScene twice.
			SceneManager.sceneLoaded += SceneLoaded;
			MonoBehaviourSingleton<CameraManager>.instance.MenuCamera.gameObject.SetActive(false);
			// The scene is reloaded only when it is not already active or when reload is
			// requested; otherwise initialisation runs at once.
			if (SceneManager.GetActiveScene().name != sceneToLoad || reload)
			{
				// This loads sceneToLoad, and SceneLoaded runs InitScene only when the
				// loaded name equals sceneToLoad.
				MonoBehaviourSingleton<SceneLoader>.instance.LoadScene(sceneToLoad);
			}
			else
			{
				InitScene();
			}


		}

		public void SceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
		{
			UnityEngine.Debug.Log("SceneLoaded ManagementState");
			if (scene.name == sceneToLoad)
			{
				InitScene();
			}
		}

		//calls scene relative initializations
		private void InitScene() {
			UnityEngine.Debug.Log("InitScene ManagementState");
			// The strategy builds level data and the map first, because the fog and cameras below
			// depend on the city object.
			startGameStrategy.InitializeManagement();

			var city = MonoBehaviourSingleton<GameManager>.instance.cityGameObject;
			var borderFog = city.GetComponentInChildren<BorderFog>();

			if(borderFog!=null)
				borderFog.Set(city.gridSpanW, city.gridSpanH);


			MonoBehaviourSingleton<CameraManager>.instance.GameCamera.Init();
			MonoBehaviourSingleton<CameraManager>.instance.SetMainCamera(MonoBehaviourSingleton<CameraManager>.instance.GameCamera);
			MonoBehaviourSingleton<CameraManager>.instance.TurnOnOnsiteCamera();
		}
        public override void OnStateExit()
        {
			UnityEngine.Debug.Log("OnStateExit");
			base.OnStateExit();
			SceneManager.sceneLoaded -= SceneLoaded;

		}
    }
}
