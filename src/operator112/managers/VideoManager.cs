/*
 * Plays named cutscene clips full-screen while the game is paused, shows timed localized subtitles
 * over them, and restores the game when the clip ends or Escape is pressed. PlayVideo looks up the
 * subtitle track and the clip, pauses the game, starts playback and launches the WaitForVideoToEnd
 * coroutine. That coroutine polls the player every frame and advances subtitles through
 * UpdateSubTitle. When it exits, it hides the container, unpauses and fires OnVideoEnd. PauseGame
 * and UnpauseGame share the gamePausedForVideo flag, so each pause is undone once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.animation;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.audio;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

namespace com.drarezo.operator112.managers
{
    public class VideoManager : MonoBehaviour
    {
        /// <summary>
        /// Subtitle track set in the inspector; nameVideo is compared exactly, case included, with
        /// the name passed to PlayVideo.
        /// </summary>
        [Serializable]
        public class SubtitleDataToCutscene
        {
            public string nameVideo;
            public SubtitleData[] subtitleDatas;
        }

        /// <summary>
        /// One subtitle line. The key is looked up as text.descriptions.&lt;key&gt;, and the line
        /// is shown only while the video time is strictly between timeStart and timeEnd, in
        /// seconds.
        /// </summary>
        [Serializable]
        public class SubtitleData
        {
            public string key;
            public float timeStart;
            public float timeEnd;
        }
        
        /// <summary>
        /// PlayVideo replaces this with plain assignment rather than adding to it, so handlers
        /// attached with += are dropped on the next PlayVideo.
        /// </summary>
        public event Action OnVideoEnd;

        [Header("References")]
        [SerializeField] private List<VideoClip> videoClips;
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private GameObject videoContainer;
        [SerializeField] private TextMeshProUGUI subtitle;
        [SerializeField] private SubtitleDataToCutscene[] subtitleDatas;
        [SerializeField] private LastDutyFinalCanvas lastDutyFinalCanvas;

        /// <summary>
        /// Index into the current track's subtitleDatas of the line last shown; -1 means none yet,
        /// so the first line checked is index 0.
        /// </summary>
        private int curentSubtitile = -1;
        private string subtitleCurent = string.Empty;
        private SubtitleDataToCutscene curentSubtitleDataToCutscene;
        private string videoNamePlayVideo;
        private bool gamePausedForVideo;

        private void Awake()
        {
            videoContainer.SetActive(false);
        }

        /// <summary>
        /// When cutscenes are disabled in options this returns at once, so onVideoEnd is never
        /// called and the game is not paused.
        /// </summary>
        public void PlayVideo(string videoName, Action onVideoEnd = null)
        {
            Debug.Log("PlayVideo videoName=" + videoName);

            if (!Config.instance.playerConfig.options.gameplay.runCutscenes)
            {
                return;
            }

            videoNamePlayVideo = videoName;
            InitializeSubtitle(videoName);
            // Stopping any earlier wait coroutine keeps a single loop driving the player. The
            // stopped loop's cleanup does not run, and the pause flag keeps PauseGame below from
            // pausing twice.
            StopAllCoroutines();
            // Clip names match case-insensitively here, while InitializeSubtitle compares track
            // names case-sensitively.
            VideoClip videoClip = videoClips.FirstOrDefault(v => v.name.Equals(videoName, StringComparison.OrdinalIgnoreCase));

            if (videoClip == null)
            {
                Debug.LogErrorFormat("Couldn't find video clip with name {0}", videoName);
                return;
            }

            PauseGame();
            videoContainer.SetActive(true);
            videoPlayer.clip = videoClip;
            videoPlayer.Play();
            this.OnVideoEnd = onVideoEnd;
            StartCoroutine(WaitForVideoToEnd());
        }

        private void InitializeSubtitle(string videoName)
        {
            // The last track whose name matches wins; if none matches, an error is logged and
            // UpdateSubTitle shows nothing.
            curentSubtitleDataToCutscene = null;

            for (var i = 0; i < this.subtitleDatas.Length; i++)
            {
                if (subtitleDatas[i].nameVideo == videoName)
                {
                    curentSubtitleDataToCutscene = subtitleDatas[i];
                }
            }

            if (curentSubtitleDataToCutscene == null)
            {
                Debug.LogError("curentSubtitleDataToCutscene == null");
            }

            this.curentSubtitile = -1;
            // Subtitle visibility follows the captions option; the text itself is filled in frame
            // by frame.
            this.subtitle.gameObject.SetActive(Config.instance.playerConfig.options.gameplay.showCaptionsInCutscenes);
        }

        private IEnumerator WaitForVideoToEnd()
        {
            // Escape is read straight from Unity's Input, so it skips the video even while
            // InputManager blocks key input.
            while (IsVideoPlaying())
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // SkipVideo already runs AfterSkipOrEndVideo once; it runs again after the
                    // loop, which only activates the same canvas again.
                    SkipVideo();
                    break;
                }

                UpdateSubTitle();

                yield return null;
            }

            videoContainer.SetActive(false);
            // Unpausing before OnVideoEnd means the callback runs with time, input and audio
            // already restored.
            UnpauseGame();
            this.subtitle.gameObject.SetActive(false);
            AfterSkipOrEndVideo();

            if (OnVideoEnd != null)
            {
                OnVideoEnd();
            }
        }

        public bool IsVideoPlaying()
        {
            // Also true while the clip is still preparing after Play(), so the wait loop does not
            // exit in its first frames before isPlaying turns on.
            return videoPlayer.isPlaying || !videoPlayer.isPrepared;
        }

        public void SkipVideo()
        {
            videoPlayer.Stop();
            AfterSkipOrEndVideo();
        }

        private void AfterSkipOrEndVideo()
        {
            Debug.Log("AfterSkipOrEndVideo videoNamePlayVideo=" + videoNamePlayVideo);

            // Errors here, such as an unassigned canvas, are logged rather than thrown, so the
            // coroutine still reaches OnVideoEnd.
            try
            {
                if (videoNamePlayVideo == "cutscene_last_LandScape" || videoNamePlayVideo == "cutscene_last")
                {
                    lastDutyFinalCanvas.gameObject.SetActive(true);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("try catch AfterSkipOrEndVideo");
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The guard matters because ToggleScrollWheel flips state: a second pause without an
        /// unpause between them would toggle it back.
        /// </summary>
        private void PauseGame()
        {
            if (gamePausedForVideo)
            {
                return;
            }

            gamePausedForVideo = true;
            UserInput.keyInputEnabled = false;
            UserInput.SetCursorState(CursorLockMode.Locked, false);
            UserInput.ToggleScrollWheel();
            TimeController.PauseGame();
            AudioManager.instance.Mute(AudioManager.MuteReason.CUTSCENE);
        }

        private void UnpauseGame()
        {
            if (!gamePausedForVideo)
            {
                return;
            }

            gamePausedForVideo = false;
            TimeController.UnPauseGame();
            UserInput.keyInputEnabled = true;
            UserInput.ToggleScrollWheel();
            UserInput.SetCursorState(CursorLockMode.None, true);
            //Set the last position of the mouse on screen, so you don't jump back to the last mouse pos
            CameraManager.instance.GameCamera.SetLastPostionOnMousePosition();
            AudioManager.instance.UnMute(AudioManager.MuteReason.CUTSCENE);
        }

        private void UpdateSubTitle()
        {
            if (curentSubtitleDataToCutscene != null)
            {
                int newi = curentSubtitile;
                bool isAny = false;

                // First clears the text once the shown line's window has passed, or before any
                // line is shown. It then checks whether the next line's window has begun.
                if (curentSubtitleDataToCutscene.subtitleDatas.Length > curentSubtitile && curentSubtitile >= 0)
                {
                    if (videoPlayer.time > curentSubtitleDataToCutscene.subtitleDatas[curentSubtitile].timeStart && videoPlayer.time < curentSubtitleDataToCutscene.subtitleDatas[curentSubtitile].timeEnd)
                    {
                        isAny = true;
                    }
                }

                if (!isAny)
                {
                    subtitle.text = string.Empty;
                }

                if (curentSubtitleDataToCutscene.subtitleDatas.Length > curentSubtitile + 1)
                {
                    if (videoPlayer.time > curentSubtitleDataToCutscene.subtitleDatas[curentSubtitile + 1].timeStart && videoPlayer.time < curentSubtitleDataToCutscene.subtitleDatas[curentSubtitile + 1].timeEnd)
                    {
                        newi = (curentSubtitile + 1);
                    }
                }

                if (curentSubtitile != newi)
                {
                    subtitleCurent = LEManager.Get(string.Format("text.descriptions.{0}", curentSubtitleDataToCutscene.subtitleDatas[newi].key));
                    subtitle.text = subtitleCurent;
                }

                curentSubtitile = newi;
            }
        }
    }
}
