/*
 * Defaults for the earthquake event: the tags to raise, call and sound ids, a start time window
 * from 20 to 50, an incidents-per-CP ratio and a screen shake.
 */
using com.drarezo.operator112.util;
using com.drarezo.utilities.visual;
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class EarthquakeEventConfig
    {
        public string[] tagsToIncrease = { "event_earthquake" };
        public string callId = "c_pin";
        public string earthquakeSoundId = "earthquake";

        public float minTimeToStartEvent = 20f;
        public float maxTimeToStartEvent = 50f;

        public float incidentsPerCP = 0.3f;

        /// <summary>
        /// Uses the same shake values as the plane crash default, but each config builds its own
        /// ShakeConfig object, so the two are separate instances.
        /// </summary>
        public ShakeConfig shakeConfig = new ShakeConfig() { strength = 1f, duration = 3f, screenShakeMode = ScreenShakeMode.EASE_IN_OUT };
    }
}
