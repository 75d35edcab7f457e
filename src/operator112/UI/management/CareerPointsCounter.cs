/*
 * Shows the career points as a localized label and hides the label and its background during
 * campaign play. It subscribes to LevelDataHelper.CareerPointsUpdated in Awake, draws the current
 * value from the level data once in Start, and unsubscribes in OnDestroy.
 */
using UnityEngine;
using TMPro;
using com.drarezo.operator112.gamelogic;

namespace com.drarezo.operator112.UI.management
{
    public class CareerPointsCounter : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI careerPointsText;

        [SerializeField]
        private UnityEngine.UI.Image background;

        private void Awake()
        {
            LevelDataHelper.CareerPointsUpdated += OnCareerPointsUpdated;
        }
        private void Start()
        {
            LevelData levelData = LevelDataHelper.GetLevelData();
            if (levelData != null)
            {
                OnCareerPointsUpdated(levelData.campaignData.isCampaignPlay, levelData.CareerPoints);
            }
            else
            {
                Debug.LogWarning("levelData is null");
            }
        }

        private void OnDestroy()
        {
            LevelDataHelper.CareerPointsUpdated -= OnCareerPointsUpdated;
        }

        private void OnCareerPointsUpdated(bool isCampaign, int careerPoints)
        {
            // In campaign play both objects are hidden, but the text is still updated below.
            this.careerPointsText.gameObject.SetActive(!isCampaign);
            this.background.gameObject.SetActive(!isCampaign);
            // string.Format throws if the localized string is null or uses a placeholder beyond
            // {0}; the error is logged and the previous text stays.
            try
            {
                careerPointsText.text = string.Format(LocalizationEditor.LEManager.Get("text.descriptions.CareerPointsSpecial3"), careerPoints.ToString());
            }
            catch
            {
                Debug.LogError("LEManager.Get string.Format");
            }
        }
    }
}
