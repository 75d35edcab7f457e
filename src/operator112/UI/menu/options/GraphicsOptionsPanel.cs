/*
 * Runs the graphics tab of the options screen. It fills its dropdowns from the
 * OptionsDropdownsValues tables and turns a GraphicsOptions object into dropdown indexes on
 * Activate, then turns the indexes back into stored values on Confirm. The vsync toggle and the
 * target-FPS dropdown are linked: turning vsync on selects the "None" FPS entry (-1), and choosing
 * a positive FPS turns vsync off. Two static helpers choose a default quality level from the
 * hardware's video memory, CPU and RAM.
 */
using com.drarezo.operator112.util;
using com.drarezo.utilities.templates;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.menu.options
{
    public class GraphicsOptionsPanel : MonoBehaviour
    {
        [SerializeField]
        private TMP_Dropdown resolution;
        [SerializeField]
        private SetActiveOnHoverCondishion resolutionHider;
        [SerializeField]
        private TMP_Dropdown fullscreenMode;
        [SerializeField]
        private TMP_Dropdown quality;
        [SerializeField]
        private TMP_Dropdown antiAliasing;
        [SerializeField]
        private Toggle vsyncTogle;
        [SerializeField]
        private TMP_Dropdown targetFps;
        
        public void Init()
        {
            // Lists are built before the listeners are attached, so filling them does not call
            // TargetFpsChanged.
            Reinit();
            // Old listeners are removed before new ones are added, so calling Init again does not
            // register the handlers twice.
            targetFps.onValueChanged.RemoveAllListeners();
            targetFps.onValueChanged.AddListener(TargetFpsChanged);
            vsyncTogle.onValueChanged.RemoveAllListeners();
            vsyncTogle.onValueChanged.AddListener(VsyncChanged);

            // The enter callback does nothing. The exit callback closes the resolution dropdown's
            // open list.
            resolutionHider.MyInit(
                () => { }, //	OnEnter
                () => 
                {
                    resolution.Hide();
                }); //	OnExit
    
            resolutionHider.SetActiveEnterExit(true);
        }

        /// <summary>
        /// Rebuilds every option list. Labels are translated again and resolutions are read again
        /// from the screen, so calling it after a language change refreshes the text.
        /// </summary>
        public void Reinit()
        {
            resolution.ClearOptions();
            resolution.AddOptions(OptionsDropdownsValues.resolutions.Select(t => t.Item1 + "x" + t.Item2).ToList());

            fullscreenMode.ClearOptions();
            fullscreenMode.AddOptions(OptionsDropdownsValues.fullscreenModes.Select(t => OptionsDropdownsValues.TranslateOption(t.Item1)).ToList());

            antiAliasing.ClearOptions();
            antiAliasing.AddOptions(OptionsDropdownsValues.aaMode.Select(t => OptionsDropdownsValues.TranslateOption(t.Item1)).ToList());

            targetFps.ClearOptions();
            targetFps.AddOptions(OptionsDropdownsValues.targetFps.Select(t => OptionsDropdownsValues.TranslateFpsOption(t.Item1)).ToList());

            quality.ClearOptions();
            quality.AddOptions(OptionsDropdownsValues.quality.Select(t => OptionsDropdownsValues.TranslateOption(t.Item1)).ToList());
        }

        public void VsyncChanged(bool isOn)
        {
            if(isOn)
            {
                // GetIndex(targetFps, -1) returns 0, the "None" entry. Its value is not positive,
                // so the TargetFpsChanged call this triggers leaves vsync on.
                targetFps.value = OptionsDropdownsValues.GetIndex(OptionsDropdownsValues.targetFps, -1);
                targetFps.RefreshShownValue();
            }
        }

        public void TargetFpsChanged(int index)
        {
            // Uses the dropdown's current value rather than the index argument. Picking "60" gives
            // 60 > 0, so vsync is switched off; the resulting VsyncChanged(false) does nothing, so
            // the two handlers cannot loop.
            if(OptionsDropdownsValues.targetFps[targetFps.value].Item2 > 0)
            {
                vsyncTogle.isOn = false;
            }
        }

        public void Activate(GraphicsOptions options)
        {
            Reinit();
            // A stored resolution that is not in the current list falls back to the last entry.
            resolution.value = OptionsDropdownsValues.GetResolutionIndex(options.width, options.height);
            fullscreenMode.value = OptionsDropdownsValues.GetIndex(OptionsDropdownsValues.fullscreenModes, options.screenMode);
            // The quality level is used directly as the dropdown index.
            quality.value = options.qualityLevel;
            antiAliasing.value = OptionsDropdownsValues.GetIndex(OptionsDropdownsValues.aaMode, options.antiAliasing);
            // The Init listeners fire on these assignments. With vsync on and a stored fpsTarget
            // of 60, vsync first selects "None", then the FPS assignment turns vsync back off.
            vsyncTogle.isOn = options.vsync;
            targetFps.value = OptionsDropdownsValues.GetIndex(OptionsDropdownsValues.targetFps, options.fpsTarget);

            resolution.RefreshShownValue();
            fullscreenMode.RefreshShownValue();
            antiAliasing.RefreshShownValue();
            targetFps.RefreshShownValue();
        }

        public void Confirm(GraphicsOptions options)
        {
            // Turns each dropdown index back into its stored value through the same tables, so the
            // table order must not change between Activate and Confirm.
            Tuple<int, int> resolutionValue = OptionsDropdownsValues.resolutions[resolution.value];
            options.width = resolutionValue.Item1;
            options.height = resolutionValue.Item2;
            options.screenMode = OptionsDropdownsValues.fullscreenModes[fullscreenMode.value].Item2;
            options.qualityLevel = quality.value;
            options.antiAliasing = OptionsDropdownsValues.aaMode[antiAliasing.value].Item2;
            options.vsync = vsyncTogle.isOn;
            options.fpsTarget = OptionsDropdownsValues.targetFps[targetFps.value].Item2;
        }

        /// <summary>
        /// Sets the default quality from the hardware score and switches anti-aliasing off for any
        /// level below HIGH.
        /// </summary>
        public static void SetDefaultGraphicOptions(GraphicsOptions options)
        {
            options.qualityLevel = GetSystemScore();
            if(options.qualityLevel < (int)DisplayQualityLevel.HIGH)
            {
                options.antiAliasing = 0;
            }
        }

        /// <summary>
        /// Returns 2, 1 or 0 by checking the strictest tier first. Memory sizes are in MB and
        /// frequency in MHz. Example: 6144 MB video memory, 8 cores at 3000 MHz and 16384 MB RAM
        /// returns 2. The same machine with 16000 MB RAM fails the strict check "&gt;16000" and
        /// returns 1.
        /// </summary>
        public static int GetSystemScore()
        {
            if(SystemInfo.graphicsMemorySize > 4000) // 4 GB Video memory
            {
                if (SystemInfo.processorCount > 8 || SystemInfo.processorFrequency > 2600)
                {
                    if (SystemInfo.systemMemorySize > 16000) // 16 GB RAM
                    {
                        return 2;
                    }
                }
            }

            if (SystemInfo.graphicsMemorySize > 2000) // 2 GB Video memory
            {
                if (SystemInfo.processorCount > 4 || SystemInfo.processorFrequency > 1500)
                {
                    if (SystemInfo.systemMemorySize > 8000) // 8 GB RAM
                    {
                        return 1;
                    }
                }
            }

            return 0;
        }
    }
}
