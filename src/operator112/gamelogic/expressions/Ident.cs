/*
 * Expression node for a dotted path such as a.b.c, resolved by reflection against the context.
 * When the context is an enumeration of scopes, the first scope where the whole path resolves
 * supplies the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class Ident : IExpr
    {
        public string[] props;

        public Ident()
        {
        }

        public object eval(object context)
        {
            return getProp(context, props);
        }

        /// <summary>
        /// The type comes from evaluating the path, so getter side effects also run here; an
        /// unresolved path yields the error sentinel's type.
        /// </summary>
        public Type getReturnType(object context)
        {
            object val = eval(context);
            return val == null ? null : val.GetType();
        }

        private object getProp(object ctx, IEnumerable<string> props)
        {
            IEnumerable<object> scopes = ctx as IEnumerable<object>;
            if (scopes != null)
            {
                foreach (object o in scopes)
                {
                    object tmp = getPropertyByPath(o, props);
                    if (tmp != OperatorExpressions.ERROR)
                        return tmp;
                }
                return OperatorExpressions.ERROR;
            }
            return getPropertyByPath(ctx, props);
        }

        /// <summary>
        /// At each step a public field is tried first, then a property, then a string-keyed
        /// dictionary entry. A null along the way or an unknown name returns the error sentinel,
        /// and an empty path returns ctx itself.
        /// </summary>
        public static object getPropertyByPath(object ctx, IEnumerable<string> props)
        {
            var t = ctx;
            foreach (string s in props)
            {
                if (t == null)
                    return OperatorExpressions.ERROR;

                var pInfo = t.GetType().GetProperty(s);
                var fInfo = t.GetType().GetField(s);

                if (fInfo != null)
                {
                    t = fInfo.GetValue(t);
                }
                else if (pInfo != null)
                {
                    t = pInfo.GetValue(t, null);
                }
                else if (t is Dictionary<string, object> && (t as Dictionary<string, object>).ContainsKey(s))
                {
                    t = (t as Dictionary<string, object>)[s];
                }
                else
                    return OperatorExpressions.ERROR;
            }
            return t;
        }

        public void verify(object context)
        {
            object retType = getProp(context, props);
            // Example: for props x, y, z the message reads "No element z at x.y", and for a single
            // name the location is "<root>".
            if (retType == OperatorExpressions.ERROR)
                throw new Exception(string.Format("No element {0} at {1}", props.Last(),
                    props.Take(props.Length - 1).ToArray().Length > 0
                        ? string.Join(".", props.Take(props.Length - 1).ToArray())
                        : "<root>"));
        }
    }
}
