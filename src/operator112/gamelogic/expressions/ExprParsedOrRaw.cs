/*
 * Pairs a script expression's source text and identifier with an optional pre-parsed tree, all
 * built through Make. A plain string converts to this type implicitly, and appending text creates
 * a new value that is parsed again.
 */
using System;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.expressions
{
    [Serializable]
    public struct ExprParsedOrRaw
    {
        public string id;
        public string raw;
        public IExpr parsed;

        
        /// <summary>
        /// One parser shared by all instances for pre-parsing.
        /// </summary>
        private static OperatorExpressions PREPARSER = new OperatorExpressions();
        
        public static implicit operator ExprParsedOrRaw(string expr)
        {
            return Make("(implicit)", expr);
        }

        public static ExprParsedOrRaw operator+(ExprParsedOrRaw left, string right)
        {
            return Make(left.id, left.raw + right);
        }

        internal static ExprParsedOrRaw Make(string id, string action)
        {
            IExpr parsed = null;
            // Parsing happens only when the dev config's preparse flag is on and the text is
            // non-empty. A parse failure is logged with the id and leaves parsed null while raw is
            // kept.
            if (Singleton<Config>.instance.devConfig.optimizationConfig.preparseExpressions &&
                !string.IsNullOrEmpty(action))
            {
                try
                {
                    parsed = PREPARSER.Parse(action);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Debug.LogErrorFormat("Exception for {0} while parsing expression {1}: {2}", id, action, ex.Message);
                }
            }

            return new ExprParsedOrRaw()
            {
                id = id,
                raw = action,
                parsed = parsed
            };
        }

        public override string ToString()
        {
            return "EXPR[" + id + "][" + raw + "][" + (parsed == null ? "unparsed" : "parsed") + "]";
        }
    }
}
