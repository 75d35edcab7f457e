/*
 * Defaults for the plane crash event, plus ShakeConfig, the screen shake settings that the
 * earthquake config also uses. The plane values cover ids, the starting distance, flight time,
 * cut-scene delay and the radius for spawning incidents.
 */
using com.drarezo.utilities.visual;
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class PlaneCrashEventConfig
    {
        public bool useCallScheduling = false;

        public bool showFlyingTimeOfPlane = false;

        public string soundId = "c102_pla";
        public string planeCrashIncidentId = "rep_planecrash";
        public string planeIncidentId = "rep_plane";
        public string planeCrashCallId = "c_pre_planecrash";

        public float planeDistanceFromCrashAtStart = 2.2f;

        public float timeFly = 650f;

        /// <summary>
        /// At 620, this delay is 30 less than timeFly, which is 650.
        /// </summary>
        public float delayBeforeStartingCutScene = 620f;

        public float maxDistanceFromPlaneCrashToSpawnIncidents = 0.2f;

        public ShakeConfig shakeConfig = new ShakeConfig() { strength = 1f, duration = 3f, screenShakeMode = ScreenShakeMode.EASE_IN_OUT };
    }

    [Serializable]
    public class ShakeConfig
    {
        /// <summary>
        /// These fields have no initializers, so a ShakeConfig built without values has zero
        /// strength, zero duration and the enum's zero value.
        /// </summary>
        public float strength;
        public float duration;
        public ScreenShakeMode screenShakeMode;
    }
}
