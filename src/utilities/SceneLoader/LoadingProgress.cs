/*
 * Shared loading-screen state. Loaders report a stage label and a percentage under one lock, and
 * the UI reads them through the getters.
 */
using UnityEngine;

namespace com.drarezo.utilities.SceneLoader {
    public static class LoadingProgress {
        private static object progressLock = new object();
        private static string stage = string.Empty;
        private static float percent = 0;

        public static bool downloadFailed = false;

        public static string Stage {
            get { return stage; }
        }

        public static float Percent {
            get { return percent; }
        }

        public static void SetProgress(string newStage, float newPercent) {
            lock (progressLock) {
                // Percent only moves forward: from 40, a report of 30 is ignored along with its
                // stage, and 120 is stored as 100. Reset is therefore needed before the next load.
                if (newPercent > percent) {
                    percent = Mathf.Clamp(newPercent, 0f, 100f);
                    stage = newStage;
                }
            }
        }

        public static void SetProgress(string newStage) {
            lock (progressLock) {
                // Changes the label without touching the percentage.
                stage = newStage;
            }
        }

        public static void Reset() {
            lock (progressLock) {
                downloadFailed = false;
                stage = string.Empty;
                percent = 0;
            }
        }
    }
}
