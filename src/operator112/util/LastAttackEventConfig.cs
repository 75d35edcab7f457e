/*
 * Defaults for the last attack event: its call id and three counts, 6, 12 and 18, which rise in
 * steps of 6.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class LastAttackEventConfig
    {
        public string callId = "c_op_last_attack";

        public int howMany1 = 6;
        public int howMany2 = 12;
        public int howMany3 = 18;
    }
}
