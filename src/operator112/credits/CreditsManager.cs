/*
 * Starts the credits either as an instantiated overlay or by loading a credits scene. It hooks the
 * static stop event to destroy the overlay or to load the main menu scene.
 * ShowCreditsOnSceneLoaded saves a player option, shows the overlay without video, and
 * unsubscribes itself from sceneLoaded, so it runs once per subscription.
 */
using com.drarezo.operator112.util;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace com.drarezo.operator112.credits
{
    public class CreditsManager : MonoBehaviourSingleton<CreditsManager>
    {
        [SerializeField]
        private GameObject CreditsCanvase;

        public void ShowCredits(bool enableVideo)
        {
            GameObject creditsObj = Instantiate(CreditsCanvase);
            creditsObj.transform.SetAsFirstSibling();
            var credits = creditsObj.GetComponentInChildren<Credits>();
            credits.SetVideoActive(enableVideo);
            // The lambda captures this instance, and because the event is cleared after it fires,
            // the handler runs at most once.
            Credits.OnCreditsStopped += () => { Destroy(creditsObj); };
        }

        public void ShowCreditsAsNewScene()
        {
            SceneManager.LoadSceneAsync("CreditsScene");
            // The main menu loads whenever the stop event fires, whether from a skip or from the
            // end of the sequence.
            Credits.OnCreditsStopped += () => { SceneManager.LoadSceneAsync("MainMenuScene"); };
        }

        public void ShowCreditsOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            Singleton<Config>.instance.playerConfig.options.gameplay.dontShowSuggestedCityPopUp = true;
            Singleton<Config>.instance.SavePlayerConfig();
            ShowCredits(false);
            SceneManager.sceneLoaded -= ShowCreditsOnSceneLoaded;
        }
    }
}
