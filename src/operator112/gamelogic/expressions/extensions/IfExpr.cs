/*
 * Conditional extension taking three sub-expressions: a bool condition, the value when true and
 * the value when false. Only the chosen branch is evaluated.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.expressions;

namespace com.drarezo.operator112.gamelogic.expressions.extensions
{
    public class IfExpr : IExpr
    {
        private List<IExpr> wrapperExpr;

        public IfExpr(List<IExpr> wrapperExpr)
        {
            this.wrapperExpr = wrapperExpr;
        }

        public object eval(object context)
        {
            // The condition's value is unboxed to bool, which is why verify demands a bool
            // condition type.
            if ((bool) wrapperExpr[0].eval(context))
                return wrapperExpr[1].eval(context);

            return wrapperExpr[2].eval(context);
        }

        public Type getReturnType(object context)
        {
            var t1 = wrapperExpr[1].getReturnType(context);
            var t2 = wrapperExpr[2].getReturnType(context);

            // Differing branch types give null, in line with verify's rule that both branches
            // share one type.
            if (t1 != t2)
                return null;

            return t1;
        }

        public void verify(object context)
        {
            // Counts other than three are rejected before any index is read.
            if (wrapperExpr.Count != 3)
                throw new Exception("Conditional has wrong number of params");

            var t0 = wrapperExpr[0].getReturnType(context);
            var t1 = wrapperExpr[1].getReturnType(context);
            var t2 = wrapperExpr[2].getReturnType(context);

            if (t0 != typeof (bool))
                throw new Exception("Conditional does not evaluate to bool");

            if (t1 != t2)
                throw new Exception("Types of sub expressions does not match");
        }
    }
}
