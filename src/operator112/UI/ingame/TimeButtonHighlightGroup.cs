/*
 * Keeps one time-speed button highlighted: it switches off the gradient of every other switcher in
 * the group. A non-toggle choice is also stored on the pause switcher as its connected switcher.
 */
using UnityEngine;
using com.drarezo.utilities.visual.texteffects;

namespace com.drarezo.operator112.UI.ingame
{
    public class TimeButtonHighlightGroup : MonoBehaviour
    {
        public TimeSpeedGradientSwitcher pause;
        public TimeSpeedGradientSwitcher[] gradientsSwitcher;

        public void ToggleGradients(TimeSpeedGradientSwitcher gradientSwitcher)
        {
            foreach (TimeSpeedGradientSwitcher gradient in gradientsSwitcher)
            {
                if (gradient != gradientSwitcher)
                    gradient.GradientOff();
            }
            
            // Toggle switchers leave the pause switcher's earlier connection unchanged.
            if (!gradientSwitcher.isToggle)
                pause.connectedGradientSwitcher = gradientSwitcher;
        }
    }
}
