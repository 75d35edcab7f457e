/*
 * Shows one objective as a list row by filling its localized title and description from the
 * objective's Id, then styling the row by completion state. In-progress objectives show remaining
 * duties and a progress bar. Completed and failed objectives switch to the matching background,
 * ribbon and checkmark through Success or Failure. The row is filled through UpdateElementData,
 * which the ListElement base class defines.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.operator112.UI.common;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class ObjectiveLabel : ListElement<GenericObjective>
    {
        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private TextMeshProUGUI objectiveText;
        [SerializeField]
        private TextMeshProUGUI dutiesLeftText;
        [SerializeField]
        private TextMeshProUGUI statusText;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Image checkmarkTicked;
        [SerializeField]
        private Image checkmarkUnticked;
        [SerializeField]
        private Image ribbonSuccess;
        [SerializeField]
        private Image ribbonFailure;

        [SerializeField]
        private Sprite backgroundInProgress;
        [SerializeField]
        private Sprite backgroundSuccess;
        [SerializeField]
        private Sprite backgroundFailure;

        [Header("Progress Bar")]
        [SerializeField]
        private TextMeshProUGUI progressText;
        [SerializeField]
        private Image progressBarImage;
        [SerializeField]
        private Sprite successProgressBarSprite;
        [SerializeField]
        private Slider progressBar;

        /// <summary>
        /// Lowest value the slider shows while in progress, so a barely started objective still
        /// shows a visible sliver of bar.
        /// </summary>
        const float MIN_WIDTH = 10;

        /// <summary>
        /// Localization keys are built from element.Id, e.g. an Id "X" reads "text.names.X" and
        /// "text.descriptions.X". The state branches only switch elements on or off, so anything
        /// they leave alone keeps its earlier look.
        /// </summary>
        protected override void UpdateElementData(GenericObjective element)
        {
            titleText.text = LocalizationEditor.LEManager.Get($"text.names.{element.Id}");
            objectiveText.text = LocalizationEditor.LEManager.Get($"text.descriptions.{element.Id}");
            switch (element.CompletionState)
            {
                // UNKNOWN leaves status, duties and progress exactly as they were.
                case ObjectiveCompletionState.UNKNOWN:
                    break;
                case ObjectiveCompletionState.IN_PROGRESS:
                    statusText.text = LocalizationEditor.LEManager.Get("text.descriptions.InProgress");
                    // Remaining duties are the start duty plus the required count minus the
                    // current duty. Starting on duty 3 with 5 to complete, on duty 6 this shows 2.
                    dutiesLeftText.text = LocalizationEditor.LEManager.GetFormat("text.descriptions.DutiesLeft", element.startedOnDutyNumber + element.DutiesToComplete - LevelDataHelper.DutyNumber);
                    // With DutiesToComplete at 999999 the text is still filled above but is then
                    // disabled, so it never shows.
                    if (element.DutiesToComplete == 999999)
                    {
                        dutiesLeftText.enabled = false;
                    }
                    SetProgress(element);
                    break;
                case ObjectiveCompletionState.COMPLETED:
                    statusText.text = LocalizationEditor.LEManager.Get("text.descriptions.Success");
                    Success();
                    break;
                case ObjectiveCompletionState.FAILED:
                    statusText.text = LocalizationEditor.LEManager.Get("text.descriptions.MissionFailed");
                    // The bar is hidden here because Failure does not touch it, unlike Success.
                    progressBar.gameObject.SetActive(false);
                    Failure();
                    break;
                default:
                    // Any state outside the four handled values throws rather than leaving the row
                    // half styled.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetProgress(IGameObjective element)
        {
            // Progress is treated as a 0..1 fraction and scaled to the slider's 0..100 range.
            var progress = element.CalculateProgress(true);
            progressBar.gameObject.SetActive(element.HasProgressBar);
            // The bar is clamped to at least MIN_WIDTH while the text can go lower. At 0.05 the
            // bar sits at 10 but the text reads "5%". At 1.2 both stop at 100.
            progressBar.value = Mathf.Clamp(progress * 100, MIN_WIDTH, 100);
            progressText.text = $"{Mathf.Clamp(Mathf.FloorToInt(progress * 100), 0, 100)}%";
        }

        /// <summary>
        /// Forces the row to a full 100% and the success sprite whatever progress was computed, and
        /// hides the duties counter.
        /// </summary>
        public void Success()
        {
            checkmarkTicked.gameObject.SetActive(true);
            checkmarkUnticked.gameObject.SetActive(false);
            background.sprite = backgroundSuccess;
            dutiesLeftText.gameObject.SetActive(false);
            ribbonSuccess.gameObject.SetActive(true);
            progressBar.value = 100;
            progressText.text = $"{100}%";
            progressBarImage.sprite = successProgressBarSprite;
        }


        public void Failure()
        {
            background.sprite = backgroundFailure;
            dutiesLeftText.gameObject.SetActive(false);
            ribbonFailure.gameObject.SetActive(true);
        }
    }
}
