/*
 * Holds one setting, the function-call verification level, which defaults to ERROR.
 */
using System;
using com.drarezo.operator112.gamelogic.expressions;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class ScriptingConfig
    {
        public FuncCallVerificationLevel funcCallVerification = FuncCallVerificationLevel.ERROR;
    }
}
