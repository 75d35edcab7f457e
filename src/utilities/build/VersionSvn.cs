namespace com.drarezo.utilities.build
{
    public class VersionSvn
    {
        // SVN revision number 
        public const string REV_NO = "$Revision$";

        // just the version name number from the repo structure
        public const string VERSION_MAJOR_NUMBER = "v0.0";
        
        /// <summary>
        /// Joins the two constants with a hyphen at compile time: "v0.0-" followed by REV_NO.
        /// </summary>
        public const string BUILD_VERSION = VERSION_MAJOR_NUMBER + "-" + REV_NO;
    }
}
