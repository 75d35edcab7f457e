/*
 * Returns the game to the main menu. On entry it sets the background volume to zero, pauses
 * ambient sound and loads the menu scene by name. It then activates the menu camera and makes it
 * the main camera, turns the onsite camera off, and resets ScenarioEvent's dictionary of
 * initialized scenarios.
 */
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.menu;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.SceneLoader;

namespace com.drarezo.operator112.gameStates
{
    public class MainMenuState : GameState
    {
        public const string MAIN_MENU_SCENE = "MainMenuScene";

        WebServiceManagerRoutines webServiceManager;

        public MainMenuState()
        {
			
        }


        public override void OnStateEnter()
        {
            base.OnStateEnter();
            MonoBehaviourSingleton<MenuAudio>.instance.SetBackgroundVolume(0f, true);
            MonoBehaviourSingleton<MenuAudio>.instance.PauseAmbient();
            MonoBehaviourSingleton<SceneLoader>.instance.LoadSceneSimple(MAIN_MENU_SCENE);
            MonoBehaviourSingleton<CameraManager>.instance.MenuCamera.gameObject.SetActive(true);
            MonoBehaviourSingleton<CameraManager>.instance.SetMainCamera(MonoBehaviourSingleton<CameraManager>.instance.MenuCamera);
            MonoBehaviourSingleton<CameraManager>.instance.TurnOffOnsiteCamera();
            ScenarioEvent.RestartInitializedScenarioDictionary();
		}

        
    }
}
