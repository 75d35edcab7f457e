/*
 * Shows tips from a TipLibrary with text, an optional video and previous and next buttons that
 * wrap around. LoadVideo fades the tip out, loads the chosen tip through GetTipClip, starts its
 * video and fades back in; hasVideo set by GetTipClip gates every play and pause call. With no
 * index, GetTipClip shows the first tip once, records that in the player config and picks randomly
 * afterwards.
 */
using System.Collections;
using TMPro;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using com.drarezo.utilities;
using Scrollbar = UnityEngine.UI.Scrollbar;

namespace com.drarezo.operator112.UI.totd
{
    public class TipsManager : MonoBehaviourSingleton<TipsManager>
    {
        [SerializeField] private TipLibrary tipsLibrary;
        [SerializeField] private RawImage rawImage;
        [SerializeField] private VideoPlayer videoPlayer;

        [SerializeField] private CanvasGroup buttCanvasGroup;
        [SerializeField] private CanvasGroup startBtnCanvasGroup;
        [SerializeField] private Scrollbar scrollbar;
        [SerializeField] private Button previousButton;
        [SerializeField] private Button nextButton;
        private CanvasGroup previousBtnCanvasGroup;
        private CanvasGroup nextBtnCanvasGroup;

        [SerializeField] private CanvasGroup tipCanvasGroup;

        [SerializeField] private TextMeshProUGUI tipTitle;
        [SerializeField] private TextMeshProUGUI tipDescription;

        private int lastTipIdx = 0;

        /// <summary>
        /// Alpha step per frame; a full fade from 0 to 1 takes about 29 frames.
        /// </summary>
        private float alphaFactor = 0.035f;

        public bool IsStartButtonCanvasGroupInteractable => startBtnCanvasGroup.interactable;

        protected override void InitializeSingleton()
        {
            ButtonAssignment.Assign(previousButton, PreviousTip, ClickType.NORMAL);
            ButtonAssignment.Assign(nextButton, NextTip, ClickType.NORMAL);
            previousBtnCanvasGroup = previousButton.GetComponent<CanvasGroup>();
            nextBtnCanvasGroup = nextButton.GetComponent<CanvasGroup>();
        }

        private void NextTip()
        {
            // Wraps around; e.g. with 5 tips, index 4 moves to 0, and index 0 moves back to 4.
            var idx = (lastTipIdx == tipsLibrary.Tips.Length - 1) ? 0 : lastTipIdx + 1;
            StartCoroutine(LoadVideo(idx));
        }

        private void PreviousTip()
        {
            var idx = (lastTipIdx == 0) ? tipsLibrary.Tips.Length - 1 : lastTipIdx - 1;
            StartCoroutine(LoadVideo(idx));
        }

        public void PlayTipAnimation()
        {
            if (!hasVideo)
            {
                return;
            }

            videoPlayer.Play();
        }

        public void PauseTipAnimation()
        {
            if (!hasVideo)
            {
                return;
            }

            videoPlayer.Pause();
        }

        /// <summary>
        /// Plays until the second frame so the player has a decoded image, copies its texture into
        /// the preview, then pauses.
        /// </summary>
        public IEnumerator ShowFirstFrame()
        {
            if (!hasVideo)
            {
                yield break;
            }

            videoPlayer.Play();

            while (videoPlayer.frame < 2)
            {
                yield return null;
            }

            rawImage.texture = videoPlayer.texture;

            videoPlayer.Pause();
        }

        public bool hasVideo;

        /// <summary>
        /// Interactable is set before the fade, so the buttons accept clicks while fading in.
        /// </summary>
        public IEnumerator ShowButtons()
        {
            buttCanvasGroup.interactable = true;
            yield return FadeCanvasGroup.Fade(buttCanvasGroup, 1f, 1f);
        }

        /// <summary>
        /// By default only disables input; passing false also hides the buttons instantly.
        /// </summary>
        public void HideButtons(bool justLock = true)
        {
            if (!justLock)
            {
                buttCanvasGroup.alpha = 0;
            }

            buttCanvasGroup.interactable = false;
        }

        /// <summary>
        /// Navigation buttons stay disabled from the start of the fade-out until the fade-in
        /// finishes, preventing overlapping loads.
        /// </summary>
        public IEnumerator LoadVideo(int idx)
        {
            yield return HideTipAnim();
            yield return GetTipClip(idx);

            if (hasVideo)
            {
                videoPlayer.Play();

                rawImage.texture = videoPlayer.texture;
                rawImage.gameObject.SetActive(true);
            }
            else
            {
                rawImage.gameObject.SetActive(false);
            }


            yield return ShowTipAnim();
        }

        public IEnumerator GetTipClip(int idx = -1)
        {
            if (idx == -1)
            {
                if (Singleton<Config>.instance.playerConfig.firstTipShown)
                {
                    // Random.Range with ints excludes the upper bound, so every tip index can be
                    // picked.
                    idx = UnityEngine.Random.Range(0, tipsLibrary.Tips.Length);
                }
                else
                {
                    idx = 0;
                    Singleton<Config>.instance.playerConfig.firstTipShown = true;
                    Singleton<Config>.instance.SavePlayerConfig();
                }
            }

            var tipDef = tipsLibrary.Tips[idx];

            string tipID =
                $"tips_{System.IO.Path.GetFileNameWithoutExtension(tipDef.Id)}";

            // Title and description keys share the tip id, e.g. an Id of intro.mp4 gives
            // text.names.tips_intro.
            tipTitle.text = LocalizationEditor.LEManager.Get($"text.names.{tipID}");
            tipDescription.text = LocalizationEditor.LEManager.Get($"text.descriptions.{tipID}");

            Debug.Log("Shown tip with id = " + tipID);

            UpdateScrollbar();

            // Set before the video is prepared, so navigation during preparation already counts
            // from this tip.
            lastTipIdx = idx;

            if (tipDef.video != null)
            {
                videoPlayer.clip = tipDef.video;
                hasVideo = true;

                // The coroutine waits until preparation ends, so callers can play immediately
                // after yielding on it.
                videoPlayer.Prepare();
                while (!videoPlayer.isPrepared)
                {
                    yield return null;
                }
            }
            else
            {
                hasVideo = false;
            }
        }

        private void UpdateScrollbar()
        {
            scrollbar.value = 1;
        }

        public IEnumerator ShowTipAnim()
        {
            while (tipCanvasGroup.alpha != 1)
            {
                tipCanvasGroup.alpha += alphaFactor;
                yield return null;
            }

            previousButton.interactable = true;
            nextButton.interactable = true;
        }

        public IEnumerator HideTipAnim()
        {
            previousButton.interactable = false;
            nextButton.interactable = false;

            while (tipCanvasGroup.alpha != 0)
            {
                tipCanvasGroup.alpha -= alphaFactor;
                yield return null;
            }
        }
    }
}
