/*
 * Options panel for key bindings and movement speeds, moving values between a ControlsOptions
 * object and sixteen ControlsButton instances plus two sliders. Init must run first: it gives each
 * button this panel for the key-change hint and sets the keyboard slider's range. Activate copies
 * the options into the controls. Confirm writes the controls back into the options object it is
 * given without saving it, so saving is up to the caller.
 */
using com.drarezo.operator112.util;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.options
{
    public class ControlsOptionsPanel : MonoBehaviour
    {
        /// <summary>
        /// Range of scroll speed that is mapped onto the mouse slider, which is treated as a 0..1
        /// fraction.
        /// </summary>
        const float SCROLL_MAX = 35;
        const float SCROLL_MIN = 5;

        /// <summary>
        /// Keyboard speed is stored unchanged from the slider, so these limits also bound the
        /// stored value.
        /// </summary>
        const float KEYBOARD_SPEED_MIN = 1;
        const float KEYBOARD_SPEED_MAX = 10;

        [SerializeField] ControlsButton upBtn;
        [SerializeField] ControlsButton downBtn;
        [SerializeField] ControlsButton leftBtn;
        [SerializeField] ControlsButton rightBtn;

        [SerializeField] ControlsButton speed1Btn;
        [SerializeField] ControlsButton speed2Btn;
        [SerializeField] ControlsButton speed3Btn;
        [SerializeField] ControlsButton speed4Btn;

        [SerializeField] ControlsButton pauseBtn;
        [SerializeField] ControlsButton patrolBtn;
        [SerializeField] ControlsButton goToBaseBtn;
        [SerializeField] ControlsButton goToAssignedPlaceBtn;

        [SerializeField] ControlsButton showManagementBtn;
        [SerializeField] ControlsButton bossModeBtn;

        [SerializeField] ControlsButton zoomInBtn;
        [SerializeField] ControlsButton zoomOutBtn;

        [SerializeField] Slider mouseSpeedSlider;
        [SerializeField] Slider keyboardMovementSpeed;

        [SerializeField] GameObject changeKeyInfo;

        /// <summary>
        /// Called by the buttons when key capture starts and when it ends.
        /// </summary>
        public void ShowChangeKeyInfo(bool value)
        {
            changeKeyInfo.SetActive(value);
        }

        public void Init()
        {
            upBtn.Init(this);
            downBtn.Init(this);
            leftBtn.Init(this);
            rightBtn.Init(this);

            speed1Btn.Init(this);
            speed2Btn.Init(this);
            speed3Btn.Init(this);
            speed4Btn.Init(this);

            pauseBtn.Init(this);
            patrolBtn.Init(this);
            goToBaseBtn.Init(this);
            goToAssignedPlaceBtn.Init(this);

            showManagementBtn.Init(this);
            bossModeBtn.Init(this);

            zoomInBtn.Init(this);
            zoomOutBtn.Init(this);

            // Unity sliders clamp their value to their range, so setting this range before
            // Activate lets a stored keyboard speed between 1 and 10 show as it is.
            keyboardMovementSpeed.maxValue = KEYBOARD_SPEED_MAX;
            keyboardMovementSpeed.minValue = KEYBOARD_SPEED_MIN;  
        }

        public void Activate(ControlsOptions options)
        {
            // The field order here matches Confirm, so adding an action means editing both methods
            // and adding a button field.
            upBtn.Activate(options.up);
            downBtn.Activate(options.down);
            leftBtn.Activate(options.left);
            rightBtn.Activate(options.right);

            speed1Btn.Activate(options.speed1);
            speed2Btn.Activate(options.speed2);
            speed3Btn.Activate(options.speed3);
            speed4Btn.Activate(options.speed4);

            pauseBtn.Activate(options.pause);
            patrolBtn.Activate(options.patrol);
            goToBaseBtn.Activate(options.goToBase);
            goToAssignedPlaceBtn.Activate(options.goToAssignedPlace);

            showManagementBtn.Activate(options.showManagement);
            bossModeBtn.Activate(options.bossMode);

            zoomInBtn.Activate(options.zoomIn);
            zoomOutBtn.Activate(options.zoomOut);

            // Turns the scroll speed into a fraction: 20 gives (20 - 5) / (35 - 5) = 0.5, 5 gives
            // 0 and 35 gives 1.
            mouseSpeedSlider.value = (options.scrollSpeed - SCROLL_MIN) / (SCROLL_MAX - SCROLL_MIN);
            keyboardMovementSpeed.value = options.keyboardSpeed;
        }

        public void Confirm(ControlsOptions options)
        {
            options.up = upBtn.GetKeyInt();
            options.down = downBtn.GetKeyInt();
            options.left = leftBtn.GetKeyInt();
            options.right = rightBtn.GetKeyInt();

            options.speed1 = speed1Btn.GetKeyInt();
            options.speed2 = speed2Btn.GetKeyInt();
            options.speed3 = speed3Btn.GetKeyInt();
            options.speed4 = speed4Btn.GetKeyInt();

            options.pause = pauseBtn.GetKeyInt();
            options.patrol = patrolBtn.GetKeyInt();
            options.goToBase = goToBaseBtn.GetKeyInt();
            options.goToAssignedPlace = goToAssignedPlaceBtn.GetKeyInt();

            options.showManagement = showManagementBtn.GetKeyInt();
            options.bossMode = bossModeBtn.GetKeyInt();

            options.zoomIn = zoomInBtn.GetKeyInt();
            options.zoomOut = zoomOutBtn.GetKeyInt();

            // Reverses the mapping in Activate: a slider at 0.5 gives 5 + 0.5 * 30 = 20, so an
            // untouched slider returns the stored speed unchanged.
            options.scrollSpeed = SCROLL_MIN + mouseSpeedSlider.value * (SCROLL_MAX - SCROLL_MIN);
            options.keyboardSpeed = keyboardMovementSpeed.value;
        }
    }
}
