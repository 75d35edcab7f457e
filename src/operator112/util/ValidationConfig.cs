/*
 * Groups debug and validation switches. Validation of squads and districts is on by default, and
 * the other two switches are off.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class ValidationConfig
    {
        public bool cameraClampOff = false;
        public bool showMissingLocalizationKeys = false;

        public bool validateSquads = true;
        public bool validateDistricts = true;
    }
}
