/*
 * Runs a separate reset-confirmation panel: its reset button restores the default player options,
 * reloads audio and has the parent options screen reload its tabs. Init must be called first,
 * because ResetData uses the parent it stores. Unlike OptionsPanel.ResetData, it does not change
 * the language.
 */
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.options
{
    public class ResetPanel : MonoBehaviour
    {
        [SerializeField]
        private Button resetBtn;
        [SerializeField]
        private Button cancelBtn;

        private OptionsPanel parent;

        public void Init(OptionsPanel parent)
        {
            ButtonAssignment.Assign(resetBtn, ResetData, ClickType.NORMAL);
            ButtonAssignment.Assign(cancelBtn, Cancel, ClickType.NORMAL);
            this.parent = parent;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void ResetData()
        {
            Singleton<Config>.instance.ResetPlayerOptions();
            AudioMixer.LoadFromConfig();
            // Makes the parent options screen reload its tabs from the reset config before this
            // panel hides itself.
            parent.Activate();
            Cancel();
        }

        public void Cancel()
        {
            gameObject.SetActive(false);
        }
    }
}
