/*
 * Derives the displayed build version from the Unity Cloud Build manifest, computing each string
 * on first access and caching it in a static field. When no manifest loads, both properties yield
 * an empty string, which VersionSetter treats as a cue to fall back to the fixed version. The full
 * version combines a six-digit stamp of the build start time, the build number and a platform
 * suffix.
 */
using UnityEngine;

namespace com.drarezo.utilities.build
{
    public class VersionCloudBuild
    {
        private const string platformId = "w";

        private static string _VERSION_ID;
        public static string VERSION
        {
            get
            {
                // Only null triggers a load, so an empty result is cached as well and a missing
                // manifest is looked up once.
                if (_VERSION_ID == null)
                {
                    _VERSION_ID = LoadVersion();
                }
                return _VERSION_ID;
            }
        }

        private static string _SHORT_VERSION_ID;
        public static string SHORT_VERSION
        {
            get
            {
                if (_SHORT_VERSION_ID == null)
                {
                    _SHORT_VERSION_ID = LoadShortVersion();
                }
                return _SHORT_VERSION_ID;
            }
        }

        private static string LoadShortVersion()
        {
            UnityCloudBuildManifest buildManifest = UnityCloudBuildManifest.Load();
            if (buildManifest != null)
            {
                // E.g. build number 42 gives "1.42".
                string version = string.Format("1.{0}", buildManifest.buildNumber);
                Debug.LogFormat("Running game version with build short id {0}", version);
                return version;
            }
            return string.Empty;
        }

        private static string LoadVersion()
        {
            UnityCloudBuildManifest buildManifest = UnityCloudBuildManifest.Load();
            if (buildManifest != null)
            {
                Debug.LogFormat("Running game version with build id {0} ({1})", buildManifest.buildNumber, buildManifest.scmCommitId);
                return VersionFromBuildManifest(buildManifest);
            }
            return string.Empty;
        }

        public static string VersionFromBuildManifest(UnityCloudBuildManifest manifest)
        {
            // Kept when buildStartTime cannot be parsed, so the version string can still be
            // formed.
            string timeStampHash = "000000";
            try
            {
                System.DateTime time = System.DateTime.Parse(manifest.buildStartTime);
                // Six digits: year modulo 100, month and day, each zero-padded to two places.
                timeStampHash = string.Format("{0:00}{1:00}{2:00}", time.Year % 100, time.Month, time.Day);
            }
            catch (System.Exception e)
            {
                Debug.LogWarningFormat("Cannot parse build date: '{0}'", manifest.buildStartTime);
                Debug.LogException(e);
            }

            // E.g. the fallback stamp "000000" with build number 42 gives "v0.000000.42w-cb".
            return string.Format("v0.{0}.{1}{2}-cb", timeStampHash, manifest.buildNumber, platformId);
        }
    }
}
