/*
 * Runs a script expression through OperatorExpressions. It passes a function library, the invoking
 * object and the executor itself as context, and reports failures to the Unity log.
 */
namespace com.drarezo.operator112.gamelogic.storyModules {
    using System;
    using com.drarezo.operator112.gamelogic.expressions;
    using UnityEngine;

    public class StoryModuleExecutor {
        private readonly OperatorExpressions expressions = new OperatorExpressions();
        /// <summary>
        /// This library is used whenever Exec receives no customFuncLib.
        /// </summary>
        private object funcLib = OperatorExpressions.EMPTY_FUNC_LIB;
        
        public object Exec(string id, object invoker, string expr, object customFuncLib = null){
            try {
                // The context array order is function library, invoker, then this executor.
                object result = this.expressions.Run(
                    new object[] { customFuncLib ?? this.funcLib, invoker, this },
                    expr, true);
                // A script error comes back as the ERROR sentinel, which is logged and still
                // returned. A thrown exception instead yields null, so callers can tell the two
                // apart.
                if (result == OperatorExpressions.ERROR) {
                    Debug.LogErrorFormat("Script execution error in: {0}", expr);
                }

                return result;
            } catch (Exception e) {
                Debug.LogException(e);
                Debug.LogErrorFormat(
                    "Script exception at story module of id: {0}, for object of type {1}, offending expression {2}",
                    id, invoker.GetType(), expr);
                return null;
            }
        }
    }
}
