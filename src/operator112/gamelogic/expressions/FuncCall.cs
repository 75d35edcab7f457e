/*
 * Expression node that calls a method by name through reflection. The method is looked up on the
 * context by the first element of the name's path; the context may be a single object or an
 * enumeration of scopes searched in order. Arguments are evaluated first and passed to
 * MethodInfo.Invoke on the scope that declares the method. The static VerificationLevel decides
 * how a method lacking the ScriptCallable marker attribute is handled, in verify and, at THROW
 * level only, in eval.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;

using com.drarezo.operator112.managers;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.expressions
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class ScriptCallable : Attribute
    {
    }

    public class FuncCall : IExpr
    {
        /// <summary>
        /// Shared by every FuncCall instance, so changing it affects all calls verified or
        /// evaluated afterwards.
        /// </summary>
        public static FuncCallVerificationLevel VerificationLevel;

        public Ident name;
        public List<IExpr> argList;


        public FuncCall()
        {
        }

        public object eval(object context)
        {
            object ctx;
            MethodInfo methodInfo;
            object[] param = argList.Select(e => e.eval(context)).ToArray();


            // All arguments have already been evaluated at this point, so their side effects
            // happen even when no method is found.
            if (findMethodWithName(context, out ctx, out methodInfo))
            {
                // At THROW level a missing attribute is logged and eval returns the error sentinel
                // instead of throwing; other levels skip the check during eval.
                if (VerificationLevel == FuncCallVerificationLevel.THROW)
                {
                    var att = methodInfo.GetCustomAttributes(typeof(ScriptCallable), true);
                    if (att.Length == 0)
                    {
                        Debug.LogErrorFormat("Method {0} han no 'ScriptCallable' attribute", methodInfo.Name);
                        return OperatorExpressions.ERROR;
                    }
                }
                return methodInfo.Invoke(ctx, param);
            }
            return OperatorExpressions.ERROR;
        }

        private IEnumerable<object> justContext(object context)
        {
            yield return context;
        }

        /// <summary>
        /// Returns the first scope whose runtime type has a public method with that name. Example:
        /// with scopes [a, b] that both declare the method, a is used and ctx is set to a.
        /// </summary>
        public bool findMethodWithName(object context, out object ctx, out MethodInfo method)
        {
            ctx = null;
            method = null;
            var scopes = context as IEnumerable<object>;
            if (scopes == null)
                scopes = justContext(context);


            foreach (var scope in scopes)
            {
                ctx = scope;
                method = ctx.GetType().GetMethod(name.props[0]);
                if (method != null)
                    return true;
            }
            return false;
        }

        public Type getReturnType(object context)
        {
            object ctx;
            MethodInfo methodInfo;
            findMethodWithName(context, out ctx, out methodInfo);
            // Null when no scope declares the method.
            return methodInfo != null ? methodInfo.ReturnType : null;
        }

        public void verify(object context)
        {
            string mName = name.props[0];
            object dummy;
            MethodInfo methodInfo;
            findMethodWithName(context, out dummy, out methodInfo);
            if (methodInfo == null)
                throw new Exception(string.Format("No method with name [{0}] in library", mName));


            // Attribute verification
            if (VerificationLevel != FuncCallVerificationLevel.NONE)
            {
                // Inherited attributes count, since the lookup passes true.
                var att = methodInfo.GetCustomAttributes(typeof(ScriptCallable), true);
                if (att.Length == 0)
                {
                    string error = string.Format("Method {0} has no 'ScriptCallable' attribute", mName);
                    switch (VerificationLevel)
                    {
                        case FuncCallVerificationLevel.NONE:
                            break;
                        case FuncCallVerificationLevel.WARN:
                            Debug.LogWarning(error);
                            break;
                        case FuncCallVerificationLevel.ERROR:
                            Debug.LogError(error);
                            break;
                        case FuncCallVerificationLevel.THROW:
                            throw new Exception(error);
                        default:
                            throw new Exception(string.Format("Unknown verification level {0}", VerificationLevel));
                    }
                }
            }

            // Void methods are rejected because the call must produce a value for the enclosing
            // expression.
            if (methodInfo.ReturnType == typeof(void))
                throw new Exception(string.Format("No method [{0}] does not return any value", mName));


            var paramInfo = methodInfo.GetParameters();
            if (paramInfo.Length != argList.Count)
                throw new Exception(string.Format("Method {0} has {1} params, but there are given {2}",
                    mName, paramInfo.Length, argList.Count));

            for (int i = 0; i < argList.Count; i++)
            {
                var retType = argList[i].getReturnType(context);
                // Types must match exactly, with no widening: an int argument for a long parameter
                // fails here.
                if (paramInfo[i].ParameterType != retType)
                    throw new Exception(string.Format("Parameter at {0} type mismatch for {1} [{2} -- {3}]", i, mName,
                        paramInfo[i].ParameterType.ToString(), retType.ToString()));
            }
        }
    }
}
