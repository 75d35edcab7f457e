/*
 * Restarts the add-district tutorial when its button is clicked, choosing the campaign or
 * free-game version from the current level's campaign flag and starting it through
 * TutorialManager.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.tutorials;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class ReplayAddDistrictsTutorialButton : MonoBehaviour
    {

        [SerializeField] private Button button;

        private void Start()
        {
            ButtonAssignment.Assign(button, ReplayTutorial, ClickType.NORMAL, null);
        }

        private void ReplayTutorial()
        {
            // Reads the current level data at click time, so the choice follows whichever mode is
            // active then.
            var isCampaignPlay = LevelDataHelper.GetLevelData().campaignData.isCampaignPlay;
            var tutorialName = isCampaignPlay ? "tutorial_v2_add_district_campaign" : "tutorial_v2_add_district_freegame";
            MonoBehaviourSingleton<TutorialManager>.instance.StartTutorialFromConsole(tutorialName);
        }
    }
}
