/*
 * Drives a button's interactable state and its explanatory tooltip from the blocking state kept by
 * BlockingForReason. SetBlocking passes the request to the base class and then makes the button
 * interactable only when not blocking. If a tooltip trigger is assigned, SetBlocking enables it
 * only while blocking and fills its text from keys. The first matching reason flag picks which
 * entry of keys is localized into the tooltip.
 */
using LocalizationEditor;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace com.drarezo.operator112.UI.common
{
    public class ButtonInteractableChange : BlockingForReason
    {
        [SerializeField] private Button button;
        /// <summary>
        /// Localization keys indexed by reason: 0 for progress data, 1 for view-only, 2 for Reason3
        /// and 3 for money; an empty entry means no tooltip for that reason.
        /// </summary>
        [SerializeField] private List<string> keys;
        [SerializeField] private TooltipTrigger buttonToolTipTriger;

        public Button Button => button;


        private void Awake()
        {
            // Starts with blocking as the inverse of the button's interactable flag as set in the
            // scene, so an interactable button starts out unblocked.
            blocking = !button.interactable;
        }


        public override void SetBlocking(bool _blocking, EButtonInteractableReson reason)
        {
            base.SetBlocking(_blocking, reason);
            if (button != null)
                button.interactable = !blocking;
            else if (this != null) // case item not assing in inspector
                Debug.LogError("ButtonInteractableChange button is null why??", gameObject);
            else
                Debug.LogError("ButtonInteractableChange button is null why?");


            if (buttonToolTipTriger != null)
            {
                buttonToolTipTriger.enabled = blocking;
                SetKeyToTooltip();
            }
        }

        /// <summary>
        /// Does nothing when not blocking, because SetBlocking has already disabled the trigger in
        /// that case.
        /// </summary>
        private void SetKeyToTooltip()
        {
            if (blocking)
            {
                int index = 0;
                // Flags are tested in a fixed priority. With ReasonOnlyView and ReasonMoney both
                // set, index is 1, and if no listed flag is set, index stays 0.
                if ((buttonBlockReason & EButtonInteractableReson.ReasonProgresData) == EButtonInteractableReson.ReasonProgresData)
                    index = 0;
                else if ((buttonBlockReason & EButtonInteractableReson.ReasonOnlyView) == EButtonInteractableReson.ReasonOnlyView)
                    index = 1;
                else if ((buttonBlockReason & EButtonInteractableReson.Reason3) == EButtonInteractableReson.Reason3)
                    index = 2;
                else if ((buttonBlockReason & EButtonInteractableReson.ReasonMoney) == EButtonInteractableReson.ReasonMoney)
                    index = 3;

                if (index < keys.Count)
                {
                    if (!string.IsNullOrEmpty(keys[index]))
                    {
                        buttonToolTipTriger.enabled = true;
                        buttonToolTipTriger.tooltip = new TooltipText(LEManager.Get(keys[index]), "#FFFFFF", 12f, TextAlignmentOptions.Left);
                    }
                    else
                    {
                        buttonToolTipTriger.enabled = false;
                    }
                }
                else
                {
                    // On this path the trigger stays enabled from SetBlocking, but its tooltip
                    // text is left unchanged.
                    Debug.LogError("you shoud add key to tooltip? index=" + index + " buttonBlockReason=" + (int)buttonBlockReason, gameObject);
                }
            }

        }

    }
}
