/*
 * Writes a value into a field, property, dictionary entry or list reached by a dotted path. eval
 * computes the right-hand value once, then tries each scope of the context in order, and the first
 * scope whose attempt does not return the error sentinel ends the search. Plain assignment goes
 * through setValueAtScope, which converts the value to the member's type via tryConvert. += and -=
 * read the current target first and write the combined number back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.expressions
{
    /// <summary>
    /// Assignment ("="), append/add ("+=") or subtract ("-=") of a value into a path, tried scope by
    /// scope until one accepts it.
    /// </summary>
    public class Operator : IExpr
    {
        /// <summary>
        /// Right-hand expression, evaluated once before any scope is tried.
        /// </summary>
        public IExpr what;
        public Ident where;
        public string type;


        public Operator()
        {
        }

        public object eval(object context)
        {
            object val = what.eval(context);

            var scopes = context as IEnumerable<object>;
            if (scopes == null)
                scopes = justContext(context);

            foreach (object ctx in scopes)
            {
                // A scope that cannot resolve or accept the path returns the error sentinel, and
                // the next scope is tried.
                object tmp = tryEvalAtScope(val, ctx);
                if (tmp != OperatorExpressions.ERROR)
                    return tmp;
            }
            return OperatorExpressions.ERROR;
        }

        private IEnumerable<object> justContext(object context)
        {
            yield return context;
        }


        private object tryEvalAtScope(object val, object ctx)
        {
            if (type == "=")
            {
                return setValueAtScope(val, ctx);
            }
            
            if (type == "+=")
            {
                object target = Ident.getPropertyByPath(ctx, where.props);
                // A target with a public Add method, such as a list, gets the value appended and
                // is not reassigned.
                var mInfo = target.GetType().GetMethod("Add");

                if (mInfo != null)
                {
                    mInfo.Invoke(target, new object[] {val});
                    return val;
                }

                if (target is double)
                    return setValueAtScope((double) target + Convert.ToDouble(val), ctx);

                if (target is float )
                    return setValueAtScope((float) target + Convert.ToSingle(val), ctx);

                // Example: an int target 3 with val 2.0 gives Convert.ToInt32(2.0) = 2, so 5 is
                // written back.
                if (target is int)
                    return setValueAtScope((int) target + Convert.ToInt32(val), ctx);

                if (target is long)
                    return setValueAtScope((long) target + Convert.ToInt64(val), ctx);

                return OperatorExpressions.ERROR;
            }

            if (type == "-=")
            {
                object target = Ident.getPropertyByPath(ctx, where.props);

                if (target is double)
                    return setValueAtScope((double) target - Convert.ToDouble(val), ctx);

                if (target is float )
                    return setValueAtScope((float) target - Convert.ToSingle(val), ctx);

                if (target is int)
                    return setValueAtScope((int) target - Convert.ToInt32(val), ctx);

                if (target is long)
                    return setValueAtScope((long) target - Convert.ToInt64(val), ctx);

                return OperatorExpressions.ERROR;
            }

            // Any other operator string writes nothing and returns the value as if it had
            // succeeded.
            return val;
        }


        private object setValueAtScope(object val, object ctx)
        {
            // target is the object holding the last path element, and btarget is the current value
            // at the full path; for the path a.b, target is a and member b is written on it.
            object target = Ident.getPropertyByPath(ctx, where.props.Take(where.props.Length - 1));
            object btarget = Ident.getPropertyByPath(ctx, where.props);

            string prop = where.props.Last();

            var tType = target.GetType();
            var pInfo = tType.GetProperty(prop);
            var fInfo = tType.GetField(prop);

            object rval = val;

            // When a member exists but conversion fails, the next branch is tried instead of
            // failing at once.
            if (fInfo != null && tryConvert(val, fInfo.FieldType, out rval))
            {
                fInfo.SetValue(target, rval);
            }
            else if (pInfo != null && tryConvert(val, pInfo.PropertyType, out rval))
            {
                pInfo.SetValue(target, rval, null);
            }
            else if (target is Dictionary<string, object>)
            {
                (target as Dictionary<string, object>)[prop] = val;
            }
            else if (
                btarget.GetType().IsGenericType &&
                btarget.GetType().GetGenericTypeDefinition() == typeof (List<>) &&
                btarget.GetType().GetGenericArguments()[0] == val.GetType()
                )
            {
                // A list whose element type equals the value's type is emptied and refilled with
                // just the value, keeping the same list object.
                btarget.GetType().GetMethod("Clear").Invoke(btarget, null);
                btarget.GetType().GetMethod("Add").Invoke(btarget, new object[]{val});
            }
            else
            {
                return OperatorExpressions.ERROR;
            }

            return rval;
        }

        private bool tryConvert(object val, Type toType, out object convertedType)
        {
            // Returns false with null on null input, so a null value is never assigned to a field
            // or property here.
            if (val == null)
            {
                convertedType = null;
                return false;
            }

            if (val.GetType() == toType)
            {
                convertedType = val;
                return true;
            }

            // A float becomes a random bool: below 0 it is false, above 1 it is true, and in
            // between it is a chance roll, so 0.25 yields true about a quarter of the time.
            if (val.GetType() == typeof (float) && toType == typeof (bool))
            {
                float fVal = (float) val;
                if (fVal < 0.0f)
                    convertedType = false;
                else if (fVal > 1.0f)
                    convertedType = true;
                else
                    convertedType = UnityEngine.Random.value < fVal;
                return true;
            }

            if (val.GetType() == typeof (float) && toType == typeof (long))
            {
                // Casting truncates toward zero, so 2.7f becomes 2.
                convertedType = (long) (float) val;
                return true;
            }
            if (val.GetType() == typeof (float) && toType == typeof (int))
            {
                convertedType = (int) (float) val;
                return true;
            }

            if (val.GetType() == typeof (string) && toType == typeof (bool))
            {
                // Boolean.Parse accepts "true" or "false" in any letter case and throws on any
                // other text.
                convertedType = Boolean.Parse((string) val);
                return true;
            }

            if (toType.IsEnum && val.GetType() == typeof (string))
            {
                convertedType = Enum.Parse(toType, val.ToString());
                return true;
            }

            convertedType = val;
            return false;
        }

        public Type getReturnType(object context)
        {
            return what.getReturnType(context);
        }

        public void verify(object context)
        {
            this.what.verify(context);
            this.where.verify(context);
        }
    }
}
