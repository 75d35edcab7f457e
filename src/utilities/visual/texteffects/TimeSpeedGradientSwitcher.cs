/*
 * Switches a button between two sprite sets chosen by nonHighlightedGraphicOn. UpdateButton
 * applies spriteStateOn and spriteNormalOn while the flag is true and the Off pair once GradientOn
 * clears it. GradientOn also calls highlightGroup.ToggleGradients with this switcher, while
 * GradientOff only sets the flag back. GradientOnOff turns an off switcher on, and turns a toggle
 * switcher that is on off, passing the state to connectedGradientSwitcher. With startsOn,
 * DutyStarted triggers GradientOn, and OnDestroy unsubscribes it.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.utilities.visual.texteffects
{
    public class TimeSpeedGradientSwitcher : MonoBehaviour
    {
        public bool startsOn;
        public bool isToggle;
        public TimeSpeedGradientSwitcher connectedGradientSwitcher;

        public TimeButtonHighlightGroup highlightGroup;

        public GameObject highlightedGraphic;

        public GameObject nonHighlightedGraphic;

        [SerializeField] private Button button;

        [Header("spriteStateOn")]
        [SerializeField] private SpriteState spriteStateOn;

        [SerializeField] private Sprite spriteNormalOn;

        [Header("spriteStateOff")]
        [SerializeField] private SpriteState spriteStateOff;

        [SerializeField] private Sprite spriteNormalOff;

        private bool forceUpdateOnLeave;

        /// <summary>
        /// Starts true, so Start shows the On sprites until GradientOn runs.
        /// </summary>
        private bool nonHighlightedGraphicOn = true;




        void Start()
        {
            if (startsOn)
            {
                GameManager.instance.DutyStarted += GradientOn;
            }
            UpdateButton();
        }

        void UpdateButton()
        {
            forceUpdateOnLeave = false;
            if (nonHighlightedGraphicOn == true)
            {
               
                button.spriteState = spriteStateOn;
                // Only an Image target gets its base sprite swapped; other Graphic types keep
                // theirs while spriteState still changes.
                if (this.button.targetGraphic is Image)
                {
                    (this.button.targetGraphic as Image).sprite = this.spriteNormalOn;
                }
            }
            else
            {
                button.spriteState = spriteStateOff;
                if (this.button.targetGraphic is Image)
                {
                    (this.button.targetGraphic as Image).sprite = this.spriteNormalOff;
                }
            }

        }

        void GradientOnOff()
        {
            if (nonHighlightedGraphicOn == true)
            {
                GradientOn();
            }
            else if (isToggle)
            {
                GradientOff();
                if (isToggle == true)
                {
                    connectedGradientSwitcher.GradientOn();
                }
            }
        }

        void OnDestroy()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.DutyStarted -= GradientOn;
            }
        }

        public void GradientOff()
        {
            nonHighlightedGraphicOn = true;
            UpdateButton();
        }

        public void GradientOn()
        {
            nonHighlightedGraphicOn = false;
            UpdateButton();

            // Runs after this switcher has updated its own sprites; highlightGroup must be
            // assigned.
            highlightGroup.ToggleGradients(this);
        }
    }
}
