/*
 * Holds language-culture codes as shared read-only strings.
 */
using UnityEngine;

namespace com.drarezo.utilities
{
    public class CommonLanguages
    {
        public static readonly string
            DEBUG = "en",
            EN_US = "en-US",
            PL = "pl-PL";
    }
}
