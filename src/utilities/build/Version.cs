/*
 * Holds the fixed version string that VersionSetter shows when no cloud build manifest supplies
 * one.
 */
using System;

namespace com.drarezo.utilities.build
{
    public class Version
    {
        public const string REV_NO = "$Revision$";
        public const string BUILD_VERSION = "v0.0-7184";
    }
}
