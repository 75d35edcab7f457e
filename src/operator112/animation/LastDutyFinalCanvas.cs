/*
 * Final screen shown when the last duty ends. Each time it is enabled, it fills both texts from
 * localization, unlocks and shows the cursor, and logs an analytics event. The continue button
 * ends the running cutscene when inCutscene is set, and otherwise just hides this canvas. The
 * store button opens a store page and logs its own event.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using TMPro;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.animation
{
    public class LastDutyFinalCanvas : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI continuedText;
        [SerializeField]
        private TextMeshProUGUI ifzText;
        [SerializeField]
        private Button storeBtn;
        [SerializeField]
        private Button continueBtn;
        /// <summary>
        /// True when the canvas sits inside a cutscene, so Continue goes through
        /// Cutscenes.EndCutscene, whose cleanup chain unpauses the game.
        /// </summary>
        [SerializeField]
        private bool inCutscene = true;

        private void Awake()
        {
            storeBtn.onClick.AddListener(OnStoreClickAction);
            continueBtn.onClick.AddListener(OnContinueClickAction);
        }

        private void OnEnable()
        {
            continuedText.text = LocalizationEditor.LEManager.Get("text.descriptions.mission_last_main_fail");
            // GetFormat inserts the given title string into the localized description.
            ifzText.text = LocalizationEditor.LEManager.GetFormat("text.descriptions.InInfectionFreeZoneGame", "INFECTION FREE ZONE");
            UserInput.SetCursorState(CursorLockMode.None, true);
            GameStateManager.instance.GaV4.LogEvent("LastDutyCanvas", nameof(OnEnable), nameof(OnEnable), 0);
        }

        private void OnContinueClickAction()
        {
            if (inCutscene)
            {
                Cutscenes.instance.EndCutscene();
            }
            else
            {
                gameObject.SetActive(false);
                Debug.Log("OnContinueClickAction");
            }
        }

        private void OnStoreClickAction()
        {
            OpenUrl("https://store.steampowered.com/app/1465460");
            GameStateManager.instance.GaV4.LogEvent("LastDutyCanvas", "ShowStore", "ShowStore", 0);
        }

        private void OpenUrl(string url)
        {
            // Uses the Steam overlay when the Steam API is initialized, and the system's default
            // browser otherwise.
            if (SteamManager.Initialized)
            {
                SteamFriends.ActivateGameOverlayToWebPage(url);
            }
            else
            {
                Application.OpenURL(url);
            }
        }
    }
}
