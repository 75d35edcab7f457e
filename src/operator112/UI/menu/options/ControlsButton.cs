/*
 * One rebindable key button in the controls panel. Clicking it enters capture mode and tells the
 * panel to show its key-change hint. The next key event seen in OnGUI becomes the binding, shown
 * by its KeyCode name, and capture ends.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using com.drarezo.operator112.utils;

namespace com.drarezo.operator112.UI.menu.options
{
    public class ControlsButton : MonoBehaviour
    {
        [SerializeField] Button button;
        [SerializeField] TextMeshProUGUI text;

        KeyCode currentButton;
        ControlsOptionsPanel parent;
        bool setting;

        public void Init(ControlsOptionsPanel parent)
        {
            this.parent = parent;
            ButtonAssignment.Assign(button, StartSetting, ClickType.NORMAL);
        }

        /// <summary>
        /// The options store keys as ints, which are converted to KeyCode here and back to int in
        /// GetKeyInt.
        /// </summary>
        public void Activate(int keyCode)
        {
            SetCurrentButton((KeyCode)keyCode);
        }

        public int GetKeyInt()
        {
            return (int)currentButton;
        }

        void OnGUI()
        {
            if (setting)
            {
                // Escape cancels: capture ends and the previous key stays. Any other key replaces
                // it. Capture ends on the first key event, so a later key-up in the same frame is
                // ignored.
                if (EventSystem.current != null && Event.current.isKey)
                {
                    if (Event.current.keyCode != KeyCode.Escape)
                    {
                        SetCurrentButton(Event.current.keyCode);
                    }

                    EndSetting();
                }
            }
        }

        public void SetCurrentButton(KeyCode newButton)
        {
            currentButton = newButton;
            text.text = currentButton.ToString();
        }

        public void StartSetting()
        {
            setting = true;
            parent.ShowChangeKeyInfo(true);
        }

        public void EndSetting()
        {
            setting = false;
            parent.ShowChangeKeyInfo(false);
        }
    }
}
