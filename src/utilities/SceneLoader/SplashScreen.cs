/*
 * Shows the launcher at start and waits for it to close. It then plays the intro video with sound
 * and loads the main menu when the video ends or any key is pressed.
 */
using System.Collections;
using com.drarezo.operator112.UI.menu.options;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.Video;


namespace com.drarezo.utilities.SceneLoader
{
    public class SplashScreen : MonoBehaviour
    {
        [SerializeField] VideoPlayer videoPlayer;
        [SerializeField] AudioSource audioSource;

        [SerializeField] GameObject launcherObj;

        bool showed;
        bool isActive;

        void Start()
        {
            global::BrinoNia.Launcher.Runtime.Launcher.Show(false, new GoogleAnalyticsProvider(), new SteamworksProvider());
        }

        void Update()
        {
            // The launcher counts as closed when launcherObj's grandparent is inactive and it was
            // either seen active earlier or launcherObj has children. showed makes the video start
            // only once.
            if (!showed)
            {
                if (launcherObj.transform.parent.parent.gameObject.activeSelf)
                {
                    isActive = true;
                }
                if (!launcherObj.transform.parent.parent.gameObject.activeSelf)
                {
                    if (isActive || launcherObj.transform.childCount > 0)
                    {
                        Cursor.visible = false;

                        // Volume is the product of the main and background levels.
                        audioSource.volume = AudioMixer.Main * AudioMixer.Background;

                        StartCoroutine(PlayVideo());
                        showed = true;
                    }
                }

            }
            else if (Input.anyKeyDown)
            {
                // Stops PlayVideo so that it cannot request the menu load a second time.
                StopAllCoroutines();
                LoadMenu();
            }
        }

        IEnumerator PlayVideo()
        {
            // Audio track 0 is routed to the audio source before Prepare. The coroutine waits for
            // preparation, then for playback to stop.
            videoPlayer.EnableAudioTrack(0, true);
            videoPlayer.SetTargetAudioSource(0, audioSource);
            videoPlayer.Prepare();

            while (!videoPlayer.isPrepared)
                yield return null;

            videoPlayer.Play();

            while (videoPlayer.isPlaying)
                yield return null;

            LoadMenu();
        }

        public void LoadMenu()
        {
            // Restores the cursor hidden when the video started. LoadSceneSimple ignores the
            // request if the menu is already active.
            Cursor.visible = true;

            SceneLoader.instance.LoadSceneSimple("MainMenuScene");
        }
    }
}
