/*
 * One backer group: a title localization key suffix and a name file under streaming assets.
 */
using System;

namespace com.drarezo.operator112.credits
{
    [Serializable]
    public class KickstarterBackers
    {
        public string rowTitleKey;

        public string fileWithNames;
    }
}
