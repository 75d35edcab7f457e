/*
 * Sequence of expressions evaluated in order, where the value and the type of the whole are those
 * of the last non-Empty entry.
 */
using System;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class ExprList : IExpr
    {
        public IExpr[] expr;

        public ExprList()
        {
        }

        public object eval(object context)
        {
            object r = null;
            foreach (var e in expr)
            {
                if (e is Empty)
                    continue;
                r = e.eval(context);
                // Evaluation stops at the first entry that yields the error sentinel, so later
                // entries never run; an all-Empty or empty list evaluates to null.
                if (r == OperatorExpressions.ERROR)
                    return r;
            }
            return r;
        }

        public Type getReturnType(object context)
        {
            Type result = null;
            foreach (var e in expr)
            {
                if (e is Empty)
                    continue;
                result = e.getReturnType(context);
            }

            return result;
        }

        public void verify(object context)
        {
            foreach (var e in expr)
            {
                e.verify(context);
            }
        }
    }
}
