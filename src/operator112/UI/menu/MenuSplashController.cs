/*
 * Keeps a splash canvas up while its video players prepare and their render textures are
 * recreated, then fades the canvas and stops it from blocking input. Start shows the canvas, wires
 * the quit button and launches the coroutine that runs these steps in order.
 */
using com.drarezo.utilities;
using com.drarezo.utilities.SceneLoader;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace com.drarezo.operator112.UI.menu
{
    public class MenuSplashController : MonoBehaviour
    {
        [SerializeField] CanvasGroup canvas;
        [SerializeField] VideoPlayer[] players;
        [SerializeField] GameObject mediaError;
        [SerializeField] Button quitBtn;

        /// <summary>
        /// A single cached 0.2 s wait, reused by both polling loops.
        /// </summary>
        WaitForSeconds wait = new WaitForSeconds(.2f);

        void Start()
        {
            canvas. gameObject.SetActive(true);

            SceneLoader.instance.TipsLoader.ShowLoadingScene(false);
            StartCoroutine(WaitForVideoPlayer());
            quitBtn.onClick.AddListener(()=> { Application.Quit(); });
        }

        IEnumerator WaitForVideoPlayer()
        {
            try
            {
                for (int i = 0; i < players.Length; i++)
                {
                    players[i].Prepare();
                }
            }
            catch (System.Exception e)
            {
                // If any Prepare call throws, the media error object is shown and the exception is
                // rethrown, which ends the coroutine before the fade.
                mediaError.SetActive(true);

                throw e;
            }
           

            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].isPrepared == false)
                {
                    // Setting i to -1 restarts the scan from the first player after the wait, so
                    // the loop exits only when one full pass finds every player ready.
                    i = -1;
                    yield return wait;
                }
            }

            for (int i = 0; i < players.Length; i++)
            {             
                // Each video starts playing 10 seconds in.
                players[i].time = 10;
                players[i].Play();
            }

            for (int i = 0; i < players.Length; i++)
            {
                players[i].targetTexture.Release();
            }

            for (int i = 0; i < players.Length; i++)
            {
                // Uses the same restart-the-scan pattern, this time waiting until every released
                // texture exists again.
                if (players[i].targetTexture.IsCreated() == false)
                {
                    i = -1;
                    yield return wait;
                }
            }

            yield return null;

            yield return FadeCanvasGroup.Fade(canvas, 0 , 1, null);
            // After the fade, the canvas no longer catches raycasts, so clicks reach the UI behind
            // it.
            canvas.blocksRaycasts = false;
        }
    }
}
