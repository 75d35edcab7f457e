/*
 * List entry for a radio message that shows the message text and an in-game clock time stamp, and
 * sends the game camera after a unit when clicked. SetText fills both the text and the time label.
 * SetUnitTransform only stores the transform. ButtonAction reads that transform at click time, so
 * the unit may be set before or after SetText.
 */
using System;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.units;
using LocalizationEditor;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    public class RadioMessageLabel : ClickableListElement<RadioMessage>
    {
        [SerializeField] private TextMeshProUGUI messageText;
        [SerializeField] private TextMeshProUGUI timeText;
        [SerializeField] private TooltipTrigger _tooltipTrigger;
        private Transform focusUnit;
        public Transform FocusUnit => focusUnit;

        void Start()
        {
            base.Start();
        }

        protected override void ButtonAction()
        {
            // Follows whatever transform was last set; it is still null if SetUnitTransform was
            // never called.
            CameraManager.instance.GameCamera.Follow(focusUnit, 5f);
        }

        protected override void UpdateElementData(RadioMessage element)
        {
        }

        public void SetUnitTransform(Transform unitTransform)
        {
            focusUnit = unitTransform;
        }

        public void SetText(string message)
        {
            messageText.text = message;
            // A text longer than 13 characters gets a tooltip holding the full text; a text of
            // exactly 13 characters or fewer turns the tooltip off.
            if (message.Length > 13)
            {
                this._tooltipTrigger.enabled = true;
                this._tooltipTrigger.SetTooltip(new TooltipText(message));
            }
            else
            {
                this._tooltipTrigger.enabled = false;
            }

            // Without a GameManager instance or level data, the time label is left unchanged.
            if (GameManager.instance != null && GameManager.instance.levelData != null)
            {
                try
                {
                    TimeSpan timeSpan = TimeSpan.FromSeconds(com.drarezo.operator112.gamelogic.TimeController.TimeSinceDutyStart);
                    int number = GameManager.instance.levelData.dutyNumber;
                    DateTime dutyStartTime = DutyDateUtil.GetDutyStartTime(number, GameManager.instance.levelData);
                    // Maps duty progress onto a 12-hour in-game shift: if TimeSinceDutyStart is
                    // half of DutyTime, 6 hours are added to the duty start time before
                    // formatting.
                    dutyStartTime = dutyStartTime.AddHours(12f * com.drarezo.operator112.gamelogic.TimeController.TimeSinceDutyStart
                        / com.drarezo.operator112.gamelogic.TimeController.DutyTime
                    );

                    this.timeText.text = DutyDateUtil.FormatTime(dutyStartTime);
                }
                catch (Exception e)
                {
                    Debug.LogError("timeSpan problem Cheat SetInfinityDuty?");
                    Debug.LogException(e);
                }
            }
        }
    }
}
