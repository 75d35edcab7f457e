/*
 * Plays the credits sequence. After a two-second real-time wait it shows authors one at a time,
 * then a voice-over timeline, then backer names read from text files in pages, then an extra text
 * timeline, and finally raises OnCreditsStopped. Each part is a PlayableDirector, and a coroutine
 * waits for it to stop playing. Holding Space pauses three of the timelines and keeps the wait
 * loop holding. The skip button raises the same stop event early, and menu music is swapped for
 * credits music until destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.drarezo.operator112.UI.menu;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using LEManager = LocalizationEditor.LEManager;

namespace com.drarezo.operator112.credits
{
    public class Credits : MonoBehaviour
    {
        /// <summary>
        /// Subfolder under the streaming assets path that holds the backer name files.
        /// </summary>
        private const string PathPrefix = "/Credits/";

        [Header("Authors")]
        [SerializeField]
        private TextMeshProUGUI fullNameText;

        [SerializeField]
        private TextMeshProUGUI positionText;

        [SerializeField]
        private Image portraitImage;

        [SerializeField]
        private PlayableDirector authorsDirector;

        [SerializeField]
        private AuthorsLibrary authorsLibrary;

        [Header("VoiceOver Authors")]
        [SerializeField]
        private PlayableDirector voiceoverAuthorsDirector;

        [Header("Kickstarters")]
        [SerializeField]
        private TextMeshProUGUI[] personsNameRows;

        [SerializeField]
        private PlayableDirector kickstarterBackersDirector;

        [SerializeField]
        private KickstartersBackersLibrary kickstartersBackersLibrary;

        [SerializeField]
        private TextMeshProUGUI specialThanksText;

        [Header("Additional Text")]
        [SerializeField]
        private PlayableDirector additionalTextDirector;

        [SerializeField]
        private TextMeshProUGUI additionalText;

        [Header("Buttons")]
        [SerializeField]
        private Button skipButton;

        [SerializeField]
        private TextMeshProUGUI skipButtonText;

        [Header("Video")]
        [SerializeField]
        private GameObject videoHolder;

        [Header("Music")]
        [SerializeField]
        private AudioClip creditsClip;

        /// <summary>
        /// True while Space holds the timelines paused; it keeps WaitForAnimationToFinish waiting
        /// even though the graph is no longer playing.
        /// </summary>
        private bool stopped;

        /// <summary>
        /// Static, so subscribers are kept across credits instances; InvokeOnCreditsStopped clears
        /// it after raising it once.
        /// </summary>
        public static event Action OnCreditsStopped;

        private void Awake()
        {
            ButtonAssignment.Assign(skipButton, InvokeOnCreditsStopped, ClickType.NORMAL, null);
            SetSkipCreditsButtonText();
        }

        private void SetSkipCreditsButtonText()
        {
            if (skipButtonText == null)
            {
                return;
            }
            skipButtonText.text = LEManager.Get("text.descriptions.SKIP_CREDITS");
        }

        private void Update()
        {
            if (Input.GetKey(KeyCode.Space))
            {
                // Pauses only on the first frame of the hold, and later frames just keep stopped
                // true.
                if (!stopped)
                {
                    PauseDirector(authorsDirector);
                    PauseDirector(kickstarterBackersDirector);
                    PauseDirector(voiceoverAuthorsDirector);
                }
                stopped = true;
            }
            else
            {
                // Runs on every frame that Space is up, and resumes only what is actually paused.
                UnpauseDirector(authorsDirector);
                UnpauseDirector(kickstarterBackersDirector);
                UnpauseDirector(voiceoverAuthorsDirector);
            }
        }

        private void PauseDirector(PlayableDirector playableDirector)
        {
            PlayableGraph playableGraph = playableDirector.playableGraph;
            // Skips directors whose graph has not been built yet.
            if (playableGraph.IsValid())
            {
                PlayableExtensions.Pause(playableDirector.playableGraph.GetRootPlayable(0));
            }
        }

        private void UnpauseDirector(PlayableDirector playableDirector)
        {
            PlayableGraph playableGraph = playableDirector.playableGraph;
            if (playableGraph.IsValid())
            {
                PlayableGraph playableGraph2 = playableDirector.playableGraph;
                // Handles a root playable paused by PauseDirector, while the director state check
                // below covers a director paused through its own API.
                if (PlayableExtensions.GetPlayState(playableGraph2.GetRootPlayable(0)) == PlayState.Paused)
                {
                    PlayableExtensions.Play(playableDirector.playableGraph.GetRootPlayable(0));
                    stopped = false;
                }
            }
            if (playableDirector.state == PlayState.Paused)
            {
                playableDirector.Resume();
                stopped = false;
            }
        }

        private IEnumerator Start()
        {
            if (MonoBehaviourSingleton<MenuAudio>.instance != null)
            {
                MonoBehaviourSingleton<MenuAudio>.instance.SetMusic(creditsClip);
                MonoBehaviourSingleton<MenuAudio>.instance.PauseAmbient();
            }
            // Kept hidden during the initial wait so that no empty author card shows before the
            // first entry is filled in.
            authorsDirector.gameObject.SetActive(false);
            // A real-time wait, so it is unaffected by Time.timeScale.
            yield return new WaitForSecondsRealtime(2f);
            yield return PlayAnimationForCreditPersons();
        }

        private void OnDestroy()
        {
            if (MonoBehaviourSingleton<MenuAudio>.instance != null)
            {
                MonoBehaviourSingleton<MenuAudio>.instance.SetMainMusic();
                MonoBehaviourSingleton<MenuAudio>.instance.UnPauseAmbient();
            }
        }

        private IEnumerator PlayAnimationForCreditPersons()
        {
            authorsDirector.gameObject.SetActive(true);
            yield return PlayAuthorsAnimations();
            authorsDirector.gameObject.SetActive(false);
            yield return PlayVoiceOverAuthorsAnimations();
            kickstarterBackersDirector.gameObject.SetActive(true);
            yield return PlayKickStarterBackersAnimations();
            kickstarterBackersDirector.gameObject.SetActive(false);
            additionalTextDirector.gameObject.SetActive(true);
            yield return PlayAdditionalTextAnimation();
            additionalTextDirector.gameObject.SetActive(false);
            // Normal completion raises the same event as the skip button.
            InvokeOnCreditsStopped();
        }

        private void InvokeOnCreditsStopped()
        {
            // The event is nulled after firing, so a later call, such as a skip after the end,
            // does nothing unless something subscribed again.
            if (Credits.OnCreditsStopped == null)
            {
                return;
            }
            Credits.OnCreditsStopped();
            Credits.OnCreditsStopped = null;
        }

        private IEnumerator PlayAuthorsAnimations()
        {
            foreach (CreditPerson creditPerson in authorsLibrary.creditPersons)
            {
                fullNameText.text = creditPerson.personName;
                positionText.text = LEManager.Get($"text.descriptions.{creditPerson.positionKey}");
                portraitImage.sprite = creditPerson.portraitsSprite;
                // The same timeline replays for each person after the fields are set, and the next
                // person waits until it finishes.
                authorsDirector.Play();
                yield return WaitForAnimationToFinish(authorsDirector);
            }
        }

        private IEnumerator PlayKickStarterBackersAnimations()
        {
            foreach (KickstarterBackers creditsRow in kickstartersBackersLibrary.creditsRows)
            {
                specialThanksText.text = LEManager.Get($"text.descriptions.{creditsRow.rowTitleKey}");
                string path = $"{Application.streamingAssetsPath}{PathPrefix}{creditsRow.fileWithNames}";
                // If a row's file is missing, no page plays for that row, though its title text
                // has already been set.
                if (File.Exists(path))
                {
                    List<string> names = new List<string>();
                    using (StreamReader streamReader = new StreamReader(path))
                    {
                        string text;
                        while ((text = streamReader.ReadLine()) != null)
                        {
                            // Names may be spread across lines and comma-separated within a line,
                            // and empty entries from doubled or trailing commas are dropped.
                            names.AddRange(text.Split(new char[1]
                            {
                                ','
                            }, StringSplitOptions.RemoveEmptyEntries));
                        }
                        streamReader.Close();
                    }
                    while (names.Count > 0)
                    {
                        // Screens with an aspect above 1.8 get 13 names per column and others get
                        // 20. Each pass shows up to four columns and removes those names, so the
                        // loop pages until the list is empty.
                        FillRowsWithNames(MonoBehaviourSingleton<CameraManager>.instance.UiCamera.aspect > 1.8f ? 13 : 20, names);
                        kickstarterBackersDirector.Play();
                        yield return WaitForAnimationToFinish(kickstarterBackersDirector);
                    }
                }
            }
        }

        private IEnumerator PlayAdditionalTextAnimation()
        {
            additionalTextDirector.Play();
            yield return WaitForAnimationToFinish(additionalTextDirector);
        }

        private void FillRowsWithNames(int amountOfNamesInRow, List<string> names)
        {
            // Fills the four columns from consecutive slices; with 13 per column, column 0 takes
            // names 0–12, column 1 takes 13–25, and columns past the end get empty text.
            for (int i = 0; i < 4; i++)
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int j = i * amountOfNamesInRow; j < i * amountOfNamesInRow + amountOfNamesInRow; j++)
                {
                    if (names.Count > j)
                    {
                        stringBuilder.AppendLine(names[j]);
                    }
                    else
                    {
                        break;
                    }
                }
                personsNameRows[i].text = stringBuilder.ToString();
            }
            // Removes the page just shown, and a final partial page clears the list, which ends
            // the caller's loop. For example, 60 names at 13 per column remove 52 and leave 8 for
            // the next page.
            if (names.Count >= amountOfNamesInRow * 4)
            {
                names.RemoveRange(0, amountOfNamesInRow * 4);
            }
            else
            {
                names.Clear();
            }
        }

        private IEnumerator PlayVoiceOverAuthorsAnimations()
        {
            voiceoverAuthorsDirector.Play();
            yield return WaitForAnimationToFinish(voiceoverAuthorsDirector);
            voiceoverAuthorsDirector.gameObject.SetActive(false);
        }

        private IEnumerator WaitForAnimationToFinish(PlayableDirector playableDirector)
        {
            // Waits while the graph is valid and its root is playing, or while Space has the
            // credits paused; an invalid graph with no pause ends the wait at once.
            while (playableDirector.playableGraph.IsValid() && PlayableExtensions.GetPlayState(playableDirector.playableGraph.GetRootPlayable(0)) == PlayState.Playing || stopped)
            {
                yield return null;
            }
        }

        public void SetVideoActive(bool isActive)
        {
            videoHolder.SetActive(isActive);
        }
    }
}
