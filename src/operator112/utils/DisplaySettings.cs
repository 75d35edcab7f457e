/*
 * Applies a GraphicsOptions to Unity's resolution and screen mode, quality level, anti-aliasing,
 * vsync and target frame rate, writing each setting only when it differs from the current value.
 * SettingsChanged is raised only after a quality-level change. VerifyHandlers checks that event's
 * subscribers against the expected Blur type.
 */
using com.drarezo.operator112.debugging;
using com.drarezo.operator112.util;
using com.drarezo.utilities.visual;
using System;
using System.Diagnostics.CodeAnalysis;

namespace com.drarezo.operator112.utils
{
    [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Used via reflection in the VerifyEventHandlers class")]
    public static class DisplaySettings
    {
        public static Action SettingsChanged;

        public static void ApplySettings(GraphicsOptions options)
        {
            if (UnityEngine.Screen.width != options.width ||
                UnityEngine.Screen.height != options.height ||
                (int)UnityEngine.Screen.fullScreenMode != options.screenMode) // casting to int so we avoid deprecation warnings
            {
                UnityEngine.Screen.SetResolution(options.width, options.height, (UnityEngine.FullScreenMode)options.screenMode);
            }

            // Only this branch raises SettingsChanged; a change to resolution, anti-aliasing,
            // vsync or frame rate alone does not raise it.
            if (UnityEngine.QualitySettings.GetQualityLevel() != options.qualityLevel)
            {
                // Passing true also applies the level's expensive changes, so the antiAliasing
                // comparison below sees the value this level set.
                UnityEngine.QualitySettings.SetQualityLevel(options.qualityLevel, true);
                if (SettingsChanged != null)
                    SettingsChanged();
            }

            if (UnityEngine.QualitySettings.antiAliasing != options.antiAliasing)
            {
                UnityEngine.QualitySettings.antiAliasing = options.antiAliasing;
            }

            // The bool maps to vSyncCount 1 (sync on every vertical blank) or 0 (off); values
            // above 1 are never written here.
            int vsync = options.vsync ? 1 : 0;
            if (UnityEngine.QualitySettings.vSyncCount != vsync)
            {
                UnityEngine.QualitySettings.vSyncCount = vsync;
            }

            if (UnityEngine.Application.targetFrameRate != options.fpsTarget)
            {
                UnityEngine.Application.targetFrameRate = options.fpsTarget;
            }
        }

        public static void VerifyHandlers()
        {
            VerifyEventHandlers.VerifyUnhookedWithExcpectedTypes(SettingsChanged, nameof(SettingsChanged),
                typeof(Blur));
        }
    }
}
